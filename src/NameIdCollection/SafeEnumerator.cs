/*
 * Wraps another enumerator and holds the supplied lock's read lock from construction until
 * Dispose, so writers wait while enumeration runs. MoveNext, Reset and Current pass straight
 * through. The caller must dispose it, as foreach does, on the thread that created it, because
 * ReaderWriterLockSlim read locks belong to a thread.
 */
using System.Collections;

namespace ZenriVel.DotNetShared.NameIdCollection;

public class SafeEnumerator<T> : IEnumerator<T>
{
    private readonly ReaderWriterLockSlim readerWriterLock;
    private readonly IEnumerator<T> innerCollection;

    public SafeEnumerator(IEnumerator<T> innerCollection, ReaderWriterLockSlim readerWriterLock)
    {
        this.innerCollection = innerCollection;
        this.readerWriterLock = readerWriterLock;
        this.readerWriterLock.EnterReadLock();
    }

    public void Dispose()
    {
        readerWriterLock.ExitReadLock();
    }

    public bool MoveNext()
    {
        return innerCollection.MoveNext();
    }

    public void Reset()
    {
        innerCollection.Reset();
    }

    public T Current => innerCollection.Current;

    object IEnumerator.Current => Current!;
}
