// Stand-in for the maker's licence manager (MyLicenseManager, EvaluationType, LicenseHardware), which no
// registry serves. It holds no licence and makes no key: LicenseManager.Validate on a type it guards always
// throws LicenseException, and every check it is asked for refuses.
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace DalraVel;

/// <summary>
/// A licence provider that grants no licence.
/// </summary>
public class MyLicenseManager : LicenseProvider
{
    /// <summary>
    /// Always null, so LicenseManager.Validate throws LicenseException.
    /// </summary>
    public override License? GetLicense(LicenseContext context, Type type, object? instance, bool allowExceptions) => null;

    /// <summary>
    /// No licence is ever loaded, so there is nothing to invalidate.
    /// </summary>
    public static string CreateInvalidationString() => string.Empty;

    public static bool CheckConfirmationCode(string hardwareId, string confirmationCode) => false;

    /// <summary>
    /// The data is refused: no licence is loaded from it.
    /// </summary>
    public void LoadValidationData(byte[] data)
    {
    }

    public static bool ReactivateLicense(string code) => false;
}

public enum EvaluationType
{
    Trial_Days
}

public static class LicenseHardware
{
    public static class HardwareId
    {
        /// <summary>
        /// A hash of the chosen parts of this machine, as hex groups.
        /// </summary>
        public static string Generate(bool machineName, bool processor, bool network, bool os)
        {
            var parts = new StringBuilder();
            if (machineName) parts.Append(Environment.MachineName);
            if (processor) parts.Append(Environment.ProcessorCount).Append(System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture);
            if (network) parts.AppendJoin(',', NetworkInterface.GetAllNetworkInterfaces().Select(n => n.GetPhysicalAddress()));
            if (os) parts.Append(Environment.OSVersion);
            var hex = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(parts.ToString())), 0, 10);
            return string.Join("-", hex.Chunk(5).Select(c => new string(c)));
        }
    }
}
