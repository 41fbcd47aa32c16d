/*
 * WaitAsync hands out the current task, Set completes it for all waiters, and Reset swaps a
 * completed source for a fresh one.
 */
namespace ZenriVel.DotNetShared
{
    using System.Threading.Tasks;
    using System.Threading;

    // A thread-safe version of ManualResetEvent that operates asynchronously
    public class AsyncManualResetEvent
    {
        private volatile TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

        public Task WaitAsync()
        {
            return tcs.Task;
        }

        public void Set()
        {
            tcs.TrySetResult(true);
        }

        public void Reset()
        {
            while (true)
            {
                var tempTcs = tcs;
                // An uncompleted source is kept; a lost swap race rereads and retries.
                if (!tempTcs.Task.IsCompleted ||
                    Interlocked.CompareExchange(ref tcs, new TaskCompletionSource<bool>(), tempTcs) == tempTcs)
                    return;
            }
        }
    }
}
