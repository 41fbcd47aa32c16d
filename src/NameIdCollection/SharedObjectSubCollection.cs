/*
 * Keeps an ordered, in-memory list of named SharedObjectBase items behind one ReaderWriterLockSlim
 * that allows recursion, so a locked method can call another locked method on the same thread;
 * FindByIdOrName, Rename and ObjectArray rely on this. Mutators take the write lock and set
 * UnsavedChanges when the list changes, while lookups take the read lock. Enumeration hands out a
 * SafeEnumerator that keeps a read lock until disposed, so writers wait for any open foreach.
 * Items arrive from XML through ReturnNewXmlObject and ReadXmlObject and leave through WriteXml,
 * using a property list computed once per instance.
 */
using System.Collections;
using System.Reflection;
using System.Xml;

namespace ZenriVel.DotNetShared.NameIdCollection;

public class SharedObjectSubCollection<T> : ICollection<T> where T : SharedObjectBase
{
    private readonly List<T> innerCol = new List<T>();
    /// <summary>
    /// Recursion support is required: GetEnumerator enters the read lock twice, and Rename calls
    /// HasName while already holding the write lock.
    /// </summary>
    private readonly ReaderWriterLockSlim locker = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

    /// <summary>
    /// Element name that WriteXml passes to each item; it is the plain type name of T.
    /// </summary>
    public string XmlTag => typeof(T).Name;

    /// <summary>
    /// Only ever set to true inside this class; clearing it after a save is left to callers.
    /// </summary>
    public bool UnsavedChanges { get; set; }

    /// <summary>
    /// Computed once when the collection is built and passed to each item's ReadXmlAttributes.
    /// </summary>
    public PropertyInfo[] XmlProperties { get; } = XmlUtils.GetPublicProperties(typeof(T));

    /// <summary>
    /// Read without the lock, so the value can change right after it is returned.
    /// </summary>
    public int Count => innerCol.Count;

    public bool IsReadOnly => false;

    public StringComparison NameComparison => StringComparison.CurrentCultureIgnoreCase;

    /// <summary>
    /// Rejects a null or empty name before locking, appends even if the name or Id repeats another
    /// item, and returns the item's Id.
    /// </summary>
    public string Add(T newItem)
    {
        if (string.IsNullOrEmpty(newItem.Name))
        {
            throw new Exception("Add failed. Cannot add an item with no name");
        }

        locker.EnterWriteLock();
        innerCol.Add(newItem);
        locker.ExitWriteLock();
        UnsavedChanges = true;
        return newItem.Id;
    }


    /// <summary>
    ///     Removes all items from the collection
    /// </summary>
    public void Clear()
    {
        locker.EnterWriteLock();
        innerCol.Clear();
        locker.ExitWriteLock();
        // Sets UnsavedChanges even when the list was already empty.
        UnsavedChanges = true;
    }

    public bool Contains(T item)
    {
        locker.EnterReadLock();
        var result = innerCol.Contains(item);
        locker.ExitReadLock();
        return result;
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        locker.EnterReadLock();
        innerCol.CopyTo(array, arrayIndex);
        locker.ExitReadLock();
    }

    /// <summary>
    /// Like Add and Clear, removing an item sets UnsavedChanges.
    /// </summary>
    public bool Remove(T item)
    {
        locker.EnterWriteLock();
        var removed = innerCol.Remove(item);
        locker.ExitWriteLock();
        UnsavedChanges = UnsavedChanges || removed;
        return removed;
    }

    /// <summary>
    ///     Inserts an enumerable of items
    /// </summary>
    /// <exception cref="Exception">When an item has no name</exception>
    public virtual void Add(IEnumerable<T> newItems)
    {
        var newItemNoName = false;
        var addCount = 0;
        locker.EnterWriteLock();
        try
        {
            // Unnamed items are skipped rather than ending the loop, so the named items in the
            // same batch are still added.
            foreach (var item in newItems)
            {
                if (string.IsNullOrEmpty(item.Name))
                {
                    newItemNoName = true;
                }
                else
                {
                    innerCol.Add(item);
                    addCount++;
                }
            }
        }
        finally
        {
            locker.ExitWriteLock();
        }
        UnsavedChanges = UnsavedChanges || addCount > 0;
        // For [A, unnamed, B], A and B are added and UnsavedChanges is set, then this throws after
        // the lock has been released.
        if (newItemNoName)
        {
            throw new Exception("Add failed. Cannot add an item with no name");
        }
    }

