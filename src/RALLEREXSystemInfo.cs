using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace ZenriVel.DotNetShared;

[System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
public class RALLEREXSystemInfo
{
    private string CPUDesc { get; }
    private string Win32Desc { get; }
    private string Win32Arch { get; }
    private string Win32_version { get; }
    private List<string> mGraphicsDesc { get; }
    public int AppBits { get; }

    public RALLEREXSystemInfo()
    {
        CPUDesc = string.Empty;
        Win32Desc = string.Empty;
        Win32Arch = string.Empty;
        Win32_version = string.Empty;
        mGraphicsDesc = new List<string>();

        //App stuff
        AppBits = IntPtr.Size * 8;

        // Each query is tried on its own, so one failing query leaves only its field empty instead
        // of losing all of them.
        try
        {
            var win32_cpu = new ManagementObjectSearcher("SELECT * FROM Win32_processor");
            // First throws when the query returns nothing; the catch then keeps the empty default.
            var processor = win32_cpu.Get().Cast<ManagementObject>().First();
            CPUDesc = CleanString(processor["Description"] as string ?? "");
        }
        catch (Exception)
        {
            //do nothing
        }

        try
        {
            var win32Os = new ManagementObjectSearcher("Select * from Win32_OperatingSystem");
            var os = win32Os.Get().Cast<ManagementObject>().First();
            Win32Desc = ((string)os["Caption"]).Trim();
        }
        catch (Exception)
        {
            //do nothing
        }

        try
        {
            var win32Os = new ManagementObjectSearcher("Select * from Win32_Processor");
            var os = win32Os.Get().Cast<ManagementObject>().First();
            Win32Arch = (string)os["AddressWidth"];
        }
        catch (Exception)
        {
            //do nothing
        }

        try
        {
            var win32Os = new ManagementObjectSearcher("Select * from Win32_OperatingSystem");
            var os = win32Os.Get().Cast<ManagementObject>().First();
            Win32_version = (string)os["Version"];
        }
        catch (Exception)
        {
            //do nothing
        }
        try
        {
            var win32DisplayConfig = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController");
            var dispConfig = win32DisplayConfig.Get().OfType<ManagementObject>();
            foreach (var v in dispConfig)
            {
                var desc = v["Description"] as string;
                // Adapters with a blank description are left out, so the list may be empty.
                if (!string.IsNullOrWhiteSpace(desc))
                {
                    mGraphicsDesc.Add(CleanString(desc));
                }
            }
        }
        catch (Exception)
        {
            //do nothing
        }
    }

    public string CpuName => CPUDesc;

    public string OsName => Win32Desc;

    public string OsArchitecture => Win32Arch;

    public string OsVersion => Win32_version;
    public List<string> GraphicsDesc => mGraphicsDesc;

    /// <summary>
    /// Null or empty input gives an empty string, never null.
    /// </summary>
    private static string CleanString(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return string.Empty;
        }
        // Example: "Intel(R) Core(TM) i7 Eight CPU" becomes "Intel(R) Core i78".
        return s.Replace(" CPU", "")
            .Replace(" Processor", "")
            .Replace(" Eight", "8")
            .Replace(" Six", "6")
            .Replace(" Four", "4")
            .Replace(" Two", "2")
            .Replace(" (TM)", "")
            .Replace("(TM)", "")
            .Trim();
    }
}
