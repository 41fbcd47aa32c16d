/*
 * Builds a hardware fingerprint of the current Windows machine from ten components, and converts,
 * parses and compares such fingerprints. The parameterless constructor reads BIOS, CD-ROM, IDE,
 * SCSI and sound data through WMI, the CPU from the registry, graphics and disk data through
 * native calls, the MAC address from network interfaces and the OS version from Environment,
 * storing each into a ComputerIdItem inherited from ComputerIdBase. The other two constructors
 * rebuild the items from a slash-separated string or a packed byte array. ToString, Compress,
 * MatchesId and both parsing constructors walk the items in one fixed order, so that order must
 * stay identical everywhere for values to round-trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace ZenriVel.DotNetShared.Activation
{
    [System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public sealed class ComputerId : ComputerIdBase
    {
        /// <summary>
        /// Windows path length limit; the volume and file system name buffers in
        /// RecordHardDriveInformation get one more character, 261.
        /// </summary>
        private const int MAX_PATH = 260;

        // Diagnostic trace of the values gathered while building the ID
        private readonly List<string> _fullIdBuilder;

        /// <summary>
        /// Computer Identity Constructor (use the system as the source)
        /// </summary>
        public ComputerId()
        {
            // Created first because the Record methods and GetWmic append diagnostic lines to this
            // list; the string and byte constructors only create it and leave it empty.
            _fullIdBuilder = new List<string>();
            // Each Record call clears its item before reading and clears it again if reading
            // throws, so a failing source does not stop the remaining components from being
            // gathered.
            RecordBiosIdFromOperatingSystem();
            RecordCdRomInformation();
            RecordCpuIdFromRegistry();
            RecordGraphicsInformation();
            RecordHardDriveInformation();
            RecordIdeInformation();
            RecordMacAddressIdFromOperatingSystem();
            RecordOSInformation();
            RecordScsiInformation();
            RecordSoundInformation();
        }
    
        /// <summary>
        /// Computer Identity Constructor (takes a string)
        /// </summary>
        public ComputerId(string id)
        {
            _fullIdBuilder = new List<string>();
            // The string must hold exactly ten slash-separated parts in ToString's order; for
            // example "a/b" splits into two parts and is rejected.
            string[] split = id.Split('/');
            if (split.Length != 10)
            {
                throw new ArgumentException("ID length needs to be 10.", nameof(id));
            }

            // Segment index i goes to the item written at position i by ToString, so this order
            // must match ToString.
            BIOS.FromString(split[0]);
            CD.FromString(split[1]);
            CPU.FromString(split[2]);
            Graphics.FromString(split[3]);
            HardDrive.FromString(split[4]);
            IDE.FromString(split[5]);
            MacAddr.FromString(split[6]);
            OS.FromString(split[7]);
            SCSI.FromString(split[8]);
            Sound.FromString(split[9]);
        }

        /// <summary>
        /// Computer Identity Constructor (takes a raw byte array)
        /// </summary>
        public ComputerId(byte[] compressedId)
        {
            _fullIdBuilder = new List<string>();
            // pos is shared by ref across all ten items, so they must be read here in exactly the
            // order Compress writes them.
            int pos = 0;
            BIOS.FromRawBits(compressedId, ref pos);
            CD.FromRawBits(compressedId, ref pos);
            CPU.FromRawBits(compressedId, ref pos);
            Graphics.FromRawBits(compressedId, ref pos);
            HardDrive.FromRawBits(compressedId, ref pos);
            IDE.FromRawBits(compressedId, ref pos);
            MacAddr.FromRawBits(compressedId, ref pos);
            OS.FromRawBits(compressedId, ref pos);
            SCSI.FromRawBits(compressedId, ref pos);
            Sound.FromRawBits(compressedId, ref pos);
        }

        /// <summary>
        /// Matches this id against another id.
        /// </summary>
        public bool MatchesId(string otherId)
        {
            // Null or empty input throws here, outside the try, so callers get this exception
            // rather than a false result.
            if (string.IsNullOrEmpty(otherId))
            {
                throw new ArgumentNullException(nameof(otherId));
            }

            try
            {
                // Any parse failure, such as a wrong segment count, is caught below and reported
                // as no match.
                ComputerId idOther = new ComputerId(otherId);

                // Each item adds to the running total and totalMax through the ref parameters,
                // comparing itself with the matching item of the other ID.
                double total = 0;
                double totalMax = 0;

                BIOS.CalculateMatch(idOther.BIOS, ref total, ref totalMax);
                CD.CalculateMatch(idOther.CD, ref total, ref totalMax);
                CPU.CalculateMatch(idOther.CPU, ref total, ref totalMax);
                Graphics.CalculateMatch(idOther.Graphics, ref total, ref totalMax);
                HardDrive.CalculateMatch(idOther.HardDrive, ref total, ref totalMax);
                IDE.CalculateMatch(idOther.IDE, ref total, ref totalMax);
                MacAddr.CalculateMatch(idOther.MacAddr, ref total, ref totalMax);
                OS.CalculateMatch(idOther.OS, ref total, ref totalMax);
                SCSI.CalculateMatch(idOther.SCSI, ref total, ref totalMax);
                Sound.CalculateMatch(idOther.Sound, ref total, ref totalMax);

                // A match needs a maximum of at least 1 and at least half of it reached: total 3
                // of totalMax 6 matches since 6 >= 6, 2.5 of 6 does not, and a totalMax of 0 never
                // matches.
                return totalMax >= 1 && (total * 2 >= totalMax);
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Writes the ten items separated by '/', the format the string constructor and MatchesId
        /// parse back.
        /// </summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(BIOS);
            sb.Append('/');
            sb.Append(CD);
            sb.Append('/');
            sb.Append(CPU);
            sb.Append('/');
            sb.Append(Graphics);
            sb.Append('/');
            sb.Append(HardDrive);
            sb.Append('/');
            sb.Append(IDE);
            sb.Append('/');
            sb.Append(MacAddr);
            sb.Append('/');
            sb.Append(OS);
            sb.Append('/');
            sb.Append(SCSI);
            sb.Append('/');
            sb.Append(Sound);
            return sb.ToString();
        }

        /// <summary>
        /// Converts the ID to bits.
        /// </summary>
        internal byte[] Compress()
        {
            var ret = new List<byte>();
            try
            {
                // pos starts at 0 and is threaded through the items in the same order the byte
                // constructor reads them.
                int pos = 0;
                BIOS.ToRawBits(ret, ref pos);
                CD.ToRawBits(ret, ref pos);
                CPU.ToRawBits(ret, ref pos);
                Graphics.ToRawBits(ret, ref pos);
                HardDrive.ToRawBits(ret, ref pos);
                IDE.ToRawBits(ret, ref pos);
                MacAddr.ToRawBits(ret, ref pos);
                OS.ToRawBits(ret, ref pos);
                SCSI.ToRawBits(ret, ref pos);
                Sound.ToRawBits(ret, ref pos);
            }
            catch (Exception)
            {
                // A failure anywhere discards partial output, so the length check below returns
                // null.
                ret.Clear();
            }

            // Only an output of exactly nine bytes is returned; any other length, including the
            // empty list left after an exception, gives null.
            return ret.Count == 9 ? ret.ToArray() : null;
        }

        //------------------------------------------------------

        private static string StripComponentOffKeyPath(string path)
        {
            // Removes the last backslash-separated segment only when the path has at least two
            // backslashes: "A\B\C" becomes "A\B", while "A\B" and "A" come back unchanged.
            if (path is null)
            {
                return null;
            }

            int firstSlash = path.IndexOf('\\');
            int lastSlash = path.LastIndexOf('\\');
            if (firstSlash < 0 || lastSlash < 0 || firstSlash == lastSlash)
            {
                return path;
            }
            return path[..lastSlash];
        }

        /// <summary>
        /// Generates a BIOS identification string from the current computer.
        /// </summary>
        private void RecordBiosIdFromOperatingSystem()
        {
            BIOS.Clear();

            try
            {
                // GetWmic returns the ordinally smallest serial among BIOS instances, or null when
                // none has a string value; null is stored as an empty string, so the item is still
                // set.
                string id = GetWmic("BIOS", "SerialNumber");
                BIOS.Store(id ?? string.Empty);
            }
            catch (Exception)
            {
                BIOS.Clear();
            }
        }

        private void RecordCdRomInformation()
        {
            CopyFromWmic("CDROMDrive", CD);
        }

        /// <summary>
        /// Generates a CPU identification string from the current computer.
        /// </summary>
        private void RecordCpuIdFromRegistry()
        {
            CPU.Clear();

            try
            {
                // Only processor 0 is read; a missing key leaves CPU cleared.
                const string keyPath = "HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0";
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    if (key is not null)
                    {
                        string name = key.GetValue("ProcessorNameString") as string ?? string.Empty;
                        string identifier = key.GetValue("Identifier") as string ?? string.Empty;
                        // Stored only when at least one value is present; an empty identifier with
                        // name X gives "-X".
                        if (!string.IsNullOrEmpty(name) || !string.IsNullOrEmpty(identifier))
                        {
                            string val = identifier + '-' + name;
                            _fullIdBuilder.Add("CPU: " + val);
                            CPU.Store(val);
                        }
                    }
                }
            }
            catch (Exception)
            {
                CPU.Clear();
            }
        }

        /// <summary>
        /// Generates a Graphics identification string from the current computer.
        /// </summary>
        private void RecordGraphicsInformation()
        {
            Graphics.Clear();
            // Device must be the primary display
            NativeMethods.DISPLAY_DEVICE device = default(NativeMethods.DISPLAY_DEVICE);
            // cb has to hold the struct size before each EnumDisplayDevices call, so it is set
            // here and reset at the end of every iteration as the same struct is reused.
            device.cb = Marshal.SizeOf(device);
            try
            {
                // Enumerates adapters by index until the call returns false; if none has the
                // primary flag, Graphics stays cleared.
                for (uint i = 0; NativeMethods.EnumDisplayDevices(null, i, ref device, 0); ++i)
                {
                    string outt = $"DISPLAY{i}: Name: {device.DeviceName}, String: {device.DeviceString}, Flags: {device.StateFlags}, ID: {device.DeviceID}, Key: {device.DeviceKey}";
                    _fullIdBuilder.Add(outt);
                    if (device.StateFlags.HasFlag(NativeMethods.DisplayDeviceStateFlags.PrimaryDevice))
                    {
                        // The first primary adapter's DeviceID is kept and enumeration stops
                        // there.
                        Graphics.Store(device.DeviceID);
                        break;
                    }
                    device.cb = Marshal.SizeOf(device);
                }
            }
            catch (Exception)
            {
                Graphics.Clear();
            }
        }

        /// <summary>
        /// Generates a HDD identification string from the current computer.
        /// </summary>
        private void RecordHardDriveInformation()
        {
            HardDrive.Clear();
            try
            {
                // Root of the system directory, for example "C:\" when the system folder is on
                // drive C.
                string root = Path.GetPathRoot(Environment.SystemDirectory);

                // Try with Kernel32
                var pathName = new System.Text.StringBuilder(MAX_PATH + 1);
                var volumeName = new System.Text.StringBuilder(MAX_PATH + 1);
                // Only the serial number output is used; a false return leaves HardDrive cleared.
                if (NativeMethods.GetVolumeInformation(root,
                    volumeName,
                    volumeName.Capacity,
                    out uint serialNumber,
                    out uint maximumComponentLength,
                    out NativeMethods.FileSystemFeature flags,
                    pathName,
                    pathName.Capacity))
                {
                    _fullIdBuilder.Add($"HDD: {root}, serial: {serialNumber}");
                    // The 32-bit volume serial is stored as four bytes in the machine's byte order
                    // via BitConverter.
                    HardDrive.Store(BitConverter.GetBytes(serialNumber));
                }
            }
            catch (Exception)
            {
                HardDrive.Clear();
            }
        }

        /// <summary>
        /// Generates an IDE identification string from the current computer.
        /// </summary>
        private void RecordIdeInformation()
        {
            CopyFromWmic("IDEController", IDE);
        }

        /// <summary>
        /// Generates a Mac Address identification string from the current computer.
        /// </summary>
        /// <remarks>
        /// Stores the MAC address of the current system with the minimum value,
        /// which requires enumerating all of the adapters and choosing one, as they
        /// are not returned in an ordinal arrangement by
        /// <see cref="NetworkInterface.GetAllNetworkInterfaces"/>.
        /// Order also varies between platforms.
        /// </remarks>
        private void RecordMacAddressIdFromOperatingSystem()
        {
            MacAddr.Clear();
            try
            {
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                byte[] result = null;
                foreach (NetworkInterface n in networkInterfaces)
                {
                    // Only Ethernet-type interfaces with at least one address byte are considered.
                    if (n.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
                    {
                        continue;
                    }

                    byte[] physicalAddress = n.GetPhysicalAddress().GetAddressBytes();
                    if (physicalAddress.Length == 0)
                    {
                        continue;
                    }

                    // Not a great comparer, but will do the job for now
                    bool useNew = false;
                    _fullIdBuilder.Add("MAC: " + TextUtils.ByteArrayToHexString(physicalAddress, "-", 0, 99999));
                    // A shorter address wins; equal lengths compare byte by byte, so 00-0B-..
                    // beats 00-1A-.. at the second byte, and an identical address keeps the
                    // earlier one.
                    if (result == null || physicalAddress.Length < result.Length)
                    {
                        useNew = true;
                    }
                    else if (physicalAddress.Length == result.Length)
                    {
                        for (int i = 0; i < physicalAddress.Length; i++)
                        {
                            if (physicalAddress[i] < result[i])
                            {
                                useNew = true;
                                break;
                            }
                            else if (physicalAddress[i] > result[i])
                            {
                                break;
                            }
                        }
                    }

                    if (useNew)
                    {
                        result = physicalAddress;
                    }
                }

                // With no eligible interface MacAddr stays cleared.
                if (result != null)
                {
                    _fullIdBuilder.Add("FULLMAC: " + TextUtils.ByteArrayToHexString(result, "-", 0, 99999));
                    MacAddr.Store(result);
                }
            }
            catch (Exception)
            {
                MacAddr.Clear();
            }
        }

        /// <summary>
        /// Generates an operating system identification string from the current computer.
        /// </summary>
        private void RecordOSInformation()
        {
            OS.Clear();
            try
            {
                int platform = (int)Environment.OSVersion.Platform;
                // Gives platform.major.minor, for example "2.10.0" for PlatformID.Win32NT (value
                // 2) with version 10.0.
                string val = $"{platform}.{Environment.OSVersion.Version.Major}.{Environment.OSVersion.Version.Minor}";
                _fullIdBuilder.Add("OS: " + val);
                OS.Store(val);
            }
            catch (Exception)
            {
                OS.Clear();
            }
        }

        /// <summary>
        /// Generates a SCSI identification string from the current computer.
        /// </summary>
        private void RecordScsiInformation()
        {
            CopyFromWmic("SCSIController", SCSI);
        }

        /// <summary>
        /// Generates a sound device identification string from the current computer.
        /// </summary>
        private void RecordSoundInformation()
        {
            CopyFromWmic("SoundDevice", Sound);
        }

        /// <summary>
        /// Shared by the CD, IDE, SCSI and sound records: takes the ordinally smallest DeviceID of
        /// the Win32 class, drops its last path segment and stores it; with no string DeviceID the
        /// item stays cleared.
        /// </summary>
        private void CopyFromWmic(string topic, ComputerIdItem visit)
        {
            visit.Clear();
            try
            {
                string id = GetWmic(topic, "DeviceID");
                if (id is not null)
                {
                    id = StripComponentOffKeyPath(id);
                    _fullIdBuilder.Add(topic + "->ID: " + id);
                    visit.Store(id ?? string.Empty);
                }
            }
            catch (Exception)
            {
                visit.Clear();
            }
        }

        /// <summary>
        /// Runs "SELECT field FROM Win32_key"; queryPath is only written to the trace, as the
        /// searcher is given just the query. The result is the ordinally smallest string value over
        /// all instances, so it does not depend on enumeration order; non-string values are skipped
        /// and null means none qualified.
        /// </summary>
        private string GetWmic(string key, string field)
        {
            string queryPath = "root\\CIMV2";
            string finalCommand = $"SELECT {field} FROM Win32_{key}";
            _fullIdBuilder.Add("WMI: " + queryPath + $" -> {finalCommand}");
            string data = null;
            foreach (var obj in new ManagementObjectSearcher(finalCommand).Get().OfType<ManagementObject>())
            {
                if (obj[field] is string id)
                {
                    _fullIdBuilder.Add("ID: " + id);
                    // For example, values "B" then "A" yield "A".
                    if (data == null || string.Compare(id, data, StringComparison.Ordinal) < 0)
                    {
                        data = id;
                    }
                }
            }
            return data;
        }
    }
}
