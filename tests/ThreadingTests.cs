/*
 * Tests the threading helpers. BackgroundTaskManager raises TaskAdded on Add and TaskCompleted
 * when a task's work finishes, then drops the task from RunningTasks.
 * LimitedConcurrencyTaskScheduler caps how many tasks run at once. The static UIDispatcher needs
 * Initialize before use and keeps the first dispatcher it is given. TaskCompletionSource objects
 * control when each task's work finishes, and every wait is bounded at ten seconds.
 */
using ZenriVel.DotNetShared.Threading;

namespace ZenriVel.DotNetShared.Tests;

public class ThreadingTests
{
    [Fact]
    public async Task BackgroundTaskManagerListsTasksUntilTheyComplete()
    {
        var manager = new BackgroundTaskManager();
        var work = new TaskCompletionSource();
        var completed = new TaskCompletionSource<BackgroundTask>();
        BackgroundTask? added = null;
        manager.TaskAdded += (_, t) => added = t;
        manager.TaskCompleted += (_, t) => completed.SetResult(t);
        var task = new BackgroundTask("Title", "Description", work.Task, new Progress<BackgroundTaskProgress>(), new CancellationTokenSource());

        manager.Add(task);
        // TaskAdded has already fired by the time Add returns.
        Assert.Same(task, added);
        Assert.Equal([task], manager.RunningTasks);
        work.SetResult();

        // Completing the work raises TaskCompleted with the same task and removes it from the
        // list.
        Assert.Same(task, await completed.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Empty(manager.RunningTasks);
    }

    [Fact]
    public async Task RunningTasksCanBeEnumeratedWhileATaskCompletes()
    {
        var manager = new BackgroundTaskManager();
        var works = new[] { new TaskCompletionSource(), new TaskCompletionSource() };
        var completed = new TaskCompletionSource();
        manager.TaskCompleted += (_, _) => completed.TrySetResult();
        foreach (var work in works)
            manager.Add(new BackgroundTask("Title", "Description", work.Task, new Progress<BackgroundTaskProgress>(), new CancellationTokenSource()));

        var listed = 0;
        // The first task finishes and is removed mid-loop. The loop still neither throws nor loses
        // the second task, and a fresh read afterwards shows one.
        foreach (var _ in manager.RunningTasks)
        {
            if (listed++ == 0)
            {
                works[0].SetResult();
                await completed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            }
        }

        Assert.Equal(2, listed);
        Assert.Single(manager.RunningTasks);
    }

    [Fact]
    public void LimitedConcurrencyTaskSchedulerNeverRunsMoreThanItsLevel()
    {
        using var scheduler = new LimitedConcurrencyTaskScheduler(2);
        var factory = new TaskFactory(scheduler);
        int running = 0, most = 0;

        // Eight 30 ms tasks run at a level of 2. The peak must be exactly 2, so both slots fill
        // and a third never runs.
        var tasks = Enumerable.Range(0, 8).Select(_ => factory.StartNew(() =>
        {
            var now = Interlocked.Increment(ref running);
            InterlockedMax(ref most, now);
            Thread.Sleep(30);
            Interlocked.Decrement(ref running);
        })).ToArray();
        Task.WaitAll(tasks); // a caller blocking on the tasks must not run one inline past the level

        Assert.Equal(2, most);
    }

    private static void InterlockedMax(ref int target, int value)
    {
        int seen;
        // Raises target only when value is larger. It retries if another thread changed target
        // between the read and the compare-exchange.
        while ((seen = target) < value && Interlocked.CompareExchange(ref target, value, seen) != seen) { }
    }
}

/// <summary>
/// Tests in one xUnit collection run one after another, which keeps them from racing on
/// UIDispatcher's static state.
/// </summary>
[Collection(nameof(UIDispatcher))]
public class UIDispatcherTests : IDisposable
{
    /// <summary>
    /// Resetting in both the constructor and Dispose starts each test uninitialised and leaves
    /// nothing behind.
    /// </summary>
    public UIDispatcherTests() => UIDispatcher.Reset();

    public void Dispose() => UIDispatcher.Reset();

    [Fact]
    public void ThrowsBeforeInitialize()
    {
        Assert.Throws<InvalidOperationException>(() => UIDispatcher.QueueAction(() => { }));
    }

    [Fact]
    public async Task RunsThroughTheFirstDispatcherGiven()
    {
        var dispatcher = new NullDispatcher();
        UIDispatcher.Initialize(dispatcher);
        // A second Initialize doesn't replace the first dispatcher, as the Dispatcher check below
        // confirms.
        UIDispatcher.Initialize(new NullDispatcher());
        var ran = new List<string>();

        UIDispatcher.SendAction(() => ran.Add("send"));
        UIDispatcher.QueueAction(() => ran.Add("queue"));
        await UIDispatcher.QueueActionAsync(() => ran.Add("async"));

        Assert.Same(dispatcher, UIDispatcher.Dispatcher);
        // All three actions have run, in call order, by the time QueueActionAsync completes.
        Assert.Equal(["send", "queue", "async"], ran);
    }
}
