/*
 * Keeps one process-wide copy of license state in static fields, exposed through plain get/set
 * properties that other code fills in. LoadLicense reads bytes from a file or an array and hands
 * them to MyLicenseManager.LoadValidationData. InvalidateLicense, CheckConfirmationCode and
 * ReactivateLicense pass straight through to MyLicenseManager's static methods. The static
 * constructor sets the starting values on first use of the type, and Clear puts most of them back
 * to those values. LicenseLoaded raises LoadLicenseEvent for subscribers, and
 * LicenseLoadEventAttached reports whether any are attached.
 */
using System.Collections;
using DalraVel;

namespace License;


/// <summary>
/// Every member is static and the constructor is private, so no instances exist and every caller in
/// the process reads and writes the same state.
/// </summary>
internal class Status
{
    private static bool licensed;
    private static bool evaluation_Lock_Enabled;
    private static bool expiration_Date_Lock_Enable;
    private static bool number_Of_Uses_Lock_Enable;
    private static bool number_Of_Instances_Lock_Enable;
    private static bool hardware_Lock_Enabled;
    private static int evaluation_Time;
    private static int evaluation_Time_Current;
    private static string hardwareID;
    private static string license_HardwareID;
    private static int number_Of_Uses;
    private static int number_Of_Instances;
    private static int number_Of_Uses_Current;
    private static EvaluationType evaluation_Type;
    private static DateTime expiration_Date;
    private static SortedList keyValueList;
    private static byte[] license;
    private static bool expired;
    private static bool hardwareNotMatched;

    public delegate string InvalidateLicenseEventHandler();

    /// <summary>
    /// Resets the same fields the static constructor sets, except hardwareID and expiration_Date,
    /// which keep their current values. number_Of_Uses and number_Of_Uses_Current go back to 1, not
    /// 0. keyValueList and license are replaced by new empty objects rather than emptied in place,
    /// so references that callers already hold keep the old contents.
    /// </summary>
    internal static void Clear()
    {
        licensed = false;
        evaluation_Lock_Enabled = false;
        expiration_Date_Lock_Enable = false;
        number_Of_Uses_Lock_Enable = false;
        number_Of_Instances_Lock_Enable = false;
        hardware_Lock_Enabled = false;
        expired = false;
        hardwareNotMatched = false;
        evaluation_Time = 0;
        evaluation_Time_Current = 0;
        license_HardwareID = "";
        // The uses counters start at 1, while the instance count starts at 0.
        number_Of_Uses = 1;
        number_Of_Instances = 0;
        number_Of_Uses_Current = 1;
        evaluation_Type = EvaluationType.Trial_Days;
        keyValueList = new SortedList();
        license = new byte[0];
    }

    public static event InvalidateLicenseEventHandler InvalidateLicenseEvent;

    public delegate bool CheckConfirmationCodeEventHandler(string harwareID, string confirmationCode);
    public static event CheckConfirmationCodeEventHandler CheckConfirmationCodeEvent;

    public delegate void LoadLicenseEventHandler(byte[] license);
    public static event LoadLicenseEventHandler LoadLicenseEvent;

    public delegate bool ReactivateLicenseEventHandler(string code);
    public static event ReactivateLicenseEventHandler ReactivateLicenseEvent;

    public static string InvalidateLicense()
    {
        return MyLicenseManager.CreateInvalidationString();
    }

    public static bool CheckConfirmationCode(string a, string b)
    {
        return MyLicenseManager.CheckConfirmationCode(a, b);
    }

    /// <summary>
    /// Raises LoadLicenseEvent with the given bytes only when a handler is attached; the null check
    /// avoids a NullReferenceException when none is attached.
    /// </summary>
    internal static void LicenseLoaded(byte[] a)
    {
        if (LoadLicenseEvent != null)
        {
            LoadLicenseEvent(a);
        }
    }

    /// <summary>
    /// Lets a caller learn whether LicenseLoaded would reach any handler, without raising the
    /// event.
    /// </summary>
    internal static bool LicenseLoadEventAttached()
    {
        return LoadLicenseEvent != null;
    }

    public static void LoadLicense(byte[] a)
    {
        // A null or empty array is replaced by a one-byte array holding zero, so
        // LoadValidationData always receives at least one byte; for example, both null and new
        // byte[0] arrive as { 0 }. Each call creates a fresh MyLicenseManager.
        byte[] b = a;
        if (a == null || a.Length == 0)
        {
            b = new byte[] { 0 };
        }
        new MyLicenseManager().LoadValidationData(b);
    }

    public static bool ReactivateLicense(string a)
    {
        return MyLicenseManager.ReactivateLicense(a);
    }

    public static string GetHardwareID(bool a, bool b, bool c, bool d)
    {
        // The flags are passed on in a different order: this method's a, b, c and d become
        // Generate's third, first, fourth and second arguments. Callers must therefore order their
        // flags by this method's parameters, not by Generate's.
        return LicenseHardware.HardwareId.Generate(b, d, a, c);
    }