    /// <summary>
    /// Routes to the public Add, dropping the returned Id.
    /// </summary>
    void ICollection<T>.Add(T item)
    {
        Add(item);
    }

    /// <summary>
    /// Missing items are skipped silently; UnsavedChanges is set when any item was removed.
    /// </summary>
    public virtual void Remove(IEnumerable<T> items)
    {
        var removed = false;
        locker.EnterWriteLock();
        try
        {
            foreach (var item in items)
            {
                removed |= innerCol.Remove(item);
            }
        }
        finally
        {
            locker.ExitWriteLock();
        }
        UnsavedChanges = UnsavedChanges || removed;
    }

    public void MoveUp(int currentIndex)
    {
        locker.EnterWriteLock();
        try
        {
            // Index 0 and out-of-range indexes are ignored. For [A, B, C], MoveUp(2) removes C and
            // reinserts it at 1, giving [A, C, B]. Reordering does not set UnsavedChanges.
            if (currentIndex > 0 && currentIndex < innerCol.Count)
            {
                var temp = innerCol[currentIndex];
                innerCol.RemoveAt(currentIndex);
                innerCol.Insert(currentIndex - 1, temp);
            }
        }
        finally
        {
            locker.ExitWriteLock();
        }
    }

    public void MoveDown(int currentIndex)
    {
        locker.EnterWriteLock();
        try
        {
            // The last index and out-of-range values are ignored, so MoveDown(2) on three items
            // does nothing, while MoveDown(0) on [A, B, C] gives [B, A, C].
            if (currentIndex >= 0 && currentIndex < innerCol.Count - 1)
            {
                var temp = innerCol[currentIndex];
                innerCol.RemoveAt(currentIndex);
                innerCol.Insert(currentIndex + 1, temp);
            }
        }
        finally
        {
            locker.ExitWriteLock();
        }
    }

    /// <summary>
    /// The list is sorted in place under the write lock, so the sort waits for readers to finish.
    /// </summary>
    public void Sort(Comparison<T> sortFunc)
    {
        locker.EnterWriteLock();
        try
        {
            innerCol.Sort(sortFunc);
        }
        finally
        {
            locker.ExitWriteLock();
        }
    }

    public object[] ObjectArray()
    {
        locker.EnterReadLock();
        // OfType enumerates through GetEnumerator, which enters this read lock again; the
        // recursive lock policy permits that.
        var result = this.OfType<object>().ToArray();
        locker.ExitReadLock();
        return result;
    }

    /// <summary>
    /// Returns the first match in list order, or null when no name matches.
    /// </summary>
    public T FindByName(string itemName)
    {
        locker.EnterReadLock();
        var result = FindByNameUnsafe(itemName);
        locker.ExitReadLock();
        return result;
    }

    private T FindByNameUnsafe(string itemName)
    {
        // Names compare with NameComparison, which uses the current culture and ignores case, so
        // "Tree" finds "tree".
        return innerCol.FirstOrDefault(entry => itemName.Equals(entry.Name, NameComparison))!;
    }

    public bool HasName(string itemName)
    {
        locker.EnterReadLock();
        var result = innerCol.Any(entry => itemName.Equals(entry.Name, NameComparison));
        locker.ExitReadLock();
        return result;
    }

    public bool HasId(string id)
    {
        locker.EnterReadLock();
        // Ids compare ordinally, so unlike names they are case-sensitive.
        var result = innerCol.Any(entry => id.Equals(entry.Id, StringComparison.Ordinal));
        locker.ExitReadLock();
        return result;
    }

    /// <summary>
    /// Tries baseName first, then appends a counter that starts at 2: with "Arch" and "Arch (2)"
    /// taken it returns "Arch (3)". The name is only checked, not reserved or added.
    /// </summary>
    public string CreateUniqueName(string baseName)
    {
        var index = 1;
        var name = baseName;
        while (HasName(name))
        {
            index++;
            name = baseName + " (" + index + ")";
        }

        return name;
    }

    public T? FindById(string? id)
    {
        // A null id returns null without taking the lock.
        if (id == null)
        {
            return null;
        }

        locker.EnterReadLock();
        var result = innerCol.FirstOrDefault(entry => id.Equals(entry.Id, StringComparison.Ordinal));
        locker.ExitReadLock();
        return result;
    }


    public T? FindByIdOrName(string? id, string itemName)
    {
        locker.EnterReadLock();
        // FindById and FindByName each take the read lock again inside this one; an id match wins,
        // and a null id falls through to the name search.
        var result = FindById(id) ?? FindByName(itemName);
        locker.ExitReadLock();
        return result;
    }

