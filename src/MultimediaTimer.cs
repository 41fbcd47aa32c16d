/*
 * Wraps the Windows multimedia timer API (timeSetEvent and timeKillEvent through NativeMethods) to
 * raise Elapsed every Interval milliseconds, or once when AutoReset is false. Start replaces any
 * running native timer with a new one that calls OnTimerEvent, and Stop kills it. Both take the
 * same lock, so they are serialised with each other. Subscriptions bypass that lock and use
 * compare-and-swap on one delegate field. Dispose clears the subscribers, stops the timer and
 * frees the handle that keeps the callback delegate alive.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared;

public class MultimediaTimer : IDisposable
{
    private readonly ILogger? _logger;
    private readonly object _syncLock = new();
    private EventHandler? _elapsedHandlers;

    /// <summary>
    /// Native code calls this delegate, so it is stored in a field and held by a GCHandle to keep
    /// the garbage collector from reclaiming it while the timer can still fire.
    /// </summary>
    private readonly NativeMethods.TimerCallback _lpTimeProc;
    private GCHandle _callbackHandle;

    /// <summary>
    /// Zero means no native timer is registered; Stop uses this to skip the kill call.
    /// </summary>
    private uint _timerId;

    public MultimediaTimer(int interval)
    {
        _logger = LogUtils.Instance.LogFactory?.CreateLogger<MultimediaTimer>();
        Interval = interval;
        AutoReset = true;
        Enabled = false;
        _lpTimeProc = OnTimerEvent;
        _callbackHandle = GCHandle.Alloc(_lpTimeProc);
    }

    public event EventHandler? Elapsed
    {
        add
        {
            EventHandler? comparand;

            var handlers = _elapsedHandlers;

            // Builds a new delegate from a snapshot and publishes it only if the field still holds
            // that snapshot; otherwise it retries with the newer value, so concurrent subscribers
            // never overwrite each other.
            do
            {
                comparand = handlers;
                EventHandler? combined = (EventHandler?)Delegate.Combine(comparand, value);
                handlers = Interlocked.CompareExchange(ref _elapsedHandlers, combined, comparand);
            } while (handlers != comparand);
        }
        remove
        {
            EventHandler? comparand;

            var handlers = _elapsedHandlers;

            do
            {
                comparand = handlers;
                var remaining = (EventHandler?)Delegate.Remove(comparand, value);
                handlers = Interlocked.CompareExchange(ref _elapsedHandlers, remaining, comparand);
            } while (handlers != comparand);
        }
    }

    public bool AutoReset { get; set; }

    public bool Enabled { get; private set; }

    /// <summary>
    /// Read only in Start, so a change takes effect at the next Start; AutoReset behaves the same
    /// way.
    /// </summary>
    public int Interval { get; set; }

    public void Close()
    {
        Dispose();
    }

#region IDisposable Members

    private bool _disposed;

    ~MultimediaTimer()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        // Clearing subscribers before stopping means a callback that fires in between invokes
        // nothing.
        _elapsedHandlers = null;
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                Stop();
            }

            _callbackHandle.Free();
        }
        _disposed = true;
    }
#endregion

    public void Start()
    {
        lock (_syncLock)
        {
            // Stopping first makes a second Start replace the running timer instead of leaving the
            // earlier one registered.
            Stop();
            Enabled = false;
            var repeatMode = NativeMethods.fuEvent.TIME_CALLBACK_FUNCTION | (AutoReset
                    ? NativeMethods.fuEvent.TIME_PERIODIC
                    : NativeMethods.fuEvent.TIME_ONESHOT);

            // A resolution of 0 requests the finest resolution available; a returned id of 0
            // signals that registration failed.
            _timerId = NativeMethods.timeSetEvent((uint)Interval, 0, _lpTimeProc, UIntPtr.Zero, (uint)repeatMode);
            if (_timerId == 0)
            {
                throw new Exception("SsReferences.MultimediaTimer");
            }

            _logger?.LogInformation("Timer started: " + _timerId + ".");
            Enabled = true;
        }
    }

    public void Stop()
    {
        lock (_syncLock)
        {
            if (_timerId != 0)
            {
                NativeMethods.timeKillEvent(_timerId);
                _logger?.LogInformation("Stopping Timer: " + _timerId + ".");
                _timerId = 0;
                Enabled = false;
            }
        }
    }

    /// <summary>
    /// Runs on a thread owned by the timer API, possibly while Start or Stop runs elsewhere; the
    /// handler field is read once, so a concurrent unsubscribe cannot leave a null to invoke.
    /// </summary>
    private void OnTimerEvent(uint id, uint msg, UIntPtr user, UIntPtr dw1, UIntPtr dw2)
    {
        try
        {
            _elapsedHandlers?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception)
        {
            //do nothing :-) Should catch exceptions in main code else app will die.
        }
    }
}
