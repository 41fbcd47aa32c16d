/*
 * Gathers a one-time snapshot of the machine through WMI queries in the constructor: CPU name, OS
 * caption, version and address width, physical memory, and video controller descriptions. It
 * exposes them as read-only properties and writes them to a logger on request. Each query has its
 * own try block, so one failed query leaves only its own value empty while the others still fill
 * in. Values are never refreshed after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared;

[System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
public class RALLEREXSystemInfo : ISystemInfo, OS.Interfaces.ISystemInfo
{
    private string CPUDesc { get; }
    private string Win32Desc { get; }
    private string Win32Arch { get; }
    private string Win32_version { get; }
    private string Win32Memory { get; }
    private List<string> mGraphicsDesc { get; }
    public int AppBits { get; }

    public RALLEREXSystemInfo()
    {
        CPUDesc = string.Empty;
        Win32Desc = string.Empty;
        Win32Arch = string.Empty;
        Win32_version = string.Empty;
        Win32Memory = string.Empty;
        mGraphicsDesc = new List<string>();

        //App stuff
        AppBits = IntPtr.Size * 8;

        try
        {
            using var win32_cpu = new ManagementObjectSearcher("SELECT * FROM Win32_processor");
            using var win32_cpuResults = win32_cpu.Get();
            // Only the first processor is read; with no rows First throws, the catch runs and
            // CPUDesc stays empty.
            var processor = win32_cpuResults.Cast<ManagementObject>().First();
            CPUDesc = CleanString(processor["Name"] as string ?? "");
        }
        catch (Exception)
        {
            //do nothing
        }

        try
        {
            using var win32Os = new ManagementObjectSearcher("Select * from Win32_OperatingSystem");
            using var win32OsResults = win32Os.Get();
            var os = win32OsResults.Cast<ManagementObject>().First();
            // A null Caption makes the cast throw, which is caught and leaves Win32Desc empty.
            Win32Desc = ((string)os["Caption"]).Trim();
        }
        catch (Exception)
        {
            //do nothing
        }

        try
        {
            using var win32Cpu = new ManagementObjectSearcher("Select * from Win32_Processor");
            using var win32CpuResults = win32Cpu.Get();
            var processor = win32CpuResults.Cast<ManagementObject>().First();
            // Convert.ToString turns a null value into an empty string rather than throwing.
            Win32Arch = Convert.ToString(processor["AddressWidth"]);
        }
        catch (Exception)
        {
            //do nothing
        }

        try
        {
            using var win32Os = new ManagementObjectSearcher("Select * from Win32_OperatingSystem");
            using var win32OsResults = win32Os.Get();
            var os = win32OsResults.Cast<ManagementObject>().First();
            Win32_version = (string)os["Version"];
        }
        catch (Exception)
        {
            //do nothing
        }
        try
        {
            using var win32Cs = new ManagementObjectSearcher("Select * from Win32_ComputerSystem");
            using var win32CsResults = win32Cs.Get();
            var cs = win32CsResults.Cast<ManagementObject>().First();
            // Divides by 1024^3, so 17,079,205,888 bytes / 1,073,741,824 = 15.906, formatted as
            // "15.9 GB".
            Win32Memory = $"{Convert.ToUInt64(cs["TotalPhysicalMemory"]) / (1024.0 * 1024 * 1024):0.0} GB";
        }
        catch (Exception)
        {
            //do nothing
        }
        try
        {
            using var win32DisplayConfig = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController");
            using var win32DisplayConfigResults = win32DisplayConfig.Get();
            // Every adapter with a non-blank description is added, so the list can hold zero, one
            // or several entries. If an exception is raised partway, the entries already added are
            // kept.
            var dispConfig = win32DisplayConfigResults.OfType<ManagementObject>();
            foreach (var v in dispConfig)
            {
                var desc = v["Description"] as string;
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
    /// Trim removes the separating space when either part is empty; when both are empty the result
    /// is "".
    /// </summary>
    public string OsNameAndVersion => $"{OsName} {OsVersion}".Trim();

    /// <summary>
    /// Installed physical memory, e.g. "15.9 GB"; empty when it could not be read.
    /// </summary>
    public string TotalMemory => Win32Memory;

    public void WriteToLog(ILogger logger, string appVersionText)
    {
        logger.LogInformation("Version {Version} ({AppBits}-bit)", appVersionText, AppBits);
        logger.LogInformation("OS: {Os} ({Architecture}-bit)", OsNameAndVersion, OsArchitecture);
        logger.LogInformation("CPU: {Cpu}, memory: {Memory}", CpuName, TotalMemory);
        // Writes one log line per graphics entry and none when the list is empty.
        foreach (var desc in GraphicsDesc)
        {
            logger.LogInformation("Graphics: {Graphics}", desc);
        }
    }

    /// <summary>
    /// Applied to both the CPU name and the graphics descriptions. Suffix removal runs before
    /// number replacement, so "Vendor Model Six-Core Processor" becomes "Vendor Model Six-Core" and
    /// then "Vendor Model6-Core". " (TM)" is replaced before "(TM)" so the leading space is removed
    /// along with it.
    /// </summary>
    private static string CleanString(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return string.Empty;
        }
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
