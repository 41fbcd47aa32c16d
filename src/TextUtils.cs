using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using ZenriVel.DotNetShared.OS.Interfaces;

namespace ZenriVel.DotNetShared
{
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public static class TextUtils
    {
        #region Hex encoding
        public const string HexAlphabet = "0123456789ABCDEF";
        #endregion

        /// <summary>
        /// Break text into lines no longer than maxCharLength. Breaks are done at spaces.
        /// </summary>
        public static List<string> SplitText(string text, int maxCharLength)
        {
            // Words are split on single spaces, so repeated spaces give empty words. A word longer
            // than maxCharLength is never cut and ends up on a line of its own.
            List<string> result = new List<string>();

            String[] words = text.Split(' ');

            string line = String.Empty;
            foreach (string word in words)
            {
                // line always ends with the space that will separate it from word, so this is the
                // length the line would have. With a maximum of 5, "ab " + "cd" is 5 and stays on
                // one line.
                if ((line + word).Length > maxCharLength && line.Trim().Length > 0)
                {
                    result.Add(line.Trim());
                    line = String.Empty;
                }
                line = line + word + ' ';
            }
            // Trimming here keeps empty or all-space text from adding a blank line; such text
            // returns an empty list.
            if (line.Trim().Length > 0)
                result.Add(line.Trim());

            return result;
        }

        /// <summary>
        /// Line break a long string into many lines at spaces..  Lines will not be longer than maxCharLength.
        /// </summary>
        public static string WrapText(string text, int maxCharLength)
        {
            // Lines are joined with the platform newline, so the result differs between Windows
            // and other systems.
            List<string> lines = SplitText(text, maxCharLength);
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Convert one or more bytes to an ASCII hex string.
        /// </summary>
        public static string ByteArrayToHexString(IList<byte> bytes, string separator = "", int offset = 0, int count = 99999)
        {
            // The separator is written before every byte, the first included: {0x0A, 0xFF} with "
            // " gives " 0A FF". Capacity is sized for the whole list even when offset or count
            // select fewer bytes.
            var sb = new System.Text.StringBuilder(bytes.Count * (separator.Length + 2));
            // Stops at whichever comes first: count bytes written or the end of the list. An
            // offset at or past the end gives an empty string.
            for (int i = 0, j = offset; j < bytes.Count && i < count; i++, j++)
            {
                byte b = bytes[j];
                sb.Append(separator);
                // b >> 4 is the high nibble and b & 0x0F the low one, both in 0..15, so each
                // indexes HexAlphabet directly and gives upper-case digits.
                sb.Append(HexAlphabet[b >> 4]);
                sb.Append(HexAlphabet[b & 0x0F]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Convert hex string to a byte array.  Caller is responsible for ensuring string is proper length and hex digits only.
        /// </summary>
        public static byte[] HexStringToByteArray(string hexString)
        {
            // Each pair of characters becomes one byte, so "0AFF" gives {0x0A, 0xFF}; lower-case
            // digits are accepted too. With an odd length the last character is ignored.
            return Enumerable.Range(0, hexString.Length / 2)
                .Select(x => Convert.ToByte(hexString.Substring(x * 2, 2), 16))
                .ToArray();
        }

        //Function to provide routines a consistent way to get a channel's text form
        public delegate string Channel2StringHandler(int devtype,int netnum,int unitnum,int circuit);

        /// <summary>
        ///use this to provide a long formated string of the data for a channel
        /// </summary>
        public static string Channel2String(int deviceType, int networkNumber, int unitNumber, int circuit)
        {
            // The identifier is the device type followed by network, unit and circuit, each
            // zero-padded to three digits: network 2, unit 3, circuit 16 gives the type followed
            // by 002003016.
            if ((RALLEREXDeviceType)deviceType == RALLEREXDeviceType.None) return "0000000000";
            if ((RALLEREXDeviceType)deviceType == RALLEREXDeviceType.DMX) unitNumber = 0; // for backwards compatibility
            return deviceType.ToString() + networkNumber.ToString("000") + unitNumber.ToString("000") + circuit.ToString("000");
        }

        /// <summary>
        /// use this to provide a long formated string of the data for a channel - device type, network, and unit only 
        /// </summary>
        public static string Channel2NetworkAndUnit(int deviceType, int networkNumber, int unitNumber, int circuit)
        {
            // Same layout as Channel2String minus the trailing circuit digits.
            if ((RALLEREXDeviceType)deviceType == RALLEREXDeviceType.None) return "0000000";
            if ((RALLEREXDeviceType)deviceType == RALLEREXDeviceType.DMX) unitNumber = 0; // for backwards compatibility
            return deviceType.ToString() + networkNumber.ToString("000") + unitNumber.ToString("000");
        }


        /// <summary>
        //use this to provide a compact formated string to the routines for a channel
        /// </summary>
        public static string CompactDescription(int deviceType, int networkNumber, int unitNumber, int circuit)
        {
            // RALLEREX channels show the network's name, the unit as two upper-case hex digits and the
            // circuit in decimal: unit 10, circuit 5 gives the name followed by " 0A.5".
            if ((RALLEREXDeviceType)deviceType == RALLEREXDeviceType.RALLEREX)
            {
                string lornet = NetworkPreferences.Instance.GetRallerexNetName(networkNumber);
                return string.Format("{0} {1:X2}.{2}", lornet, unitNumber, circuit);
            }
            else if ((RALLEREXDeviceType)deviceType == RALLEREXDeviceType.DMX)
            {
                // DMX channels show only network and circuit, no unit.
                return string.Format("DMX {0}.{1}", networkNumber, circuit);
            }
            else
            {
                // Any other device type is shown by its enum name only.
                return ((RALLEREXDeviceType)deviceType).ToString();
            }
        }

        public static bool IsHexString(string testString)
        {
            // An empty string counts as hex. Both letter cases are accepted.
            return testString.All(IsHex);
        }

        public static bool IsHex(char c)
        {
            return c >= '0' && c <= '9' || c >= 'a' && c <= 'f' || c >= 'A' && c <= 'F';
        }

        public static bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                // Only ASCII 0-9 count, unlike char.IsDigit; an empty string returns true.
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true if every character of the string is a single text element.
        /// </summary>
        public static bool IsUCS2(string s)
        {
            // A surrogate pair or a base character with combining marks is one text element but
            // several chars, so such strings return false.
            return s.Length == new StringInfo(s).LengthInTextElements;
        }

        /// <summary>
        /// Returns a string that contains up to the first 'maxLength'
        /// characters from 'value'.
        /// 
        /// http://stackoverflow.com/questions/2406640/how-do-i-use-c-sharp-string-manipulation-to-get-the-first-x-characters
        /// </summary>
        public static string Left(string value, int maxLength)
        {
            // Null and empty come back as given. A negative maxLength is treated as its absolute
            // value.
            if (string.IsNullOrEmpty(value)) return value;
            maxLength = Math.Abs(maxLength);

            return (value.Length <= maxLength
                   ? value
                   : value.Substring(0, maxLength)
                   );
        }
        /// <summary>
        /// Returns a string that contains up to the last 'maxLength' characters from 's'
        /// </summary>
        public static string Right(string s, int maxLength)
        {
            // Unlike Left, null returns an empty string.
            if (string.IsNullOrEmpty(s)) return string.Empty;

            return (s.Length <= maxLength ? s : s.Substring(s.Length - maxLength, maxLength));
        }
        public static string CommonPrefix(string[] samples)
        {
            // Using the shortest sample keeps s[i] in range for every sample; {"Chan1", "Chan2"}
            // gives "Chan".
            string sample = samples.MinBy(s => s.Length);
            if (!string.IsNullOrEmpty(sample))
            {
                var prefix = sample.TakeWhile((c, i) => samples.All(s => s[i] == c)).ToArray();
                return new string(prefix);
            }
            return string.Empty;
        }

        /// <summary>
        /// Add plural to a string
        /// </summary>
        public static string PluralNoun(string noun)
        {
            // A consonant before a final y turns y into ies: "party" gives "parties", "day" gives
            // "days". Matching is case-sensitive, so only lower-case endings are changed.
            if (Right(noun, 1) == "y" && !"aeiou".Contains(Right(noun, 2).Substring(0, 1)))
                return noun.Substring(0, noun.Length - 1) + "ies";
            // Sibilant endings add es: "switch" gives "switches", "box" gives "boxes".
            if (Right(noun, 2) == "ch" || Right(noun, 2) == "sh" || Right(noun, 2) == "ss" || Right(noun, 1) == "x")
                return noun + "es";

            // These endings are checked only after the y and sibilant rules: "shelf" gives
            // "shelves", "knife" gives "knives", "woman" gives "women".
            switch (Right(noun, 3))
            {
                case "alf":
                case "arf":
                case "elf":
                case "eaf":
                case "olf":
                    return noun.Substring(0, noun.Length - 1) + "ves";
                case "ife":
                    return noun.Substring(0, noun.Length - 2) + "ves";
                case "man":
                    return noun.Substring(0, noun.Length - 2) + "en";
                default:
                    return noun + "s";
            }
        }

        /// <summary>
        /// String replace with string comparison
        /// </summary>
        public static string ReplaceString(string str, string oldValue, string newValue, StringComparison comparison)
        {
            // An empty oldValue would match at every position, so the string is returned unchanged
            // instead.
            if (string.IsNullOrEmpty(oldValue)) return str;
            var sb = new System.Text.StringBuilder();
            
            int previousIndex = 0;
            int index = str.IndexOf(oldValue, comparison);
            while (index != -1)
            {
                sb.Append(str.Substring(previousIndex, index - previousIndex));
                sb.Append(newValue);
                // Searching resumes after the replaced match, so replaced text is never searched
                // again and overlapping matches are not found: "aaa" with "aa" replaced by "b"
                // gives "ba".
                index += oldValue.Length;

                previousIndex = index;
                index = str.IndexOf(oldValue, index, comparison);
            }
            sb.Append(str.Substring(previousIndex, str.Length - previousIndex));

            return sb.ToString();
        }

        /// <summary>
        /// Pluralize a phrase like #COUNT# + #NOUN#, like 2 + toasters
        /// </summary>
        public static string Pluralize(int cnt, string noun)
        {
            // Only a count of exactly 1 keeps the singular: 0 gives "0 toasters", 1 gives "1
            // toaster".
            return cnt + " " + (cnt == 1 ? noun : PluralNoun(noun));
        }

        /// <summary>
        /// Get the SHA-256 has a value.  We have this in a utility so that it's easy to switch out
        /// the implementation with another implementation in the C++ world.
        /// </summary>
        public static string Sha256(string valueToHash, System.Text.Encoding encoding)
        {
            System.Text.StringBuilder hash = new System.Text.StringBuilder();
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // The hash depends on the encoding chosen, so hashes are only comparable when made
                // with the same encoding.
                byte[] bytes = sha256Hash.ComputeHash(encoding.GetBytes(valueToHash));
                foreach (byte value in bytes)
                {
                    // Upper-case hex, two digits per byte, so the result is always 64 characters.
                    hash.Append(value.ToString("X2"));
                }
            }

            return hash.ToString();
        }

        /// <summary>
        /// Parse a string with a version number in the format <MAJOR>.<MINOR>.<REVISION>
        /// </summary>
        public static bool TryParseVersion(string versionString, out int part1, out int part2, out int part3)
        {
            part1 = 0;
            part2 = 0;
            part3 = 0;

            if (!string.IsNullOrEmpty(versionString))
            {
                var parts = versionString.Split('.');
                if (parts.Length == 3)
                {
                    // Parsing stops at the first failing part, so on false the out values may hold
                    // earlier parts: "1.x.3" leaves part1 = 1 and the others 0.
                    return (int.TryParse(parts[0], out part1) && int.TryParse(parts[1], out part2) && int.TryParse(parts[2], out part3));
                }
            }

            return false;
        }

        /// <summary>
        /// Given a range string in the format "1,2,3,6-9,11,14-16,20", parse and expand it into a list of integers.
        /// </summary>
        public static IEnumerable<int> ParseIntRangeString(string rangeString)
        {
            // This is an iterator, so nothing is parsed until the result is enumerated, and each
            // enumeration parses again. Malformed parts are skipped without error and duplicates
            // are kept: "3,6-8,2-1" yields 3, 6, 7, 8, 1, 2.
            if (!string.IsNullOrEmpty(rangeString)) {
                var commaParts = rangeString.Split(',');
                foreach (var commaPart in commaParts)
                {
                    if (!String.IsNullOrEmpty(commaPart))
                    {
                        // A part that does not split into one or two parseable numbers is dropped.
                        // That includes "1-2-3" and a negative value such as "-5", whose leading
                        // minus leaves an empty first piece.
                        var dashParts = commaPart.Split('-');
                        switch (dashParts.Length)
                        {
                            case 1:
                                // int.TryParse accepts surrounding whitespace, so "1, 2" parses
                                // the same as "1,2".
                                if (int.TryParse(dashParts[0], out int valueInt))
                                {
                                    yield return valueInt;
                                }
                                break;
                            case 2:
                                if (int.TryParse(dashParts[0], out int int1) && int.TryParse(dashParts[1], out int int2))
                                {
                                    // We process them in ascending order, no matter what order the caller created the range in.                                     
                                    if (int1 <= int2)
                                    {
                                        for (var i = int1; i <= int2; i++)
                                            yield return i;
                                    }
                                    else
                                    {
                                        for (var i = int2; i <= int1; i++)
                                            yield return i;
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes a sorted list of integers and converts them into a range string as above.  If the numbers are out of order nothing will be combined.
        /// </summary>
        public static string ToRangeString(List<int> list)
        {
            var sb = new System.Text.StringBuilder();
            for (var i = 0; i < list.Count; i++)
            {
                // [1, 2, 3, 5, 7, 8] gives "1-3, 5, 7-8"; an empty list gives an empty string.
                // Parts are separated by ", ", which ParseIntRangeString reads back because
                // surrounding spaces are accepted.
                var startNum = list[i];
                sb.Append(list[i]);
                // i advances to the last number of a run of consecutive values; a repeated value
                // breaks the run.
                while (i < list.Count - 1 && list[i + 1] == list[i] + 1)
                {
                    i++;
                }
                if (startNum != list[i])
                {
                    sb.Append('-').Append(list[i]);
                }
                if (i != list.Count - 1)
                    sb.Append(", ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Given the beginning of an error message and an exception object, return a user-friendly string version of same.
        /// </summary>
        public static string GetExceptionMessage(string preamble, Exception ex)
        {
            // Messages are listed outermost first, one per line, down to the innermost exception.
            string message = preamble + Environment.NewLine + ex.Message;
            while (ex.InnerException != null) // Look for inner exceptions to scare the user a little more.
            {
                ex = ex.InnerException;
                message += (Environment.NewLine + ex.Message);
            }

            return message;
        }


        public static string RelTimeString(DateTime displayDate, DateTime referenceDate)
        {
            // Days truncates toward zero, so 6 days 23 hours counts as 6 and gets the short
            // weekday form.
            int dayDiff = (displayDate - referenceDate).Days;
            string dateStr = string.Empty;
            // More than six days away: the full short date if the year differs, otherwise month
            // and day in the current culture with the month abbreviated.
            if (Math.Abs(dayDiff) > 6)
            {
                if (displayDate.Year != referenceDate.Year) 
                    dateStr = displayDate.ToShortDateString();
                else
                {
                    string format = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.MonthDayPattern;
                    // we are not interested in the full month name 
                    format = format.Replace("MMMM", "MMM");
                    dateStr = displayDate.ToString(format) + " ";
                }
            }
            else if (displayDate.Day != referenceDate.Day)
            {
                // Within six days but on another day of the month, the abbreviated weekday is
                // shown; on the same day only the time.
                dateStr = displayDate.ToString("ddd") + " ";
            }
            return dateStr + displayDate.ToShortTimeString();

        }

        public static string FormatAboutText(string productName, string appVersion, OS.Interfaces.ISystemInfo systemInfo, ILORActivation activation, string copyright, string openglVersion)
        {
            // Add stuff common to every application.
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"{productName} ({systemInfo.AppBits}-bit)");
            sb.AppendLine($"Version {appVersion}");
            if (!string.IsNullOrEmpty(copyright))
                sb.AppendLine(copyright);
            sb.AppendLine($"{activation.FeatureLevelName} Edition");
            // In demo mode the licence holder is never shown.
            var registeredTo = (activation.DemoMode) ? "NOT REGISTERED" : activation.LicenseHolder;
            sb.AppendLine($"Registered to: {registeredTo}");

            sb.AppendLine();
            sb.AppendLine(systemInfo.OsNameAndVersion);
            // Optional lines are left out when empty, so the number of lines varies; the OS line
            // is always written.
            if (!string.IsNullOrEmpty(systemInfo.CpuName))
                sb.AppendLine(systemInfo.CpuName);
            if (!string.IsNullOrEmpty(systemInfo.TotalMemory))
                sb.AppendLine($"Memory: {systemInfo.TotalMemory}");

            foreach (var vgc in systemInfo.GraphicsDesc)
                sb.AppendLine(vgc);

            if (!string.IsNullOrEmpty(openglVersion))
                sb.AppendLine($"OpenGL version: {openglVersion}");

            return sb.ToString();
        }

        /// <summary>
        /// Levenshtein edit distance: the fewest single-character insertions, deletions or
        /// substitutions turning s into t, compared case-sensitively. "kitten" and "sitting" give
        /// 3. Null counts as empty. The (n+1) by (m+1) table makes memory grow with the product of
        /// the lengths.
        /// </summary>
        public static int FuzzyMatch(string s, string t)
        {
            if (s == null) s = string.Empty;
            if (t == null) t = string.Empty;
            int n = s.Length;
            int m = t.Length;
            int[,] d = new int[n + 1, m + 1];

            // Step 1
            if (n == 0)
            {
                return m;
            }

            if (m == 0)
            {
                return n;
            }

            // Step 2
            for (int i = 0; i <= n; d[i, 0] = i++)
            {
            }

            // Together with the loop above, row 0 and column 0 hold the distance from an empty
            // prefix, which is just the other prefix's length.
            for (int j = 0; j <= m; d[0, j] = j++)
            {
            }

            for (int i = 1; i <= n; i++)
            {
                //Step 3
                for (int j = 1; j <= m; j++)
                {
                    //Step 4
                    int cost = (t[j - 1] == s[i - 1]) ? 0 : 1;

                    //Step 5
                    d[i, j] = Math.Min(
                        Math.Min(d[i - 1, j] + 1, d[i, j - 1] + 1),
                        d[i - 1, j - 1] + cost);
                }
            }
            // Step 7
            return d[n, m];
        }

        public static string NullStatus(object testObject)
        {
            return testObject != null ? "not null" : "null";
        }

        //https://stackoverflow.com/questions/23775256/uri-escapedatastring-throws-for-large-string-unable-to-calculate-a-bufffer
        //This just deals with a limitation with EscapeDataString that it can only handle 65520 characters -- it really means 65520 / 3 to 
        //support the UTF-8 encoding.  So break the string into multiple parts.
        public static string EncodeString(string str)
        {
            var sb = new System.Text.StringBuilder();
            // Chunks of 30000 chars are escaped one at a time: 65000 chars give loops = 2 and
            // chunks of 30000, 30000 and 5000. A length that is an exact multiple of 30000 leaves
            // an empty last chunk, which adds nothing. A surrogate pair is not split: a chunk
            // ending in its first half carries that half over to the next chunk.
            var loops = str.Length / 30000;
            var carry = string.Empty;
            for (var i = 0; i <= loops; i++)
            {
                string subStr = carry + (i < loops ? str.Substring(30000 * i, 30000) : str.Substring(30000 * i, str.Length - 30000 * i));
                carry = i < loops && char.IsHighSurrogate(subStr[^1]) ? subStr[^1..] : string.Empty;
                sb.Append(Uri.EscapeDataString(subStr[..^carry.Length]));
            }
            return sb.ToString();
        }

        public static string DecodeString(string encodedString)
        {
            var loc = 0;
            
            var sb = new System.Text.StringBuilder();
            // Reads up to 30000 chars at a time. When a full chunk has a '%' among its last four
            // chars, the chunk is cut just before it, so a %XX escape is not split across two
            // chunks; the cut then backs up over the escapes of a multi-byte UTF-8 character's
            // trailing bytes (0x80-0xBF) and its lead byte (0xC0 and up), so the character is not
            // split either.
            while (encodedString.Length > loc)
            {
                // Assumption: decode will never add characters, so if we got equal lengths either back to back or captured on a boundary we are good.
                
                var subStr = (encodedString.Substring(loc).Length <= 30000) ? encodedString.Substring(loc) : encodedString.Substring(loc, 30000);
                
                // if the decoded string OR the substring length is > than the 30K (perhaps there is an endcoded character that would make the drecoded string longer?) then back up the cut.
                var decodePoint = (subStr.Length == 30000) ? subStr.IndexOf("%", subStr.Length - 4, StringComparison.InvariantCulture) : -1;
                for (var n = 0; n < 4 && subStr.Length == 30000; n++)
                {
                    var at = (decodePoint > -1 ? decodePoint : subStr.Length) - 3;
                    var b = Uri.IsHexEncoding(subStr, at) ? Uri.HexUnescape(subStr, ref at) : '\0';
                    if (b < 0x80)
                        break;
                    decodePoint = at - 3;
                    if (b >= 0xC0)
                        break;
                }
                // decodePoint is at least 29984 whenever found, so every pass still moves loc
                // forward and the loop ends.
                if (decodePoint > -1)
                    subStr = (encodedString.Substring(loc).Length <= decodePoint) ? encodedString.Substring(loc) : encodedString.Substring(loc, decodePoint);
                sb.Append(Uri.UnescapeDataString(subStr));
                loc += subStr.Length;
            }

            return sb.ToString();
        }


        //https://www.codeproject.com/articles/111345/c-string-compression-decompression
        public static byte[] Compress(string uncompressedString)
        {
            byte[] compressedBytes;

            // The text is stored as UTF-8 compressed with raw Deflate, with no zlib or gzip
            // header; Decompress reverses exactly this.
            using (var uncompressedStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(uncompressedString)))
            {
                using (var compressedStream = new MemoryStream())
                {
                    // setting the leaveOpen parameter to true to ensure that compressedStream will not be closed when compressorStream is disposed
                    // this allows compressorStream to close and flush its buffers to compressedStream and guarantee that compressedStream.ToArray() can be called afterward
                    // although MSDN documentation states that ToArray() can be called on a closed MemoryStream, I don't want to rely on this very odd behavior should it ever change
                    using (var compressorStream = new DeflateStream(compressedStream, CompressionMode.Compress, true))
                    {
                        uncompressedStream.CopyTo(compressorStream);
                    }

                    // call compressedStream.ToArray() after the enclosing DeflateStream has closed and flushed its buffer to compressedStream
                    compressedBytes = compressedStream.ToArray();
                }
            }

            return compressedBytes;
        }

        /// <summary>
        /// Expects the raw Deflate data of UTF-8 text that Compress writes.
        /// </summary>
        public static string Decompress(byte[] compressedBytes)
        {
            byte[] decompressedBytes;

            using (var compressedStream = new MemoryStream(compressedBytes))
            {
                using (var decompressorStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
                {
                    using (var decompressedStream = new MemoryStream())
                    {
                        decompressorStream.CopyTo(decompressedStream);

                        decompressedBytes = decompressedStream.ToArray();
                    }
                }
            }
            return System.Text.Encoding.UTF8.GetString(decompressedBytes);
        }

        public static readonly string[] RGBNames = new string[] { "Red", "Green", "Blue" };
    }
}
