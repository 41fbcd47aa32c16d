/*
 * Watches one registry key on a background thread and exposes RegChanged and Error events. A
 * constructor resolves the hive handle and sub-key path. Start launches a thread that runs
 * MonitorRegistry, and if that throws, the exception is raised through Error. Stop signals the
 * cancellation event and joins the thread, and Dispose stops and then releases the event. Start,
 * Stop and the filter setter serialize on _syncInstanceRoot, while event subscriptions use
 * lock-free compare-and-swap loops.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using ZenriVel.DotNetShared.Properties;
using ZenriVel.DotNetShared.Windows;
using ZenriVel.DotNetShared.Windows.Registry;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System.Reflection;

namespace ZenriVel.DotNetShared;

[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
public sealed partial class RegistryMonitor : IDisposable
{
    /// <summary>
    /// Signaled by Stop before it joins the thread; Start resets it before each new thread, so a
    /// signal from an earlier Stop is not left set.
    /// </summary>
    private readonly ManualResetEvent _cancellationEvent;
    private readonly object _syncInstanceRoot;
    private readonly ILogger? _logger;

    private bool disposed;
    private RegChangeNotifyFilter regFilter;
    /// <summary>
    /// Predefined root handle from NativeMethods; together with registrySubName it names the
    /// watched key.
    /// </summary>
    private nint registryHive;
    private string registrySubName;
    /// <summary>
    /// Non-null from Start until ThreadStart clears it as the thread ends; IsMonitoring is based on
    /// it.
    /// </summary>
    private Thread? monitorThread;
    private ErrorEventHandler? oErrorHandler;
    private EventHandler? oRegChangedHandler;

    public event ErrorEventHandler? Error
    {
        // Lock-free subscribe: combine onto a snapshot and publish only if the field still holds
        // that snapshot, otherwise retry with the newer list.
        add
        {
            ErrorEventHandler oldHandler;
            ErrorEventHandler combinedHandler;
            do
            {
                oldHandler = oErrorHandler;
                combinedHandler = (ErrorEventHandler)Delegate.Combine(oldHandler, value);
            } while (
                Interlocked.CompareExchange(ref oErrorHandler, combinedHandler, oldHandler) != oldHandler);
        }

        // Same retry loop; removing a handler that isn't subscribed leaves the list unchanged.
        remove
        {
            ErrorEventHandler oldHandler;
            ErrorEventHandler removedHandler;
            do
            {
                oldHandler = oErrorHandler;
                removedHandler = (ErrorEventHandler)Delegate.Remove(oldHandler, value);
            } while (
                Interlocked.CompareExchange(ref oErrorHandler, removedHandler, oldHandler) != oldHandler);
        }
    }

    public event EventHandler? RegChanged
    {
        // Same compare-and-swap pattern as Error, applied to oRegChangedHandler.
        add
        {
            EventHandler oldHandler;
            EventHandler combinedHandler;
            do
            {
                oldHandler = oRegChangedHandler;
                combinedHandler = (EventHandler)Delegate.Combine(oldHandler, value);
            } while (
                Interlocked.CompareExchange(ref oRegChangedHandler, combinedHandler, oldHandler) != oldHandler);
        }

        remove
        {
            EventHandler oldHandler;
            EventHandler removedHandler;
            do
            {
                oldHandler = oRegChangedHandler;
                removedHandler = (EventHandler)Delegate.Remove(oldHandler, value);
            } while (
                Interlocked.CompareExchange(ref oRegChangedHandler, removedHandler, oldHandler) != oldHandler);
        }
    }

    public bool IsMonitoring => monitorThread != null;

    public RegChangeNotifyFilter RegChangeNotifyFilter
    {
        get => regFilter;
        set
        {
            lock (_syncInstanceRoot)
            {
                // The filter can change only while no monitoring thread exists, so set it before
                // Start or after Stop.
                if (IsMonitoring)
                {
                    throw new InvalidOperationException(Resources.RegistryMonitor_RegChangeNotifyFilter_cannot_be_changed_while_monitoring_);
                }

                regFilter = value;
            }
        }
    }

    public RegistryMonitor(RegistryKey registryKey)
    {
        _cancellationEvent = new ManualResetEvent(false);
        _syncInstanceRoot = new object();
        _logger = LogUtils.Instance.LogFactory?.CreateLogger<RegistryMonitor>();
        // The default filter combines the Key, Attribute, Value and Security flags; all three
        // constructors start from it.
        regFilter = RegChangeNotifyFilter.Key |
                    RegChangeNotifyFilter.Attribute |
                    RegChangeNotifyFilter.Value |
                    RegChangeNotifyFilter.Security;

        // RegistryKey.Name is the full path, so it goes through the string parser and must start
        // with a supported hive name.
        InitRegistryKey(registryKey.Name);
    }

    public RegistryMonitor(string name)
    {
        _cancellationEvent = new ManualResetEvent(false);
        _syncInstanceRoot = new object();
        _logger = LogUtils.Instance.LogFactory?.CreateLogger<RegistryMonitor>();
        regFilter = RegChangeNotifyFilter.Key |
                    RegChangeNotifyFilter.Attribute |
                    RegChangeNotifyFilter.Value |
                    RegChangeNotifyFilter.Security;

        // Empty strings also get ArgumentNullException here, instead of the unsupported-hive
        // ArgumentException the parser would throw.
        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException(Resources.RegistryMonitor_RegistryMonitor_name_cannot_be_null_);
        }

        InitRegistryKey(name);
    }

    public RegistryMonitor(RegistryHive registryHive, string subKey)
    {
        _cancellationEvent = new ManualResetEvent(false);
        _syncInstanceRoot = new object();
        _logger = LogUtils.Instance.LogFactory?.CreateLogger<RegistryMonitor>();
        regFilter = RegChangeNotifyFilter.Key |
                    RegChangeNotifyFilter.Attribute |
                    RegChangeNotifyFilter.Value |
                    RegChangeNotifyFilter.Security;

        InitRegistryKey(registryHive, subKey);
    }

    public void Dispose()
    {
        // A second call does nothing. Stop must run before disposed is set, since Stop throws on
        // a disposed instance.
        if (disposed)
        {
            return;
        }

        Stop();
        // Released only after Stop has joined any running thread, so that thread has ended before
        // the event goes away.
        _cancellationEvent.Dispose();

        disposed = true;
    }

    public void Start()
    {
        if (disposed)
        {
            throw new ObjectDisposedException(null, Resources.RegistryMonitor_Disposed_RegistryMonitor_default_);
        }

        lock (_syncInstanceRoot)
        {
            // Calling Start while a thread exists does nothing.
            if (!IsMonitoring)
            {
                _cancellationEvent.Reset();

                // A background thread, so a monitor that is never stopped does not keep the
                // process alive.
                monitorThread = new(ThreadStart)
                    { IsBackground = true };
                monitorThread.Start();
            }
        }
    }

    public void Stop()
    {
        if (disposed)
        {
            throw new ObjectDisposedException(null, Resources.RegistryMonitor_Disposed_RegistryMonitor_default_);
        }

        lock (_syncInstanceRoot)
        {
            // Read into a local because ThreadStart sets monitorThread to null without the lock
            // when the thread ends, which can happen between this check and Join.
            var copy = monitorThread;

            if (copy != null)
            {
                _cancellationEvent.Set();
                // Join waits with no timeout while the lock is held, so a Start or filter change
                // from another thread waits until the monitoring thread has finished.
                copy.Join();
            }
        }
    }

    private void OnError(Exception exception)
    {
        // Handlers run on the monitoring thread; ?. reads the field once, so an unsubscribe racing
        // with this call cannot make it throw.
        oErrorHandler?.Invoke(this, new(exception));
    }

    private void OnRegChanged()
    {
        oRegChangedHandler?.Invoke(this, EventArgs.Empty);
    }

    private void InitRegistryKey(RegistryHive hive, string name)
    {
        // Any hive not listed here, including an undefined enum value, throws
        // InvalidEnumArgumentException; the sub-key is stored as given.
        registryHive = hive switch
        {
            RegistryHive.ClassesRoot => NativeMethods.HKEY_CLASSES_ROOT,
            RegistryHive.CurrentConfig => NativeMethods.HKEY_CURRENT_CONFIG,
            RegistryHive.CurrentUser => NativeMethods.HKEY_CURRENT_USER,
            RegistryHive.LocalMachine => NativeMethods.HKEY_LOCAL_MACHINE,
            RegistryHive.PerformanceData => NativeMethods.HKEY_PERFORMANCE_DATA,
            RegistryHive.Users => NativeMethods.HKEY_USERS,
            _ => throw new InvalidEnumArgumentException(nameof(hive), (int)hive, typeof(RegistryHive)),
        };
        registrySubName = name;
    }

    private void InitRegistryKey(string name)
    {
        // Example: "HKCU\Software\App" splits into "HKCU", "Software" and "App"; the first part
        // picks the current-user handle, and the rest is joined back into "Software\App" below.
        var names = name.Split('\\');
        switch (names[0]) //"HKEY_LOCAL_MACHINE", "HKEY_CURRENT_USER", "HKEY_CLASSES_ROOT", "HKEY_CURRENT_CONFIG", "HKEY_USERS"
        {
            case "HKEY_CLASSES_ROOT":
                registryHive = NativeMethods.HKEY_CLASSES_ROOT;
                break;
            case "HKCR":
                registryHive = NativeMethods.HKEY_CLASSES_ROOT;
                break;
            case "HKEY_CURRENT_USER":
                registryHive = NativeMethods.HKEY_CURRENT_USER;
                break;
            case "HKCU":
                registryHive = NativeMethods.HKEY_CURRENT_USER;
                break;
            case "HKEY_LOCAL_MACHINE":
                registryHive = NativeMethods.HKEY_LOCAL_MACHINE;
                break;
            case "HKLM":
                registryHive = NativeMethods.HKEY_LOCAL_MACHINE;
                break;
            case "HKEY_USERS":
                registryHive = NativeMethods.HKEY_USERS;
                break;
            case "HKEY_CURRENT_CONFIG":
                registryHive = NativeMethods.HKEY_CURRENT_CONFIG;
                break;
            default:
                registryHive = IntPtr.Zero;
                // Matching is case-sensitive, so "hklm" ends up here, as do the performance-data
                // hive and any unlisted short forms.
                throw new ArgumentException($"The registry hive '{names[0]}' is not supported", nameof(name));
        }
        // A bare hive name such as "HKLM" gives an empty sub-key.
        registrySubName = string.Join("\\", names, 1, names.Length - 1);
    }

    private void ThreadStart()
    {
        try
        {
            MonitorRegistry();
        }
        catch (Exception e)
        {
            OnError(e);
        }

        // Runs after a normal return or a reported error, making IsMonitoring false so Start can
        // launch a new thread.
        monitorThread = null;
    }
}
