using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace ZenriVel.DotNetShared.Activation
{
    [System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public class Activation : IActivation
    {
        // ReSharper disable InconsistentNaming
        public const int ACTIVATION_ISSUE_NONE = 0;
        /// <summary>
        /// Codes stored in ActivationIssue; because the setter keeps the first non-zero code, the
        /// value seen by callers is the earliest failure since the last reset to
        /// ACTIVATION_ISSUE_NONE.
        /// </summary>
        public const int ACTIVATION_ISSUE_UNKNOWN_ATFL = 1;
        public const int ACTIVATION_ISSUE_POST_REG_SET = 2;
        public const int ACTIVATION_ISSUE_UNKNOWN_PAT = 3;
        public const int ACTIVATION_ISSUE_UNEXPECTED_LICENSE_KEY = 4;
        public const int ACTIVATION_ISSUE_UNEXPECTED_LICENSE_NAME = 5;
        public const int ACTIVATION_ISSUE_UNEXPECTED_COMP_ID = 6;
        public const int ACTIVATION_ISSUE_UNEXPECTED_MAJOR_VERSION = 7;
        public const int ACTIVATION_ISSUE_UNEXPECTED_MINOR_VERSION = 8;
        public const int ACTIVATION_ISSUE_GET_MODULE_INSTANCE = 9;
        public const int ACTIVATION_ISSUE_LESS_THAN_BASIC = 10;

        /// <summary>
        /// Codes from here on come from decoding and parsing a token; code 35 is also combined with
        /// a progress marker as 1000 * marker + 35, so an exception after marker 42 reads as 42035.
        /// </summary>
        public const int ACTIVATION_ISSUE_AUTH_TOKEN_LEN = 11;
        public const int ACTIVATION_ISSUE_NO_TOKEN_KEY = 12;
        public const int ACTIVATION_ISSUE_TOKEN_KEY_SAFE_ARRAY = 13;
        public const int ACTIVATION_ISSUE_NO_SHA2HMAC = 14;
        public const int ACTIVATION_ISSUE_SHA2HMAC_START = 15;
        public const int ACTIVATION_ISSUE_ENCR_PAYLOAD_SAFE_ARRAY = 16;
        public const int ACTIVATION_ISSUE_SHA2HMAC_UPDATE = 17;
        public const int ACTIVATION_ISSUE_SHA2HMAC_FINISH = 18;
        public const int ACTIVATION_ISSUE_HMAC_SAFE_ARRAY = 19;
        public const int ACTIVATION_ISSUE_HMAC_LENGTH = 20;
        public const int ACTIVATION_ISSUE_HMAC_MISMATCH = 21;
        public const int ACTIVATION_ISSUE_IV_SAFE_ARRAY = 22;
        public const int ACTIVATION_ISSUE_NO_AESCFB = 23;
        public const int ACTIVATION_ISSUE_AESCFB_INIT = 24;
        public const int ACTIVATION_ISSUE_AESCFB_CRYPT = 25;
        public const int ACTIVATION_ISSUE_PAYLOAD_SAFE_ARRAY = 26;
        public const int ACTIVATION_ISSUE_PAYLOAD_LENGTH = 27;
        public const int ACTIVATION_ISSUE_PARSE_LICENSE_KEY = 28;
        public const int ACTIVATION_ISSUE_PARSE_LICENSE_NAME = 29;
        public const int ACTIVATION_ISSUE_PARSE_COMP_ID = 30;
        public const int ACTIVATION_ISSUE_PARSE_FEATURE_LEVEL = 31;
        public const int ACTIVATION_ISSUE_PARSE_MAJOR_VERSION = 32;
        public const int ACTIVATION_ISSUE_PARSE_MINOR_VERSION = 33;
        public const int ACTIVATION_ISSUE_PARSE_REVISION = 34;
        public const int ACTIVATION_ISSUE_PARSE_AUTH_TOKEN_EXCEPTION = 35;
        public const int ACTIVATION_ISSUE_NO_REGISTRY_KEY = 36;
        // ReSharper restore InconsistentNaming

        private readonly ILogger? _logger = LogUtils.Instance.LogFactory?.CreateLogger<Activation>();

        /// <summary>
        /// Null when not running on Windows, in which case ThisComputerMatchesId is always false
        /// and both offline paths return null or throw.
        /// </summary>
        private readonly ComputerId? _computerId;
        /// <summary>
        /// Cached once in the constructor; empty when not running on Windows.
        /// </summary>
        private readonly string _computerIdString;
        /// <summary>
        /// Set to true before the registry is read, so later non-forced calls to
        /// CheckOSOnlyIfNecessary return at once even if that read failed; only a forced call reads
        /// again.
        /// </summary>
        private bool _fetchedFromSubkey;
        /// <summary>
        /// Backing field for ActivationIssue; written only through its sticky setter.
        /// </summary>
        private int _activationIssue;

        /// <summary>
        /// Get or sets the license name.
        /// </summary>
        public string LicenseName { get; private set; }

        /// <summary>
        /// Gets or sets the activated license key. If not activated, returns a blank.
        /// </summary>
        public string LicenseKey { get; private set; }

        /// <summary>
        /// Both levels start at DEMO and the license strings empty, so any failed or skipped
        /// registry load leaves the object in demo mode.
        /// </summary>
        public Activation()
        {
            FeatureLevel = EnumFeatureLevel.FEATURE_LEVEL_DEMO;
            SuperStarFeatureLevel = EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_DEMO;
            LicenseKey = string.Empty;
            LicenseName = string.Empty;
            BetaFeatureLevelBumped = false;
            BetaVersionBumped = false;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                _computerId = new ComputerId();
                _computerIdString = _computerId.ToString();
                // Loads the stored activation immediately, which also sets _fetchedFromSubkey so
                // the property getters below do not touch the registry again.
                CheckOSOnlyIfNecessary(false);
            }
            else
            {
                _computerId     = null;
                _computerIdString = string.Empty;
            }
        }

        /// <summary>
        /// If not empty, Gets the string representation of the currently activated feature level. Otherwise gets DEMO.
        /// </summary>
        public string FeatureLevelName
        {
            get
            {
                // Ensures the registry values have been loaded before FeatureLevel is read; after
                // the constructor has run on Windows this returns without doing anything.
                CheckOSOnlyIfNecessary(false);

                // The default arm prints the numeric value of a level not listed here, for example
                // "Unknown(7)" for a level whose value is 7.
                return (FeatureLevel) switch
                {
                    EnumFeatureLevel.FEATURE_LEVEL_DEMO        => "DEMO",
                    EnumFeatureLevel.FEATURE_LEVEL_BASIC       => "BASIC",
                    EnumFeatureLevel.FEATURE_LEVEL_BASIC_PLUS  => "BASIC+",
                    EnumFeatureLevel.FEATURE_LEVEL_STANDARD    => "STANDARD",
                    EnumFeatureLevel.FEATURE_LEVEL_ADVANCED    => "ADVANCED",
                    EnumFeatureLevel.FEATURE_LEVEL_PRO         => "PRO",
                    _                                           => $"Unknown({(int)FeatureLevel})"
                };
            }
        }

        /// <summary>
        /// Are we activated?
        /// </summary>
        public bool IsActivated
        {
            get
            {
                CheckOSOnlyIfNecessary(false);

                // Any level other than DEMO counts as activated, including BASIC.
                return FeatureLevel != EnumFeatureLevel.FEATURE_LEVEL_DEMO;
            }
        }

        /// <summary>
        /// Gets the maxtimum number of tracks allowed based on the feature level.
        /// </summary>
        public int MaxTracks
        {
            get
            {
                // Relies on the numeric order of EnumFeatureLevel: every level up to and including
                // BASIC_PLUS gets 2 tracks, levels above it up to STANDARD get 4, and higher
                // levels are unlimited. Unlike the other getters this one does not call
                // CheckOSOnlyIfNecessary.
                if (FeatureLevel <= EnumFeatureLevel.FEATURE_LEVEL_BASIC_PLUS)
                {
                    return 2;
                }

                if (FeatureLevel <= EnumFeatureLevel.FEATURE_LEVEL_STANDARD)
                {
                    return 4;
                }

                return int.MaxValue;
            }
        }

        /// <summary>
        /// Gets the maxtimum number of timing grids allowed based on the feature level.
        /// </summary>
        public int MaxTimingGrids => int.MaxValue;

        /// <summary>
        /// Check to see if we should be encrypting save files.
        /// </summary>
        public bool EncryptSaveFiles => FeatureLevel == EnumFeatureLevel.FEATURE_LEVEL_DEMO;

        /// <summary>
        /// Support DMX to intensity automatic remapping based on feature level.
        /// </summary>
        public bool SupportsDMXIntensity => HigherOrEqualToFeatureLevel(EnumFeatureLevel.FEATURE_LEVEL_ADVANCED);

        /// <summary>
        /// Support Shell commands based on the feature level.
        /// </summary>
        public bool SupportsShellCommands => HigherOrEqualToFeatureLevel(EnumFeatureLevel.FEATURE_LEVEL_ADVANCED);

        /// <summary>
        /// Support creating protected sequences based on the feature level.
        /// </summary>
        public bool SupportsCreatingProtectedSequences => HigherOrEqualToFeatureLevel(EnumFeatureLevel.FEATURE_LEVEL_ADVANCED);

        /// <summary>
        /// Support exporting as xLights network.
        /// </summary>
        public bool SupportsNetworkExport => HigherOrEqualToFeatureLevel(EnumFeatureLevel.FEATURE_LEVEL_ADVANCED);

        /// <summary>
        /// Support sub sequenes and others.
        /// </summary>
        public bool SupportsSubsequence => HigherOrEqualToFeatureLevel(EnumFeatureLevel.FEATURE_LEVEL_ADVANCED);

        /// <summary>
        /// Supports creation of background sequences in the show.
        /// </summary>
        public bool SupportsShowBackgroundSequences => HigherOrEqualToFeatureLevel(EnumFeatureLevel.FEATURE_LEVEL_STANDARD);

        /// <summary>
        /// Supports creation of start sequences in the show.
        /// </summary>
        public bool SupportsShowStartSequences => HigherOrEqualToFeatureLevel(EnumFeatureLevel.FEATURE_LEVEL_BASIC);

        /// <summary>
        /// Supports creation of end sequences in the show.
        /// </summary>
        public bool SupportsShowEndSequences => HigherOrEqualToFeatureLevel(EnumFeatureLevel.FEATURE_LEVEL_BASIC);

        /// <summary>
        /// Supports creation of interactive groups in the show.
        /// </summary>
        public bool SupportsShowInteractiveGroups => HigherOrEqualToFeatureLevel(EnumFeatureLevel.FEATURE_LEVEL_ADVANCED);

        /// <summary>
        /// Supports creation of on demand sequences in the show.
        /// </summary>
        public bool SupportsShowOnDemand => HigherOrEqualToFeatureLevel(EnumFeatureLevel.FEATURE_LEVEL_BASIC);

        /// <summary>
        /// Supports creation of live shows in the show.
        /// </summary>
        public bool SupportsLiveShows => HigherOrEqualToFeatureLevel(EnumFeatureLevel.FEATURE_LEVEL_PRO);

        /// <summary>
        /// Supports the intensity blobs.
        /// </summary>
        public bool SupportsIntensityBlobs => HigherOrEqualToFeatureLevel(EnumFeatureLevel.FEATURE_LEVEL_PRO) || BetaFeatureLevelBumped;

        /// <summary>
        /// Set back to false by the constructor and by CorrectBetaForNonWin32; when true it also
        /// turns on SupportsIntensityBlobs below PRO.
        /// </summary>
        public bool BetaFeatureLevelBumped { get; private set; }

        public bool BetaVersionBumped { get; private set; }

        /// <summary>
        /// Written only by the constructor and by CheckOSOnlyIfNecessary, always from a value
        /// TestIdentificationString has already mapped onto a named tier or DEMO.
        /// </summary>
        public EnumFeatureLevel FeatureLevel { get; private set; }

        public EnumSuperStarFeatureLevel SuperStarFeatureLevel { get; private set; }

        /// <summary>
        /// If not null, gets the string version of the computer id.
        /// </summary>
        public string ComputerID => _computerIdString;

        public string SuperStarFeatureLevelName
        {
            get
            {
                // Does not trigger a registry load, so it reflects whatever SuperStarFeatureLevel
                // the constructor or the last forced reload stored.
                return SuperStarFeatureLevel switch
                {
                    EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_DEMO => "DEMO",
                    EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_2_CCR => "2 CCR",
                    EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_4_CCR => "4 CCR",
                    EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_8_CCR => "8 CCR",
                    EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_16_CCR => "16 CCR",
                    EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_24_CCR => "24 CCR",
                    EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_40_CCR => "40 CCR",
                    EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_60_CCR => "60 CCR",
                    EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_80_CCR => "80 CCR",
                    EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_160_CCR => "160 CCR",
                    EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_320_CCR => "320 CCR",
                    _ => $"Unknown({SuperStarFeatureLevel})"
                };
            }
        }

        /// <summary>
        /// If this returns a non-zero value, there is an issue with activation.
        /// </summary>
        public int ActivationIssue
        {
            // Reads the first non-zero code recorded since the last reset.
            get => _activationIssue;
            private set
            {
                // Sticky rule: once a non-zero code is stored, only zero replaces it. For example,
                // after ACTIVATION_ISSUE_NO_REGISTRY_KEY (36) is set, a later
                // ACTIVATION_ISSUE_UNEXPECTED_LICENSE_KEY (4) is ignored.
                if (value == 0 || _activationIssue == 0)
                {
                    // Don't change value if it was != 0 unless we're reseting it to 0
                    _activationIssue = value;
                }
            }
        }

        /// <summary>
        /// Checks to see the computer id component of the identification contains the specified string.
        /// </summary>
        /// <param name="compId">The computer id to use in checking.</param>
        /// <returns>True if it matches. Otherwise, false.</returns>
        public bool ThisComputerMatchesId(string compId)
        {
            // A null id is compared as an empty string; without a ComputerId (not on Windows) the
            // answer is always false.
            return _computerId != null && _computerId.MatchesId(compId ?? string.Empty);
        }

        public void ActivateRALLEREX(string authToken, string licenseName, string licenseKey)
        {
            // Clears any earlier code so the outcome of this attempt can be recorded.
            ActivationIssue = ACTIVATION_ISSUE_NONE;
            // Validates the token against the supplied name and key before anything is written, so
            // a rejected token never reaches the registry.
            var level = TestIdentificationString(authToken, licenseName, licenseKey);
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || level.FeatureLevel == EnumFeatureLevel.FEATURE_LEVEL_DEMO)
            {
                // If validation already stored a more specific code, the sticky setter keeps that
                // one and this assignment has no effect.
                ActivationIssue = ACTIVATION_ISSUE_UNKNOWN_ATFL;
                return;
            }

            // The three values are written to the same subkey that CheckOSOnlyIfNecessary reads
            // back.
            var rKey = RALLEREXRegistry.SharedSubKeyName("Activation");
            RALLEREXRegistry.SetStringValue(rKey, "LicenseKey", licenseKey);
            RALLEREXRegistry.SetStringValue(rKey, "LicenseName", licenseName);
            RALLEREXRegistry.SetStringValue(rKey, "AuthToken", authToken);
            // Set before the reload, so after a successful activation ActivationIssue reads 2 and
            // any code produced during the reload is not recorded.
            ActivationIssue = ACTIVATION_ISSUE_POST_REG_SET;
            // Forces a fresh read even though _fetchedFromSubkey is already true, so FeatureLevel
            // and SuperStarFeatureLevel pick up the new token.
            CheckOSOnlyIfNecessary(true);
        }

        public void ActivateRALLEREXOffline(string offlineAuthKey, string licenseName, string licenseKey)
        {
            // A null or empty token, from bad input or a failed check, means nothing is activated
            // and ActivationIssue is left as it was.
            var authToken = OfflineAuthTokenFromRegistrationKey(offlineAuthKey, licenseName, licenseKey);
            if (!string.IsNullOrEmpty(authToken))
            {
                ActivateRALLEREX(authToken, licenseName, licenseKey);
            }
        }

        /// <summary>
        /// Builds the offline registration key for this computer.
        /// </summary>
        /// <param name="licenseName">The license name.</param>
        /// <param name="licenseKey">The license key.</param>
        /// <returns>The registration key, or null if the encrypted payload has an unexpected length.</returns>
        /// <exception cref="ArgumentNullException">The license name or license key is empty.</exception>
        public string OfflineRegistrationKey(string licenseName, string licenseKey)
        {
            // payload consists of:
            //   osMajorVersion          = 2 bytes
            //   osMinorVersion          = 2 bytes
            //   osRevision              = 2 bytes
            //   computerId              = compressed ComputerId
            //   appendDigest            = 1 check byte computed over all preceding bits
            // payload is then encrypted with AES ECB using a secret key calculated from the license name and license key
            // the 16 encrypted bytes are written as 8 groups of 4 hex characters, each followed by a check digit
            if (string.IsNullOrEmpty(licenseName))
            {
                // An empty name or key would derive the AES key from the salt alone, so both are
                // required.
                throw new ArgumentNullException(nameof(licenseName));
            }

            if (string.IsNullOrEmpty(licenseKey))
            {
                throw new ArgumentNullException(nameof(licenseKey));
            }

            var payload = new List<byte>();
            // Without a readable file version of the running executable no key can be built, and
            // the call throws.
            var currentVersion =  AppVersion() ?? throw new InvalidOperationException();
            // Each version part is cut to 16 bits and written in the machine's byte order, giving
            // 6 bytes for major, minor and revision.
            payload.AddRange(BitConverter.GetBytes((short) currentVersion.Major));
            payload.AddRange(BitConverter.GetBytes((short) currentVersion.Minor));
            payload.AddRange(BitConverter.GetBytes((short) currentVersion.Revision));
            // Not running on Windows means no ComputerId, so the key cannot be built.
            var compId = _computerId?.Compress();
            if (compId == null)
            {
                throw new InvalidOperationException("Unable to fetch compressed computer id!!!!");
            }
            payload.AddRange(compId);
            // The check byte covers every bit already in the payload; for example, 6 version bytes
            // plus 9 id bytes give 15 bytes, which is 120 bits.
            var sum = ComputeAppended8Bits(payload, payload.Count * 8);
            payload.Add(sum);

            // The name and key are hashed into a 32-byte value, so AES runs with a 256-bit key.
            var secretKey = GenerateSecretKey(licenseName, licenseKey, true) ?? throw new InvalidOperationException();

            byte[] encryptedPayload;
            using (var aes = Aes.Create())
            {
                aes.Key = secretKey;
                // ECB with no padding encrypts each 16-byte block on its own and needs the payload
                // to already fill whole blocks.
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                using (var encryptor = aes.CreateEncryptor())
                {
                    var payloadArray = payload.ToArray();
                    encryptedPayload = encryptor.TransformFinalBlock(payloadArray, 0, payloadArray.Length);
                }
            }

            // Only a single-block result can be written as the 8 groups below; any other length
            // returns null.
            if (encryptedPayload.Length != 16)
            {
                return null;
            }

            var sb = new StringBuilder();
            // Each group is 4 hex characters for 2 bytes plus one check character, and groups are
            // joined by dashes, so the result is 8 * 5 + 7 = 47 characters.
            for (var x = 0; x < 8; x++)
            {
                if (x > 0)
                {
                    sb.Append('-');
                }
                // 2 bytes and one char check digit
                var partial = encryptedPayload.Skip(2 * x).Take(2).ToArray();
                var str = TextUtils.ByteArrayToHexString(partial, "", 0, 99999);
                sb.Append(str);
                // The check value is always in the range 0 to 15, so the mask keeps it whole and
                // it prints as a single uppercase hex digit.
                var digit = Base32DigitFor8BitValue(partial);
                sb.Append((digit & 0x0F).ToString("X"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Derives the authorization token key from the given data.
        /// </summary>
        /// <param name="data">The data the key is derived from.</param>
        /// <returns>The derived key.</returns>
        private static byte[] GenerateSyntheticSecretKey(byte[] data)
        {
            // ReSharper disable all InconsistentNaming
            const int SECRET_KEY_HASH_COUNT = 4096;
            // ReSharper restore all InconsistentNaming
            // placeholder salt
            var saltVals = new byte[37];
            // ReSharper disable once ConvertToUsingDeclaration
            // ReSharper disable once UseCollectionExpression
            using (var sha256 = SHA256.Create())
            {
                // Hashes the salt and then the data 4096 times into one running SHA-256 state, so
                // the same input always gives the same 32-byte key. This lets a token's reader
                // rebuild its key from the IV alone.
                sha256.Initialize();
                for (var i = 0; i < SECRET_KEY_HASH_COUNT; i++)
                {
                    sha256.TransformBlock(saltVals, 0, saltVals.Length, null, 0);
                    sha256.TransformBlock(data, 0, data.Length, null, 0);
                }

                // A zero-length final block closes the hash; Hash is only available after this
                // call.
                sha256.TransformFinalBlock(saltVals, 0, 0);
                return sha256.Hash!;
            }
        }

        /// <summary>
        /// Same scheme as GenerateSyntheticSecretKey but fed with the UTF-16 bytes of the license
        /// name and key. When includeName is true the key bytes are hashed once more at the start
        /// of each round, so true and false give different keys for the same name and key.
        /// </summary>
        private static byte[] GenerateSecretKey(string licenseName, string licenseKey, bool includeName)
        {
            // ReSharper disable all InconsistentNaming
            const int SECRET_KEY_HASH_COUNT = 4096;
            // ReSharper restore all InconsistentNaming
            // placeholder salt
            var saltVals = new byte[37];

            // Encoding.Unicode is UTF-16 little-endian; the same strings must produce the same
            // bytes wherever this key is derived.
            var licenseNameArray = Encoding.Unicode.GetBytes(licenseName);
            var licenseKeyArray = Encoding.Unicode.GetBytes(licenseKey);

            using (var sha256 = SHA256.Create())
            {
                sha256.Initialize();

                for (var i = 0; i < SECRET_KEY_HASH_COUNT; i++)
                {
                    if (includeName)
                    {
                        sha256.TransformBlock(licenseKeyArray, 0, licenseKeyArray.Length, null, 0);
                    }

                    sha256.TransformBlock(saltVals, 0, saltVals.Length, null, 0);
                    sha256.TransformBlock(licenseNameArray, 0, licenseNameArray.Length, null, 0);
                    sha256.TransformBlock(licenseKeyArray, 0, licenseKeyArray.Length, null, 0);
                }

                sha256.TransformFinalBlock(saltVals, 0, 0);
                return sha256.Hash!;
            }
        }

        /// <summary>
        /// Turns a token into its seven fields (license key, license name, computer id, raw level,
        /// major, minor, revision) and reports every problem through SetActivationIssue instead of
        /// throwing. The local line value records progress, so an exception code shows where
        /// parsing stopped.
        /// </summary>
        private static RawOfflineActivationData? CheckWithGroundSecretKey(string authToken)
        {
            var line = 0;
            var data = new RawOfflineActivationData();
            try
            {
                // line is passed by reference, so progress markers 1 to 33 set inside DecodeToken
                // are still in line if DecodeToken throws.
                DecodeToken(authToken, out var plainPayload, out var hmacResult, out line);
                line = 40;
                if (hmacResult != 0)
                {
                    // A non-zero hmacResult is already one of the ACTIVATION_ISSUE codes, so it is
                    // passed on as it is.
                    data.SetActivationIssue(hmacResult);
                    return data;
                }

                if (string.IsNullOrEmpty(plainPayload))
                {
                    data.SetActivationIssue(ACTIVATION_ISSUE_PAYLOAD_LENGTH);
                    return data;
                }

                line = 41;
                var arr = plainPayload.Split('+');
                // Fewer than seven fields is an error; fields after the seventh are ignored.
                if (arr.Length < 7)
                {
                    data.SetActivationIssue(ACTIVATION_ISSUE_PAYLOAD_LENGTH);
                    return data;
                }

                line = 42;
                var plainPayloadArray = new string[7];
                for (var i = 0; i < 7; i++)
                {
                    // Each field is hex of UTF-16 text, the reverse of Utf16ToHex; bad hex throws
                    // and is reported as 1000 * 42 + 35 = 42035.
                    plainPayloadArray[i] = Encoding.Unicode.GetString(TextUtils.HexStringToByteArray(arr[i]));
                }

                line = 43;
                data.LicenseKey  = plainPayloadArray[0];
                data.LicenseName = plainPayloadArray[1];
                data.SetCompIdFromString(plainPayloadArray[2]);
                line = 44;

                // On a parse failure ActivationData stays null and an issue is recorded, but the
                // version fields are still parsed.
                if(int.TryParse(plainPayloadArray[3], out var fl))
                {
                    data.ActivationData = new RawActivationResult(fl);
                }
                else
                {
                    data.SetActivationIssue(ACTIVATION_ISSUE_PARSE_FEATURE_LEVEL);
                }

                // The revision goes into the fourth part of Version and build is fixed at 0;
                // fields "5", "2" and "7" give 5.2.0.7.
                if(int.TryParse(plainPayloadArray[4], out var major) && int.TryParse(plainPayloadArray[5], out var minor) && int.TryParse(plainPayloadArray[6], out var revision))
                {
                    data.MinimumVersion = new Version(major, minor, 0, revision);
                }
                else
                {
                    // A failure in any of the three numbers is reported as
                    // ACTIVATION_ISSUE_PARSE_MAJOR_VERSION.
                    data.SetActivationIssue(ACTIVATION_ISSUE_PARSE_MAJOR_VERSION);
                }
            }
            catch (Exception)
            {
                // For example, an exception after marker 43 stores 43035, unless an earlier issue
                // has already been recorded.
                data.SetActivationIssue(1000 * line + ACTIVATION_ISSUE_PARSE_AUTH_TOKEN_EXCEPTION);
            }

            return data;
        }

        /// <summary>
        /// Token layout: characters 0 to 31 are the IV (16 bytes), 32 to 95 the HMAC-SHA256 digest
        /// (32 bytes), and the rest the ciphertext. The key comes from the IV alone, the digest is
        /// checked over the ciphertext, and only then is it decrypted and read as UTF-16.
        /// </summary>
        private static void DecodeToken(string tokenHex, out string? payload, out int issue, out int line)
        {
            payload = null;
            issue = 0;
            line = 1;
            var tokenLen = tokenHex.Length;
            line = 2;
            // Anything shorter than the 96-character IV and digest prefix cannot be split and is
            // rejected before any hex decoding.
            if (tokenLen < 96)
            {
                issue = ACTIVATION_ISSUE_AUTH_TOKEN_LEN;
                return;
            }

            line = 3;
            var ivString = tokenHex[..32];
            line = 4;
            var hmacString = tokenHex.Substring(32, 64);
            line = 5;
            var payloadString = tokenHex[96..];
            line = 6;
            var iv = TextUtils.HexStringToByteArray(ivString);
            line = 7;
            var compareHash = TextUtils.HexStringToByteArray(hmacString);
            line = 8;
            var encrPayload = TextUtils.HexStringToByteArray(payloadString);
            line = 9;
            var key = GenerateSyntheticSecretKey(iv);
            line = 10;
            if (key == null)
            {
                issue = ACTIVATION_ISSUE_NO_TOKEN_KEY; 
                return;
            }
            line = 11;
            byte[] hmac;
            using(var hmac256 = new HMACSHA256(key))
            {
                // The digest is taken over the ciphertext, so an altered token is rejected before
                // decryption is tried.
                hmac = hmac256.ComputeHash(encrPayload);
            }
            line = 29;
            // SequenceEqual also returns false when the lengths differ, so a short digest fails
            // here too.
            if (!hmac.SequenceEqual(compareHash))
            {
                issue = ACTIVATION_ISSUE_HMAC_MISMATCH;
                return;
            }


            line = 30;
            // ReSharper disable once UseAwaitUsing
            using (var aes = Aes.Create())
            {
                line = 31;
                aes.IV = iv;
                aes.Key = key;
                aes.Mode = CipherMode.CFB;
                // An 8-bit feedback size makes CFB work one byte at a time, so a ciphertext of any
                // length decrypts without padding.
                aes.FeedbackSize = 8;
                aes.Padding = PaddingMode.None;

                using (var decryptor = aes.CreateDecryptor())
                {
                    line = 32;
                    var plainArray = decryptor.TransformFinalBlock(encrPayload, 0, encrPayload.Length);
                    line = 33;
                    // The plaintext is read as UTF-16, matching the encoding
                    // CreateIdentificationStringFromOfflineData uses.
                    payload = Encoding.Unicode.GetString(plainArray);
                }
            }
        }

        private static Version? AppVersion()
        {
            // Uses the file version of the running executable, not the assembly version.
            var path = Environment.ProcessPath;
            if (path == null)
            {
                return null;
            }
            
            var v = FileVersionInfo.GetVersionInfo(path).FileVersion;
            if (v != null)
            {
                // A malformed version string makes the Version constructor throw;
                // TestIdentificationString catches this, while OfflineRegistrationKey and
                // WriteEnumValuesIfApplicable do not get null back.
                return new Version(v);
            }

            return null;
        }

        /// <summary>
        /// Computes a 4-bit check value over the buffer, processing it 4 bits at a time.
        /// </summary>
        /// <param name="bytes">The buffer.</param>
        /// <returns>The check value.</returns>
        /// <exception cref="System.ArgumentNullException">bytes is null</exception>
        private static byte Base32DigitFor8BitValue(byte[]? bytes)
        {
            // Input is read as 4-bit groups in order: the top half of bytes[0], its bottom half,
            // then the top half of bytes[1], and so on.
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }

            var bitCount = bytes.Length * 8;
            if (bitCount == 0)
            {
                return 0;
            }

            if (bitCount <= 4)
            {
                return (byte) (bytes[0] >> 8 - bitCount);
            }

            // Begins with the top four bits of the first byte.
            byte retVal = (byte) (bytes[0] >> 4); // so we have 1-4 bits
            var startIndex = 0;
            var isTopHalf = true;
            var bitIndex = 7;
            while (bitCount > 4)
            {
                if (bitIndex == 7)
                {
                    // fetch value
                    retVal <<= 4;

                    // When isTopHalf is true the low half of the current byte is shifted in and
                    // the index moves on; when false, the high half of the next byte is shifted
                    // in.
                    if (isTopHalf)
                    {
                        retVal |= (byte) (bytes[startIndex] & 0x0f);
                    }
                    else
                    {
                        retVal |= (byte) ((bytes[startIndex]) >> 4);
                    }

                    if (isTopHalf)
                    {
                        startIndex++;
                    }

                    isTopHalf = !isTopHalf;
                }

                // Each set tested bit is cleared by XOR with 0b1_0011 aligned so its top bit sits
                // on the tested bit; after four steps the high half of retVal is zero again.
                var source = (byte) (1 << bitIndex);
                if ((retVal & source) != 0)
                {
                    var destination = (byte) ((0b1_0011) << (bitIndex - 4));
                    retVal ^= destination;
                }

                // For 2 bytes, bitCount 16 gives 12 steps and 3 fetches, and bitIndex ends at 7,
                // so the result already sits in the low four bits (0 to 15).
                bitCount--;
                bitIndex--;
                if (bitIndex == 3)
                {
                    bitIndex = 7;
                }
            }

            if (bitIndex != 7)
            {
                retVal >>= bitIndex - 3;
            }

            return retVal;
        }

        /// <summary>
        /// Works like Base32DigitFor8BitValue but one byte at a time in a 16-bit register, XOR-ing
        /// 333 shifted so its highest set bit lines up with the tested bit, which leaves an 8-bit
        /// result. bytes must hold at least bitCount / 8 entries.
        /// </summary>
        private static byte ComputeAppended8Bits(IReadOnlyList<byte> bytes, int bitCount)
        {
            if (bytes == null || bitCount == 0)
            {
                return 0;
            }

            if (bitCount <= 8)
            {
                // With 8 or fewer bits there is nothing to reduce: for exactly 8 bits the first
                // byte is returned unchanged.
                return (byte) (bytes[0] >> 8 - bitCount);
            }

            ushort retVals = bytes[0];
            var startIndex = 1;
            var bitIndex = 15;
            while (bitCount > 8)
            {
                if (bitIndex == 15)
                {
                    // fetch value
                    retVals <<= 8;

                    // A new byte is shifted in whenever eight steps have used up the previous one.
                    retVals |= bytes[startIndex];
                    startIndex++;
                }

                var source = (ushort) (1 << bitIndex);
                if ((retVals & source) != 0)
                {
                    var destination = (ushort) (333 << bitIndex - 8);
                    retVals ^= destination;
                }

                bitCount--;
                bitIndex--;
                if (bitIndex == 7)
                {
                    bitIndex = 15;
                }
            }

            // When bitCount is a whole number of bytes, as at both call sites, bitIndex ends at 15
            // and no final shift is needed.
            if (bitIndex != 15)
            {
                retVals >>= bitIndex - 7;
            }

            return (byte) (retVals);
        }

        private static string Utf16ToHex(string str)
        {
            // Produces one token field: the hex of the string's UTF-16 bytes, which
            // CheckWithGroundSecretKey reverses.
            return TextUtils.ByteArrayToHexString(Encoding.Unicode.GetBytes(str), "", 0, 99999);
        }

        /// <summary>
        /// Builds a token in the exact layout DecodeToken reads, from data recovered from an
        /// offline registration key. Returns null if data or the program version is missing, or if
        /// any step throws.
        /// </summary>
        private static string? CreateIdentificationStringFromOfflineData(RawOfflineActivationData? a)
        {
            if (a == null || a.ActivationData == null)
            {
                return null;
            }

            string? tokenValue = null;
            try
            {
                var appVer = AppVersion();
                if (appVer == null)
                {
                    return null;
                }

                int major;
                int minor;
                // The stored version is kept only if it has the same major version and its minor
                // is at most 6 above the running minor; otherwise the running version is used.
                // With app 5.3, a stored 5.8 is kept (8 <= 9), but a stored 5.10 is replaced by
                // 5.3.
                if (a.MinimumVersion != default && a.MinimumVersion.Major == appVer.Major && a.MinimumVersion.Minor <= appVer.Minor + 6)
                {
                    major = a.MinimumVersion.Major;
                    minor = a.MinimumVersion.Minor;
                }
                else
                {
                    major = appVer.Major;
                    minor = appVer.Minor;
                }

                var strings = new List<string>
                {
                    Utf16ToHex(a.LicenseKey),
                    Utf16ToHex(a.LicenseName),
                    Utf16ToHex(a.CompId()),
                    Utf16ToHex(a.ActivationData.RawActivationValue().ToString()),
                    Utf16ToHex(major.ToString()),
                    Utf16ToHex(minor.ToString()),
                    Utf16ToHex("0")
                };
                // Fields are joined with '+' and the whole string is UTF-16 encoded again before
                // encryption.
                var concatString = string.Join($"+", strings);
                var concatBytes = Encoding.Unicode.GetBytes(concatString);
                using (var aes = Aes.Create())
                {
                    // Generate the IV
                    aes.GenerateIV();
                    // Generate the key with the IV
                    aes.Key = GenerateSyntheticSecretKey(aes.IV) ?? throw new InvalidOperationException();     
                    // Setup the rest of the parameters
                    aes.Mode = CipherMode.CFB;
                    aes.FeedbackSize = 8;
                    aes.Padding = PaddingMode.None;

                    using (var encryptor = aes.CreateEncryptor())
                    {
                        var encrBuffer = encryptor.TransformFinalBlock(concatBytes, 0, concatBytes.Length);
                        using (var hmac256 = new HMACSHA256(aes.Key))
                        {
                            var digest = hmac256.ComputeHash(encrBuffer);
                            // 16 IV bytes give 32 hex characters and 32 digest bytes give 64,
                            // making the 96-character prefix that DecodeToken slices.
                            tokenValue = TextUtils.ByteArrayToHexString(aes.IV, "", 0, 99999) + TextUtils.ByteArrayToHexString(digest, "", 0, 99999) + TextUtils.ByteArrayToHexString(encrBuffer, "", 0, 99999);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure gives null, which ActivateRALLEREXOffline treats as nothing to
                // activate.
                tokenValue = null;
            }

            return tokenValue;
        }

        private string? OfflineAuthTokenFromRegistrationKey(string registrationKey, string licenseName, string licenseKey)
        {
            if (string.IsNullOrEmpty(registrationKey))
            {
                return null;
            }

            if (string.IsNullOrEmpty(licenseName))
            {
                return null;
            }

            if (string.IsNullOrEmpty(licenseKey))
            {
                return null;
            }

            // The offline data is checked against this computer first, then re-encoded as an
            // ordinary token.
            return CreateIdentificationStringFromOfflineData(RegisterOffline(registrationKey, licenseName, licenseKey));
        }

        /// <summary>
        /// Parses a registration key written as 5-character groups without separators: 4 hex
        /// characters (2 bytes) and 1 hex check digit each. It needs exactly 20 bytes, that is 10
        /// groups or 50 characters. The first 16 bytes are an AES-ECB block, and the last 4 carry
        /// the version; any failed check returns null.
        /// </summary>
        private RawOfflineActivationData? RegisterOffline(string registrationKey, string licenseName, string licenseKey)
        {
            if (string.IsNullOrEmpty(registrationKey) || registrationKey.Length % 5 != 0)
            {
                return null;
            }

            var numberSlice = registrationKey.Length / 5;

            var validatedBytes = new List<byte>();
            for (var x = 0; x < numberSlice; x++)
            {
                var slice = registrationKey.Substring(x * 5, 4);
                byte[] sliceBytes;
                byte checkDigit;
                try
                {
                    sliceBytes = TextUtils.HexStringToByteArray(slice);
                }
                catch (Exception)
                {
                    return null;
                }

                try
                {
                    // Reads the single check character as a hex digit from 0 to 15.
                    checkDigit = Convert.ToByte(registrationKey.Substring(x * 5 + 4, 1), 16);
                }
                catch (Exception)
                {
                    return null;
                }

                // Uses the same check as the groups written by OfflineRegistrationKey.
                var shouldBeDigit = Base32DigitFor8BitValue(sliceBytes);
                if (shouldBeDigit != checkDigit)
                {
                    return null;
                }

                validatedBytes.AddRange(sliceBytes);
            }

            // Only exactly 20 validated bytes are accepted, for example 10 groups of 2 bytes.
            if (validatedBytes.Count != 20)
            {
                return null;
            }

            // The key is derived with includeName set to false.
            var key = GenerateSecretKey(licenseName, licenseKey, false);
            if (key == null)
            {
                return null;
            }

            // Only the first 16 bytes are decrypted; bytes 16 to 19 are handled separately below.
            var encryptedPayload = validatedBytes.Take(16).ToArray();

            byte[]? plainText = null;
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;

                using (var decryptor = aes.CreateDecryptor())
                {
                    plainText = decryptor.TransformFinalBlock(encryptedPayload, 0, encryptedPayload.Length);
                }
            }

            if (plainText.Length != 16)
            {
                return null;
            }

            var computerId = _computerId?.Compress();
            if (computerId == null)
            {
                return null;
            }

            // Each 8-byte half of the block is XOR-ed with the first 8 bytes of this computer's
            // compressed id, so a different computer produces different bytes.
            for (var x = 0; x < 2; x++)
            {
                for (var y = 0; y < 8; y++)
                {
                    var index = 8 * x + y;
                    var a = plainText[index];
                    var b = computerId[y];
                    plainText[index] = (byte) (a ^ b);
                }
            }

            // The three 16-bit values are read in the machine's byte order, and the first must be
            // tied to the other two by fixed XOR constants. The first is also the raw activation
            // value passed to RawActivationResult.
            var major1 = BitConverter.ToInt16(plainText, 0);
            var major2 = BitConverter.ToInt16(plainText, 2);
            var major3 = BitConverter.ToInt16(plainText, 4);
            if (major1 != (major2 ^ 9509))
            {
                return null;
            }

            if (major1 != (major3 ^ 775))
            {
                return null;
            }

            // Bytes 6 to 14 (9 bytes) are rebuilt into a ComputerId and must match this computer.
            var compIdBytes = plainText.Skip(6).Take(9);
            var compIdString = new ComputerId(compIdBytes.ToArray()).ToString();
            if (_computerId == null || !_computerId.MatchesId(compIdString))
            {
                return null;
            }

            var digit = plainText[15];
            // Byte 15 must equal the check over bytes 0 to 14, that is 120 bits.
            if (ComputeAppended8Bits(plainText, 120) != digit)
            {
                return null;
            }

            // The last 4 bytes are XOR-ed with the first 4 compressed id bytes and read as two
            // 16-bit values that become MinimumVersion; the Version constructor throws if either
            // is negative.
            var appVer = validatedBytes.Skip(16).ToArray();
            var xorVer = new byte[4];
            for (var i = 0; i < 4; i++)
            {
                var a = appVer[i];
                var b = computerId[i];
                xorVer[i] = (byte) (a ^ b);
            }

            var minorVer = BitConverter.ToInt16(xorVer, 0);
            var minorMinorVer = BitConverter.ToInt16(xorVer, 2);
            var data = new RawOfflineActivationData
            {
                LicenseKey = licenseKey,
                LicenseName = licenseName,
                ActivationData = new RawActivationResult((int) major1),
                MinimumVersion = new Version(minorVer, minorMinorVer)
            };
            data.SetCompIdFromString(compIdString);

            return data;
        }

        /// <summary>
        /// Loads activation from HKEY_CURRENT_USER at most once unless force is true. It does
        /// nothing when not running on Windows.
        /// </summary>
        private void CheckOSOnlyIfNecessary(bool force)
        {
            if (!force && _fetchedFromSubkey)
            {
                return;
            }

            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return;
            }

            // Set before the read, so a failed read is not retried by the property getters.
            _fetchedFromSubkey = true;
            using (var key = Registry.CurrentUser.OpenSubKey(RALLEREXRegistry.SharedSubKeyName("Activation")))
            {
                if (key != null)
                {
                    // Missing or non-string values become empty strings; an empty token then fails
                    // the 96-character check with ACTIVATION_ISSUE_AUTH_TOKEN_LEN and leaves DEMO.
                    LicenseKey  = key.GetValue("LicenseKey") as string ?? string.Empty;
                    LicenseName = key.GetValue("LicenseName") as string ?? string.Empty;
                    var authToken = key.GetValue("AuthToken") as string ?? string.Empty;
                    var actRes = TestIdentificationString(authToken, LicenseName, LicenseKey);
                    FeatureLevel = actRes.FeatureLevel;
                    SuperStarFeatureLevel = actRes.SuperStarFeatureLevel;
                    // Each load refreshes the cached names and version in the registry.
                    WriteEnumValuesIfApplicable();
                }
                else
                {
                    // With no subkey the levels keep their current values, which are DEMO after
                    // construction.
                    ActivationIssue = ACTIVATION_ISSUE_NO_REGISTRY_KEY;
                }
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order: decode, license key, license name, computer id,
        /// version, then minimum level. The first failure records its code and returns DEMO for
        /// both levels; otherwise the raw levels are rounded down onto named tiers.
        /// </summary>
        private RawActivationResult TestIdentificationString(string tokenString, string licenseName, string licenseKey)
        {
            var noLevel = new RawActivationResult(EnumFeatureLevel.FEATURE_LEVEL_DEMO, EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_DEMO);

            var data = CheckWithGroundSecretKey(tokenString);
            // CheckWithGroundSecretKey always returns an object, and any parse problem recorded in
            // it ends validation here.
            if (data!.ActivationIssue() != 0)
            {
                ActivationIssue = data.ActivationIssue();
                return noLevel;
            }

            // Clears both beta flags before the result is used.
            CorrectBetaForNonWin32(data);
            // Ordinal comparison, so case and every character must match exactly.
            if (!data.LicenseKey.Equals(licenseKey, StringComparison.Ordinal))
            {
                ActivationIssue = ACTIVATION_ISSUE_UNEXPECTED_LICENSE_KEY;
                return noLevel;
            }

            if (!data.LicenseName.Equals(licenseName, StringComparison.Ordinal))
            {
                ActivationIssue = ACTIVATION_ISSUE_UNEXPECTED_LICENSE_NAME;
                return noLevel;
            }

            if (!(ThisComputerMatchesId(data.CompId())))
            {
                ActivationIssue = ACTIVATION_ISSUE_UNEXPECTED_COMP_ID;
                return noLevel;
            }

            try
            {
                var appVers = AppVersion();
                // The token's version is a ceiling: a higher running major version is rejected.
                // Token 5.8 with app 6.0 gives code 7, app 5.9 gives code 8, and app 5.8 or 4.x
                // passes.
                if (appVers == null || data.MinimumVersion == null || appVers.Major > data.MinimumVersion.Major)
                {
                    ActivationIssue = ACTIVATION_ISSUE_UNEXPECTED_MAJOR_VERSION;
                    return noLevel;
                }

                if (appVers.Major == data.MinimumVersion.Major && appVers.Minor > data.MinimumVersion.Minor)
                {
                    ActivationIssue = ACTIVATION_ISSUE_UNEXPECTED_MINOR_VERSION;
                    return noLevel;
                }
            }
            catch (Exception)
            {
                // Covers a version string that cannot be parsed.
                ActivationIssue = ACTIVATION_ISSUE_GET_MODULE_INSTANCE;
                return noLevel;
            }

            // A null ActivationData falls back to DEMO, which then fails the BASIC check below.
            var level = data.ActivationData == null ? noLevel.FeatureLevel : data.ActivationData.FeatureLevel;
            var ssLevel = data.ActivationData == null ? noLevel.SuperStarFeatureLevel : data.ActivationData.SuperStarFeatureLevel;

            if (level < EnumFeatureLevel.FEATURE_LEVEL_BASIC)
            {
                ActivationIssue = ACTIVATION_ISSUE_LESS_THAN_BASIC;
                return noLevel;
            }

            // Values between named tiers round down to the lower tier, and anything at or above
            // PRO becomes PRO.
            if(level < EnumFeatureLevel.FEATURE_LEVEL_BASIC_PLUS)
            {
                level = EnumFeatureLevel.FEATURE_LEVEL_BASIC;
            }
            else if(level < EnumFeatureLevel.FEATURE_LEVEL_STANDARD)
            {
                level = EnumFeatureLevel.FEATURE_LEVEL_BASIC_PLUS;
            }
            else if(level < EnumFeatureLevel.FEATURE_LEVEL_ADVANCED)
            {
                level = EnumFeatureLevel.FEATURE_LEVEL_STANDARD;
            }
            else if(level < EnumFeatureLevel.FEATURE_LEVEL_PRO)
            {
                level = EnumFeatureLevel.FEATURE_LEVEL_ADVANCED;
            }
            else
            {
                level = EnumFeatureLevel.FEATURE_LEVEL_PRO;
            }

            // Maps ranges of raw SuperStar values onto display tiers; for example, a value at or
            // above SS_FEATURE_LEVEL_STANDARD_L but below SS_FEATURE_LEVEL_STANDARD_2 becomes 4
            // CCR, and values below SS_FEATURE_LEVEL_BASIC become DEMO.
            if(ssLevel < EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_BASIC)
            {
                ssLevel = EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_DEMO;
            }
            else if(ssLevel < EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_STANDARD_L)
            {
                ssLevel = EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_2_CCR;
            }
            else if(ssLevel < EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_STANDARD_2)
            {
                ssLevel = EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_4_CCR;
            }
            else if(ssLevel < EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_STANDARD_3)
            {
                ssLevel = EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_8_CCR;
            }
            else if(ssLevel < EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_ADVANCED_L)
            {
                ssLevel = EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_16_CCR;
            }
            else if(ssLevel < EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_ADVANCED_P1)
            {
                ssLevel = EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_24_CCR;
            }
            else if(ssLevel < EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_ADVANCED_P2)
            {
                ssLevel = EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_40_CCR;
            }
            else if(ssLevel < EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_ADVANCED)
            {
                ssLevel = EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_60_CCR;
            }
            else if(ssLevel < EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_PRO_L)
            {
                ssLevel = EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_80_CCR;
            }
            else if(ssLevel < EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_PRO_P1)
            {
                ssLevel = EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_160_CCR;
            }
            else
            {
                ssLevel = EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_320_CCR;
            }
            return new RawActivationResult(level, ssLevel);
        }

        private void CorrectBetaForNonWin32(RawOfflineActivationData data)
        {
            // The data argument is not read; both flags are always reset to false.
            BetaVersionBumped = false;
            BetaFeatureLevelBumped = false;
        }

        private bool HigherOrEqualToFeatureLevel(EnumFeatureLevel level)
        {
            // Loads the registry first if nothing has been loaded yet, then compares using the
            // enum's numeric order.
            CheckOSOnlyIfNecessary(false);

            return FeatureLevel >= level;
        }

        private void WriteEnumValuesIfApplicable()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return;
            }

            try
            {
                // FeatureLevelName calls CheckOSOnlyIfNecessary(false), which returns at once here
                // because _fetchedFromSubkey is already true, so there is no re-entry.
                var name = FeatureLevelName;
                RALLEREXRegistry.SetStringValue(RALLEREXRegistry.SharedSubKeyName("Activation"), "CachedName", name);

                name = SuperStarFeatureLevelName;
                RALLEREXRegistry.SetStringValue(RALLEREXRegistry.SharedSubKeyName("Activation"), "CachedSSName", name);

                var v = AppVersion() ?? throw new InvalidOperationException();
                // A missing program version throws here and is only logged, like any other
                // registry write failure.
                RALLEREXRegistry.SetIntegerValue(RALLEREXRegistry.SharedSubKeyName("Activation"), "Major", v.Major);
                RALLEREXRegistry.SetIntegerValue(RALLEREXRegistry.SharedSubKeyName("Activation"), "Minor", v.Minor);
                RALLEREXRegistry.SetIntegerValue(RALLEREXRegistry.SharedSubKeyName("Activation"), "Revision", v.Revision);
            }
            catch (Exception)
            {
                _logger?.LogWarning("Couldn't write registry settings for activated features. This is no big deal, however, because if the settings are missing, it will default to demo version.  Diagnostics will be able to see activation information, however, and so may have issues diagnosing.");
            }
        }

        // ReSharper disable once InconsistentNaming
        /// <summary>
        /// A feature level paired with a SuperStar feature level.
        /// </summary>
        private class RawActivationResult
        {
            private readonly EnumFeatureLevel _f;
            private readonly EnumSuperStarFeatureLevel _s;

            public RawActivationResult(EnumFeatureLevel f, EnumSuperStarFeatureLevel s)
            {
                _f = f;
                _s = s;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="RawActivationResult" /> class from a raw activation value.
            /// </summary>
            /// <param name="a">The raw activation value.</param>
            public RawActivationResult(int a)
            {
                var s = a % 10;
                var r = a % 100;
                var t = (r - s) / 10;
                var k = 10 * s + t;
                _f = (EnumFeatureLevel) (a / 100);
                _s = (EnumSuperStarFeatureLevel) k;
            }

            public EnumFeatureLevel FeatureLevel => _f;

            public EnumSuperStarFeatureLevel SuperStarFeatureLevel => _s;

            /// <summary>
            /// Reverses the int constructor: feature 3 with SuperStar 21 gives s = 1, r = 21, t =
            /// 2, k = 12, so 312. This round trip only holds for SuperStar values from 0 to 99.
            /// </summary>
            public short RawActivationValue()
            {
                var s = (int) SuperStarFeatureLevel % 10;
                var r = (int) SuperStarFeatureLevel % 100;
                var t = (r - s) / 10;
                var k = 10 * s + t;
                return (short) (100 * (int) FeatureLevel + k);
            }
        }

        /// <summary>
        /// Holds the fields recovered from a token or an offline registration key, along with the
        /// first issue found while reading them.
        /// </summary>
        private class RawOfflineActivationData
        {
            private int _issue;

            public string LicenseKey { get; set; }
            public string LicenseName { get; set; }

            private string _compId;

            public string CompId() => _compId;
            // ReSharper disable once IdentifierTypo
            public void SetCompIdFromString(string c) => _compId = c;

            public RawActivationResult? ActivationData { get; set; }

            public Version? MinimumVersion { get; set; }
            public int ActivationIssue() => _issue;

            /// <summary>
            /// Same sticky rule as ActivationIssue in the outer class: a stored non-zero code is
            /// only replaced by zero.
            /// </summary>
            public void SetActivationIssue(int a)
            {
                if (a == 0 || _issue == 0)
                {
                    // Don't change value if it was != 0 unless we're reseting it to 0
                    _issue = a;
                }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="RawOfflineActivationData" /> class.
            /// </summary>
            public RawOfflineActivationData()
            {
                // Strings start empty so the Equals checks in TestIdentificationString never see
                // null.
                LicenseKey  = string.Empty;
                LicenseName = string.Empty;
                _compId     = string.Empty;
            }
        }
    }
}
