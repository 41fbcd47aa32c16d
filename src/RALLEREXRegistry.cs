/*
 * Reads and writes string and integer values under the current user's registry hive and builds the
 * key paths the suite uses, all below one fixed root with Shared, Editor and PixelEditor branches.
 * Getters open keys read-only and fall back to the caller's default when a key or value is
 * missing; setters create the subkey first. DMXListenerPort chains two lookups: a version name
 * read from the NetVersion key selects which network key holds the port.
 */
using Microsoft.Win32;

namespace ZenriVel.DotNetShared
{
    public static class RALLEREXRegistry
    {
        // network state
        private const int DEFAULT_LISTENER_PORT = 8837;

        public static string GetStringValue(string subkey, string name, string defaultValue = "")
        {
            string value = defaultValue;

            // OpenSubKey yields null for a missing key, which leaves the default in place; the
            // using block releases the handle on every path.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subkey))
            {
                if (key != null)
                {
                    value = (string)key.GetValue(name, defaultValue);
                }
            }

            return value;
        }

        /// <summary>
        /// Writes a string value, creating the subkey when missing.
        /// </summary>
        public static void SetStringValue(string subkey, string name, string value)
        {
            // CreateSubKey opens an existing key for writing or creates the whole missing path.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subkey))
            {
                key.SetValue(name, value, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// dircode is a value name under root\Shared; an absent value yields the empty default.
        /// </summary>
        internal static string GetDirectory(string dircode)
        {
            return GetStringValue(RALLEREXKeyName("Shared"), dircode);
        }

        public static int GetIntegerValue(string subkey, string name, int defaultValue = 0)
        {
            int value = defaultValue;

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subkey))
            {
                if (key != null)
                {
                    value = (int)key.GetValue(name, defaultValue);
                }
            }

            return value;
        }

        /// <summary>
        /// Writes a DWORD value, creating the subkey when missing.
        /// </summary>
        public static void SetIntegerValue(string subkey, string name, int value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subkey))
            {
                key.SetValue(name, value, RegistryValueKind.DWord);
            }
        }

        public static bool GetBooleanValue(string subkey, string name, bool defaultValue = false)
        {
            // The default is passed through as 1 or 0 so a missing value still returns
            // defaultValue; any nonzero stored value reads as true.
            int value = GetIntegerValue(subkey, name, defaultValue ? 1 : 0);
            return (value == 0) ? false : true;
        }

        /// <summary>
        /// A null or empty keyName returns the bare root; "Shared" gives root\Shared.
        /// </summary>
        private static string RALLEREXKeyName(string keyName)
        {
            string rallerexKeyName = @"Software\Light-O-Rama";

            if (!string.IsNullOrEmpty(keyName))
                rallerexKeyName += @"\" + keyName;

            return rallerexKeyName;
        }

        /// <summary>
        /// The suite's Shared key.
        /// </summary>
        public static string SharedKeyName => RALLEREXKeyName("Shared");

        public static string SharedSubKeyName(string keyName)
        {
            return RALLEREXKeyName("Shared") + @"\" + keyName;
        }

        private static string SEKeyName(string keyName)
        {
            return RALLEREXKeyName("Editor") + @"\" + keyName;
        }

        public static string SEDisplayPreferencesKeyName()
        {
            return SEKeyName("DisplayPreferences");
        }

        public static string SETooltipsKeyName()
        {
            return SEDisplayPreferencesKeyName() + @"\Tooltips";
        }

        public static string PEKeyName(string keyName)
        {
            return RALLEREXKeyName("PixelEditor") + @"\" + keyName;
        }

        public static int DMXListenerPort
        {
            get
            {
                string versionKeyName = GetStringValue(SharedSubKeyName("NetVersion"), "Ver");
                // Without a recorded version name the network key is never opened.
                if (string.IsNullOrEmpty(versionKeyName)) return DEFAULT_LISTENER_PORT;

                // For Ver = "2" the lookup below opens root\Shared\Network2.
                string networkKeyName = "Network" + versionKeyName;

                int listenerPort;

                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SharedSubKeyName(networkKeyName)))
                {
                    // Both a missing network key and a missing DMXListenerPort value fall back to
                    // the default port.
                    listenerPort = (key == null) ? DEFAULT_LISTENER_PORT : (int)key.GetValue("DMXListenerPort", DEFAULT_LISTENER_PORT);
                }

                return listenerPort;
            }
        }
    }
}
