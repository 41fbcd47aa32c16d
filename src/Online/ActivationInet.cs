/*
 * Sends a registration request with a name, license key, computer id, offline flag and the app
 * version to a configurable URL, and turns the reply into a success flag and message.
 * BuildRequestData encrypts every field with AES under a key that GenerateHttpKey derives from a
 * fixed byte sequence and a fresh random IV. It hex-encodes each field's ciphertext slice into its
 * own form entry and appends an HMAC of all ciphertext. SendAsync posts those entries as a form
 * through the shared OnlineClient and parses the line-based reply. Any failure becomes an
 * unsuccessful result rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

#pragma warning disable SYSLIB0021

namespace ZenriVel.DotNetShared.Online
{
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public class ActivationInet
    {
        private readonly Version appVersion;
        private readonly ILogger logger = Global.LogFactory.CreateLogger<ActivationInet>();

        /// <summary>
        /// Where the registration is posted; a host may point it at another server.
        /// </summary>
        public string RegistrationUrl { get; set; } = "https://registration.example/register.php";

        /// <summary>
        /// TimeOut starts at 5000; appVersion supplies the major, minor and revision values put
        /// into each request.
        /// </summary>
        public ActivationInet(Version appVersion)
        {
            TimeOut = 5000;
            this.appVersion = appVersion;
        }

        public int TimeOut { get; set; }

        /// <summary>
        /// Does not throw: request, HTTP status, empty-body and parsing failures, and cancellation
        /// too, are caught, logged and returned as a failed result carrying the exception message.
        /// </summary>
        public async Task<RegistrationResult> SendAsync(
            string name,
            string licenseKey,
            string computerId,
            bool offline,
            CancellationToken token)
        {
            try
            {
                // A new random IV is drawn on each call, so the same inputs produce different form
                // values every time.
                var querystring = BuildRequestData(name, licenseKey, computerId, offline);

                var request = new HttpRequestMessage(HttpMethod.Post, RegistrationUrl)
                {
                    Content = new FormUrlEncodedContent(querystring)
                };

                var response = await OnlineClient.Instance.HttpClient.SendAsync(request, token).ConfigureAwait(false) ?? throw new InvalidDataException("null response");
                // A non-success status throws here and ends up as a failed result with that
                // exception's message.
                response.EnsureSuccessStatusCode();
                var str = await response.Content.ReadAsStringAsync(token).ConfigureAwait(false);
                logger.LogInformation($"HTTP/{response.Version} {(int)response.StatusCode} {response.ReasonPhrase}");
                response.Dispose();

                if (string.IsNullOrEmpty(str))
                {
                    throw new InvalidDataException("No response received");
                }

                // Lines are split on CRLF only; a reply using bare LF stays one line, so it
                // matches neither branch below unless it is exactly "0".
                var response_lines = str.Split(new[] { "\r\n" }, StringSplitOptions.None);

                if (response_lines.Length < 1)
                {
                    throw new InvalidDataException("Invalid response received");
                }

                // First line "0" means rejection, and the remaining lines joined form the reason.
                // Example: "0\r\nKey expired" splits into "0" and "Key expired", cl becomes 11 and
                // the reason is "Key expired" plus a newline; "0" alone leaves cl at 0 and gives
                // "unknown reason".
                if (response_lines[0] == "0")
                {
                    int cl = 0;
                    var sbResponse = new StringBuilder();

                    for (var i = 1; i < response_lines.Length; i++)
                    {
                        cl += response_lines[i].Length;
                        sbResponse.AppendLine(response_lines[i]);
                    }

                    string reason = cl > 0 ? sbResponse.ToString() : "unknown reason";

                    return new RegistrationResult(false, reason);
                }
                else if (response_lines[0] == "1" && response_lines.Length == 2)
                {
                    return new RegistrationResult(true, response_lines[1]);
                }
                else
                {
                    return new RegistrationResult(false, "Invalid response received");
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, nameof(SendAsync));
                return new RegistrationResult(false, ex.Message);
            }
        }

        /// <summary>
        /// Derives the 32-byte key used for both AES and the HMAC. It fills a 37-byte secret where
        /// each byte comes from a constant and earlier bytes, reduced mod 256. It then feeds
        /// SHA-256 4096 rounds of the secret followed by the IV. The receiving side must repeat
        /// exactly this sequence, so changing any formula, the round count or the order of the two
        /// inputs changes every key.
        /// </summary>
        private static byte[] GenerateHttpKey(byte[] initVector)
        {
            var pass = new byte[37];

            pass[0] = (byte)(Math.Abs(97) % 256);
            pass[1] = (byte)(Math.Abs(pass[0] + 232) % 256);
            pass[2] = (byte)(Math.Abs(pass[1] - pass[0] + 131) % 256);
            pass[3] = (byte)(Math.Abs(pass[0] - pass[2] + 164) % 256);
            pass[4] = (byte)(Math.Abs(pass[0] - pass[0] + 186) % 256);
            pass[5] = (byte)(Math.Abs(pass[2] - 106) % 256);
            pass[6] = (byte)(Math.Abs(pass[4] - pass[1] - 7) % 256);
            pass[7] = (byte)(Math.Abs(pass[2] - pass[3] + 16) % 256);
            pass[8] = (byte)(Math.Abs(pass[6] + 197) % 256);
            pass[9] = (byte)(Math.Abs(pass[1] - 202) % 256);
            pass[10] = (byte)(Math.Abs(pass[1] - 255) % 256);
            pass[11] = (byte)(Math.Abs(pass[0] + 48) % 256);
            pass[12] = (byte)(Math.Abs(pass[3] + pass[5] + 65) % 256);
            pass[13] = (byte)(Math.Abs(pass[3] + 247) % 256);
            pass[14] = (byte)(Math.Abs(pass[1] + pass[8] - 62) % 256);
            pass[15] = (byte)(Math.Abs(pass[4] - 157) % 256);
            pass[16] = (byte)(Math.Abs(pass[9] + 64) % 256);
            pass[17] = (byte)(Math.Abs(pass[12] - 152) % 256);
            pass[18] = (byte)(Math.Abs(pass[8] + 169) % 256);
            pass[19] = (byte)(Math.Abs(pass[3] - 204) % 256);
            pass[20] = (byte)(Math.Abs(pass[9] - 214) % 256);
            pass[21] = (byte)(Math.Abs(pass[4] + pass[10] - 79) % 256);
            pass[22] = (byte)(Math.Abs(pass[19] + 246) % 256);
            pass[23] = (byte)(Math.Abs(pass[22] - pass[19] - 10) % 256);
            pass[24] = (byte)(Math.Abs(pass[19] + pass[0] + 181) % 256);
            pass[25] = (byte)(Math.Abs(pass[0] - pass[16] + 88) % 256);
            pass[26] = (byte)(Math.Abs(pass[3] + 26) % 256);
            pass[27] = (byte)(Math.Abs(pass[15] - pass[20] + 146) % 256);
            pass[28] = (byte)(Math.Abs(pass[25] + 44) % 256);
            pass[29] = (byte)(Math.Abs(pass[3] - pass[21] + 183) % 256);
            pass[30] = (byte)(Math.Abs(pass[2] + pass[1] + 191) % 256);
            pass[31] = (byte)(Math.Abs(pass[14] - 83) % 256);
            pass[32] = (byte)(Math.Abs(pass[13] + 9) % 256);
            pass[33] = (byte)(Math.Abs(pass[23] - pass[8] + 64) % 256);
            pass[34] = (byte)(Math.Abs(pass[25] + 176) % 256);
            pass[35] = (byte)(Math.Abs(pass[31] + pass[2] + 26) % 256);
            pass[36] = (byte)(Math.Abs(pass[22] + 169) % 256);

            using var sha256 = SHA256.Create();

            sha256.Initialize();

            for (var i = 0; i < 4096; i++)
            {
                sha256.TransformBlock(pass, 0, pass.Length, null, 0);
                sha256.TransformBlock(initVector, 0, initVector.Length, null, 0);
            }

            // A zero-length final block only completes the hash so Hash can be read; all the data
            // went in through TransformBlock.
            sha256.TransformFinalBlock(pass, 0, 0);
            return sha256.Hash ?? throw new InvalidOperationException("Null hash value");
        }

        /// <summary>
        /// Returns form fields f1 to f10. f1 is the hex IV, f2 to f9 are the encrypted values in
        /// the order of the values array, and f10 is the HMAC.
        /// </summary>
        private Dictionary<string, string> BuildRequestData(string username, string licences, string computerId, bool offline)
        {
            var querystring = new Dictionary<string, string>();
            var init = new byte[16];

            RandomNumberGenerator.Fill(init);

            var cryptoKey = GenerateHttpKey(init);
            // The position in this array fixes each value's f-number, so the leading "1" becomes
            // f2 and the offline flag f9. Version.Revision is -1 when the Version was built
            // without it, and is then sent as "-1".
            var values = new[] { "1", username, licences, computerId, appVersion.Major.ToString(), appVersion.Minor.ToString(), appVersion.Revision.ToString(), offline ? "1" : "0" };
            int sum = 0;
            var valuesOffsets = new int[values.Length];
            var valuesLengths = new int[values.Length];
            var buffer = new List<byte>();

            for (int i = 0; i < values.Length; i++)
            {
                sum += values[i].Length;
                // Each value is UTF-16LE encoded and its byte offset and length recorded; for
                // example "1" takes bytes 0–1 and a username "Al" takes bytes 2–5.
                var bb = Encoding.Unicode.GetBytes(values[i]);
                valuesOffsets[i] = buffer.Count;
                valuesLengths[i] = bb.Length;
                buffer.AddRange(bb);
            }

            using var aes = Aes.Create();

            aes.Key = cryptoKey;
            aes.IV = init;
            // CFB with 8-bit feedback and no padding yields ciphertext exactly as long as the
            // plaintext, byte for byte. The recorded plaintext offsets and lengths therefore also
            // slice the ciphertext per field. A padded block mode would break that mapping.
            aes.Mode = CipherMode.CFB;
            aes.FeedbackSize = 8;
            aes.Padding = PaddingMode.None;

            using var encryptor = aes.CreateEncryptor();
            var data = buffer.ToArray();
            var encryptedData = encryptor.TransformFinalBlock(data, 0, data.Length);

            querystring.Add("f1", TextUtils.ByteArrayToHexString(init));

            for (int i = 0; i < values.Length; i++)
            {
                var key = $"f{i + 2}";
                var value = TextUtils.ByteArrayToHexString(encryptedData, string.Empty, valuesOffsets[i], valuesLengths[i]);
                querystring.Add(key, value);
            }

            // The HMAC uses the same derived key and covers the whole ciphertext in field order,
            // but not the IV.
            using var hmacsha256 = new HMACSHA256(cryptoKey);
            hmacsha256.Initialize();
            hmacsha256.TransformFinalBlock(encryptedData, 0, encryptedData.Length);
            var hash = hmacsha256.Hash;

            if (hash != null)
            {
                querystring.Add("f10", TextUtils.ByteArrayToHexString(hash));
            }

            return querystring;
        }

        public record RegistrationResult(bool Success, string Message);
    }
}
