using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace ZenriVel.DotNetShared;

/// <summary>
/// The Windows API calls of MultimediaTimer (winmm), ComputerId (user32, kernel32) and
/// RegistryMonitor (advapi32).
/// </summary>
internal static class NativeMethods
{
    // winmm

    public delegate void TimerCallback(uint uTimerID, uint uMsg, UIntPtr dwUser, UIntPtr dw1, UIntPtr dw2);

    [Flags]
    public enum fuEvent : uint
    {
        TIME_ONESHOT = 0x0000,
        TIME_PERIODIC = 0x0001,
        TIME_CALLBACK_FUNCTION = 0x0000,
    }

    /// <summary>
    /// Returns the timer id, or 0 when the timer could not be created.
    /// </summary>
    [DllImport("winmm.dll")]
    public static extern uint timeSetEvent(uint uDelay, uint uResolution, TimerCallback lpTimeProc, UIntPtr dwUser, uint fuEvent);

    [DllImport("winmm.dll")]
    public static extern uint timeKillEvent(uint uTimerID);

    // user32

    [Flags]
    public enum DisplayDeviceStateFlags : int
    {
        PrimaryDevice = 0x4,
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DISPLAY_DEVICE
    {
        public int cb;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceString;
        public DisplayDeviceStateFlags StateFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceKey;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "EnumDisplayDevicesW")]
    public static extern bool EnumDisplayDevices(string? lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

    // kernel32

    /// <summary>
    /// The file system flags of a volume, as GetVolumeInformation returns them.
    /// </summary>
    [Flags]
    public enum FileSystemFeature : uint
    {
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetVolumeInformationW", SetLastError = true)]
    public static extern bool GetVolumeInformation(string? rootPathName, StringBuilder volumeNameBuffer, int volumeNameSize,
        out uint volumeSerialNumber, out uint maximumComponentLength, out FileSystemFeature fileSystemFlags,
        StringBuilder fileSystemNameBuffer, int nFileSystemNameSize);

    // advapi32: the predefined root keys (sign-extended on 64-bit), and what RegistryMonitor waits on.

    public static readonly nint HKEY_CLASSES_ROOT = unchecked((int)0x80000000);
    public static readonly nint HKEY_CURRENT_USER = unchecked((int)0x80000001);
    public static readonly nint HKEY_LOCAL_MACHINE = unchecked((int)0x80000002);
    public static readonly nint HKEY_USERS = unchecked((int)0x80000003);
    public static readonly nint HKEY_PERFORMANCE_DATA = unchecked((int)0x80000004);
    public static readonly nint HKEY_CURRENT_CONFIG = unchecked((int)0x80000005);

    public const int KEY_READ = 0x20019;

    /// <summary>
    /// Returns 0 (ERROR_SUCCESS) or a Win32 error code.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegOpenKeyExW")]
    public static extern int RegOpenKeyEx(nint hKey, string lpSubKey, uint ulOptions, int samDesired, out nint phkResult);

    /// <summary>
    /// With fAsynchronous set, returns at once and signals hEvent on the next change.
    /// </summary>
    [DllImport("advapi32.dll")]
    public static extern int RegNotifyChangeKeyValue(nint hKey, bool bWatchSubtree, RegChangeNotifyFilter dwNotifyFilter,
        SafeWaitHandle hEvent, bool fAsynchronous);

    [DllImport("advapi32.dll")]
    public static extern int RegCloseKey(nint hKey);
}
