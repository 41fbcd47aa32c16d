using System.ComponentModel;

namespace ZenriVel.DotNetShared;

public sealed partial class RegistryMonitor
{
    /// <summary>
    /// Worker loop: opens the key, then waits for a change under it or for Stop; each change
    /// raises RegChanged once. The key is closed when the loop ends.
    /// </summary>
    private void MonitorRegistry()
    {
        int result = NativeMethods.RegOpenKeyEx(registryHive, registrySubName, 0, NativeMethods.KEY_READ, out nint key);
        if (result != 0)
        {
            throw new Win32Exception(result);
        }

        try
        {
            using var changed = new AutoResetEvent(false);
            WaitHandle[] events = [changed, _cancellationEvent];

            while (true)
            {
                // The notification is one-shot, so it is asked for again before every wait.
                result = NativeMethods.RegNotifyChangeKeyValue(key, true, regFilter, changed.SafeWaitHandle, true);
                if (result != 0)
                {
                    throw new Win32Exception(result);
                }

                if (WaitHandle.WaitAny(events) != 0)
                {
                    break;
                }

                OnRegChanged();
            }
        }
        finally
        {
            NativeMethods.RegCloseKey(key);
        }
    }
}