    public T CreateCopy(T sourceItem, string newName)
    {
        locker.EnterWriteLock();
        // The clone is cast with as; if it is not a T, nothing is added and null is returned. The
        // new name is not checked for blanks or duplicates, unlike Rename.
        var copy = sourceItem.Clone(true, false) as T;
        if (copy != null)
        {
            copy.Name = newName;
            innerCol.Add(copy);
            UnsavedChanges = true;
        }

        locker.ExitWriteLock();

        return copy!;
    }

    /// <summary>
    /// The duplicate-name check happens under the write lock, so two renames cannot race to the
    /// same name. Renaming an item to its current name also fails, because HasName finds the item
    /// itself.
    /// </summary>
    public void Rename(T item, string newName)
    {
        if (string.IsNullOrEmpty(newName))
        {
            throw new Exception("Rename failed. New name cannot be blank.");
        }

        locker.EnterWriteLock();
        try
        {
            if (HasName(newName))
            {
                throw new Exception("Rename failed. There is a already an item with name: " + newName);
            }

            item.Name = newName;
        }
        finally
        {
            locker.ExitWriteLock();
        }
        UnsavedChanges = true;
    }

    /// <summary>
    ///     Reads a the items xml into a new instance of the object.
    /// </summary>
    /// <param name="reader"></param>
    /// <returns>the new object</returns>
    public T ReturnNewXmlObject(XmlReader reader)
    {
        // MoveToContent positions the reader on the element so its id attribute can be read;
        // Activator then needs a public constructor on T that takes that id string.
        reader.MoveToContent();
        var id = reader.GetAttribute("id");
        var newObject = (T)Activator.CreateInstance(typeof(T), id!)!;
        if (newObject is not SharedObjectBase sharedObject)
        {
            return newObject;
        }

        // The element's remaining attributes fill the properties listed in XmlProperties.
        sharedObject.ReadXmlAttributes(reader, XmlProperties);
        return newObject;
    }

    public void ReadXmlObject(XmlReader reader)
    {
        var newObject = ReturnNewXmlObject(reader);
        if (newObject != null)
        {
            // Goes through Add, so an item read without a name throws, and every successful read
            // sets UnsavedChanges.
            Add(newObject);
        }
    }

    /// <summary>
    ///     Writes the entire items to a xml writer
    /// </summary>
    /// <param name="writer">the writer</param>
    /// <param name="properties">properties to write</param>
    public void WriteXml(XmlWriter writer, PropertyInfo[] properties, ObnoLia result)
    {
        // The read lock is held for the whole write, so no item is added, removed or reordered
        // while the XML is produced.
        locker.EnterReadLock();
        try
        {
            foreach (var item in innerCol)
            {
                item.WriteXml(writer, XmlTag, properties, result);
            }
        }
        finally
        {
            locker.ExitReadLock();
        }
    }

    public virtual void InitCollection(IProgress<int>? progress)
    {
        // Init runs for every item under the read lock, so writers wait until all items have
        // initialized.
        locker.EnterReadLock();
        try
        {
            var lastPercent = 0;
            foreach (var index in Enumerable.Range(0, Count))
            {
                innerCol[index].Init();
                if (progress != null)
                {
                    // A percentage is reported only when it grows. With Count 3 the reports are
                    // 33, 66 and 100; with Count 200, index 0 gives 0 and is skipped, so the first
                    // report is 1. An empty list never enters the loop, so Count is never used as
                    // a divisor.
                    var percent = (index + 1) * 100 / Count;
                    if (percent > lastPercent)
                    {
                        lastPercent = percent;
                        progress.Report(percent);
                    }
                }
            }
        }
        finally
        {
            locker.ExitReadLock();
        }
    }

    /// <summary>
    /// The indexer works on the list directly without the lock, and the setter does not set
    /// UnsavedChanges.
    /// </summary>
    public T this[int index]
    {
        get => innerCol[index];
        set => innerCol[index] = value;
    }

    public IEnumerator<T> GetEnumerator()
    {
        locker.EnterReadLock();
        try
        {
            // SafeEnumerator enters the read lock a second time in its constructor, so after
            // finally releases this one the enumerator still holds one read lock until it is
            // disposed.
            return new SafeEnumerator<T>(innerCol.GetEnumerator(), locker);
        }
        finally
        {
            locker.ExitReadLock();
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