    public static void LoadLicense(string a)
    {
        // FileMode.Open requires the file to exist, so a missing path throws instead of creating a
        // file. The whole file is read into one array sized from the stream length and then handed
        // to the byte-array overload, which also turns an empty file into { 0 }.
        FileStream stream = new FileStream(a, FileMode.Open, FileAccess.Read);
        byte[] array = new byte[stream.Length];
        stream.Read(array, 0, array.Length);
        stream.Close();
        LoadLicense(array);
    }

    public static bool Expired
    {
        get
        {
            return Status.expired;
        }
        set
        {
            Status.expired = value;
        }
    }

    public static bool HardwareNotMatched
    {
        get
        {
            return Status.hardwareNotMatched;
        }
        set
        {
            Status.hardwareNotMatched = value;
        }
    }

    public static bool Licensed
    {
        get
        {
            return Status.licensed;
        }
        set
        {
            Status.licensed = value;
        }
    }

    public static string HardwareID
    {
        get
        {
            return Status.hardwareID;
        }
        set
        {
            Status.hardwareID = value;
        }
    }

    public static string License_HardwareID
    {
        get
        {
            return Status.license_HardwareID;
        }
        set
        {
            Status.license_HardwareID = value;
        }
    }

    public static bool Evaluation_Lock_Enabled
    {
        get
        {
            return Status.evaluation_Lock_Enabled;
        }
        set
        {
            Status.evaluation_Lock_Enabled = value;
        }
    }

    public static bool Expiration_Date_Lock_Enable
    {
        get
        {
            return Status.expiration_Date_Lock_Enable;
        }
        set
        {
            Status.expiration_Date_Lock_Enable = value;
        }
    }

    public static bool Number_Of_Uses_Lock_Enable
    {
        get
        {
            return Status.number_Of_Uses_Lock_Enable;
        }
        set
        {
            Status.number_Of_Uses_Lock_Enable = value;
        }
    }

    public static bool Number_Of_Instances_Lock_Enable
    {
        get
        {
            return Status.number_Of_Instances_Lock_Enable;
        }
        set
        {
            Status.number_Of_Instances_Lock_Enable = value;
        }
    }

    public static bool Hardware_Lock_Enabled
    {
        get
        {
            return Status.hardware_Lock_Enabled;
        }
        set
        {
            Status.hardware_Lock_Enabled = value;
        }
    }

    public static int Evaluation_Time
    {
        get
        {
            return Status.evaluation_Time;
        }
        set
        {
            Status.evaluation_Time = value;
        }
    }

    public static int Evaluation_Time_Current
    {
        get
        {
            return Status.evaluation_Time_Current;
        }
        set
        {
            Status.evaluation_Time_Current = value;
        }
    }

    public static int Number_Of_Uses_Current
    {
        get
        {
            return Status.number_Of_Uses_Current;
        }
        set
        {
            Status.number_Of_Uses_Current = value;
        }
    }

    public static int Number_Of_Uses
    {
        get
        {
            return Status.number_Of_Uses;
        }
        set
        {
            Status.number_Of_Uses = value;
        }
    }

    public static int Number_Of_Instances
    {
        get
        {
            return Status.number_Of_Instances;
        }
        set
        {
            Status.number_Of_Instances = value;
        }
    }

    public static EvaluationType Evaluation_Type
    {
        get
        {
            return Status.evaluation_Type;
        }
        set
        {
            Status.evaluation_Type = value;
        }
    }

    /// <summary>
    /// The getter and setter pass the array reference itself, so writing into the returned array
    /// changes the stored license bytes.
    /// </summary>
    public static byte[] License
    {
        get
        {
            return Status.license;
        }
        set
        {
            Status.license = value;
        }
    }

    public static DateTime Expiration_Date
    {
        get
        {
            return Status.expiration_Date;
        }
        set
        {
            Status.expiration_Date = value;
        }
    }

    public static SortedList KeyValueList
    {
        get
        {
            return Status.keyValueList;
        }
        set
        {
            Status.keyValueList = value;
        }
    }

    private Status()
    {
    }

    /// <summary>
    /// Runs once, before the first use of any Status member. expiration_Date starts as the local
    /// time of that moment and hardwareID starts empty; these are the two values that Clear leaves
    /// alone.
    /// </summary>
    static Status()
    {
        Status.licensed = false;
        Status.evaluation_Lock_Enabled = false;
        Status.expiration_Date_Lock_Enable = false;
        Status.number_Of_Uses_Lock_Enable = false;
        Status.number_Of_Instances_Lock_Enable = false;
        Status.hardware_Lock_Enabled = false;
        Status.evaluation_Time = 0;
        Status.evaluation_Time_Current = 0;
        Status.hardwareID = "";
        Status.license_HardwareID = "";
        Status.number_Of_Uses = 1;
        Status.number_Of_Instances = 0;
        Status.number_Of_Uses_Current = 1;
        Status.evaluation_Type = EvaluationType.Trial_Days;
        Status.expiration_Date = DateTime.Now;
        Status.keyValueList = new SortedList();
        Status.license = new byte[0];
        Status.expired = false;
        Status.hardwareNotMatched = false;
    }
}
