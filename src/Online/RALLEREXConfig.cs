/*
 * Holds crash-report mail settings, an API key pair and two optional URLs, and stores them as XML
 * in an AES-encrypted file. The key and IV come from a password-based derivation over fixed
 * inputs, so every process produces the same cipher. The Aes object, an init-failure flag and a
 * logger are static and shared by all calls. DownloadDataAsync fetches the encrypted file from the
 * RALLEREX server into an offline path. LoadConfig decrypts and parses a local copy, returning
 * null on any problem, and SaveConfig writes a file in the same format.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.Extensions.Logging;
using ZenriVel.DotNetShared.OS.Interfaces;

namespace ZenriVel.DotNetShared.Online
{
    public sealed class RALLEREXConfig
    {
        /// <summary>
        /// Path to the config file relative to the RALLEREX server and the local basepath
        /// </summary>
        public const string Filename = "shared/RALLEREXConfig.bin";
        private const string xmlDefaultWorkingFile = "RALLEREXConfig.xml";

        public string CrashReportFromEmail { get; init; } = string.Empty;
        public string CrashReportFromName { get; init; } = string.Empty;
        public string CrashReportToEmail { get; init; }
        public string CrashReportToName { get; init; } = string.Empty;
        public string MailjetApiKey { get; init; } = string.Empty;
        public string MailjetSecretKey { get; init; } = string.Empty;
        public string? CloudUrl { get; init; }
        public string? IpLocatorUrl { get; init; }

        /// <summary>
        /// Set once InitCrypto fails inside LoadConfig. From then on every LoadConfig returns null
        /// and SaveConfig throws, with no retry.
        /// </summary>
        private static bool cryptoInitError;
        private static Aes crypto = null!;
        private static ILogger logger = null!;

        /// <summary>
        /// Key and IV are drawn one after the other from the same derivation stream, so the key
        /// takes the first bytes and the IV the following ones. With the default 256-bit key and
        /// 128-bit block that is 32 bytes, then 16. Swapping the two calls or changing the password
        /// or salt changes both and makes existing files unreadable.
        /// </summary>
        private static Aes? InitCrypto()
        {
            Aes? aes = null;
            try
            {
                aes = Aes.Create();

                var deriveBytes = new Rfc2898DeriveBytes(
                    xmlDefaultWorkingFile,
                    Encoding.ASCII.GetBytes("CONFIG_SALT_PLACEHOLDER"));

                aes.Key = deriveBytes.GetBytes(aes.KeySize / 8);
                aes.IV = deriveBytes.GetBytes(aes.BlockSize / 8);
                aes.Padding = PaddingMode.PKCS7;
            }
            catch (Exception ex)
            {
                // The failure is reported and null returned; callers treat null as an unusable
                // cipher.
                LogUtils.Instance.SendErrorToRALLEREX(logger, ex, "RALLEREXConfig Crypto init");
                aes = null;
            }

            return aes;
        }

        /// <summary>
        /// This returns null if there is any reason the config can't be found/loaded.
        /// That might happen if the local file is invalid/missing.
        /// </summary>
        /// <remarks>
        /// No check is performed to see if an internet connection is actually up right now.
        /// </remarks>
        public static RALLEREXConfig? LoadConfig()
        {
            // Without a downloads directory there is no file to read, so null is returned before
            // any crypto setup.
            var basedir = Global.RALLEREXPath.GetDirectory(PathIds.RALLEREXInternal_Downloads);
            if (string.IsNullOrEmpty(basedir))
            {
                return null;
            }

            var path = Path.Combine(basedir, Filename);
            return LoadConfig(path);
        }

        /// <param name="fullPath">local path to a file produced via SaveConfig</param>
        public static RALLEREXConfig? LoadConfig(string fullPath)
        {
            // Created on first call and then reused by every static method of the class.
            logger ??= Global.LogFactory.CreateLogger<RALLEREXConfig>();

            if (cryptoInitError)
            {
                return null;
            }

            if (!File.Exists(fullPath))
            {
                return null;
            }

            // A fresh cipher replaces the shared one on every load, whereas SaveConfig only
            // creates one when none exists.
            crypto = InitCrypto()!;

            if (crypto == null)
            {
                cryptoInitError = true;
                return null;
            }

            try
            {
                RALLEREXConfig? config = null;

                using (var fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
                {
                    using var cs = new CryptoStream(fs, crypto.CreateDecryptor(), CryptoStreamMode.Read);
                    // CloseInput false leaves the crypto stream to its own using block, which
                    // disposes it before the file stream.
                    var settings = new XmlReaderSettings
                    {
                        CloseInput = false,
                    };
                    using var xr = XmlReader.Create(cs, settings);

                    // Every "mail" start element builds a new config, so the last one in the file
                    // wins, and a file with none returns null. Decryption or XML errors, including
                    // those from a wrong key, surface as exceptions that the catch below turns
                    // into null.
                    while (xr.Read())
                    {
                        if (xr.IsStartElement() && xr.Name == "mail")
                        {
                            config = new RALLEREXConfig
                            {
                                CrashReportFromEmail = xr.GetAttribute("CrashReportFromEmail") ?? string.Empty,
                                CrashReportFromName = xr.GetAttribute("CrashReportFromName") ?? string.Empty,
                                CrashReportToEmail = xr.GetAttribute("CrashReportToEmail") ?? string.Empty,
                                CrashReportToName = xr.GetAttribute("CrashReportToName") ?? string.Empty,
                                MailjetApiKey = xr.GetAttribute("MailjetApiKey") ?? string.Empty,
                                MailjetSecretKey = xr.GetAttribute("MailjetSecretKey") ?? string.Empty,
                                CloudUrl = xr.GetAttribute("CloudUrl"),
                                IpLocatorUrl = xr.GetAttribute("IpLocatorUrl"),
                            };
                        }
                    }
                }

                return config;
            }
            catch (Exception ex)
            {
                LogUtils.Instance.SendErrorToRALLEREX(logger, ex, "Failed to load config file");
                return null;
            }
        }

        /// <summary>
        /// This creates a file with encrypted info.
        /// </summary>
        /// <param name="fullPath">absolute path to where to put the file</param>
        public void SaveConfig(string fullPath)
        {
            // Reuses the cipher that an earlier load or save set up; an earlier failed init in
            // LoadConfig still makes this throw.
            crypto ??= InitCrypto()!;
            if (crypto == null || cryptoInitError)
            {
                throw new InvalidOperationException("unable to initialize encryption");
            }

            // FileMode.Create truncates an existing file. The crypto stream is declared after the
            // file stream, so it is disposed first and writes the final PKCS7-padded block before
            // the file closes.
            using var fs = new FileStream(fullPath, FileMode.Create, FileAccess.Write);
            using var cs = new CryptoStream(fs, crypto.CreateEncryptor(), CryptoStreamMode.Write);
            // CloseOutput false keeps the XmlWriter from closing the crypto stream, which must
            // stay open until its final block is written.
            var settings = new XmlWriterSettings
            {
                Indent = false,
                CloseOutput = false,
            };
            using (var xw = XmlWriter.Create(cs, settings))
            {
                xw.WriteStartDocument();
                xw.WriteStartElement("mail");
                xw.WriteAttributeString("CrashReportFromEmail", CrashReportFromEmail);
                xw.WriteAttributeString("CrashReportFromName", CrashReportFromName);
                xw.WriteAttributeString("CrashReportToEmail", CrashReportToEmail);
                xw.WriteAttributeString("CrashReportToName", CrashReportToName);
                xw.WriteAttributeString("MailjetApiKey", MailjetApiKey);
                xw.WriteAttributeString("MailjetSecretKey", MailjetSecretKey);
                xw.WriteAttributeString("CloudUrl", CloudUrl);
                xw.WriteAttributeString("IpLocatorUrl", IpLocatorUrl);
                xw.WriteEndElement();
                xw.WriteEndDocument();
                xw.Close();
            }

            // Flush alone does not write the final padded block; that happens when cs is disposed
            // at the end of the method.
            cs.Flush();
        }

        /// <summary>
        /// Get ready to read the config file later
        /// </summary>
        /// <param name="token"> no timeout, just cancel the token to abort </param>
        /// <exception cref="OperationCanceledException"> cancelled </exception>
        /// <exception cref="System.Net.Http.HttpRequestException"> repeated partial data/network errors </exception>
        public static async Task DownloadDataAsync(CancellationToken token)
        {
            logger ??= Global.LogFactory.CreateLogger<RALLEREXConfig>();
            // The current millisecond, 0 to 999, is appended as a query string so that successive
            // requests use differing URLs.
            var nonce = DateTime.Now.Millisecond.ToString();
            var url = OnlineClient.UrlCombine(Global.RALLEREXPath.RALLEREXServer, Filename);
            var extendedUrl = url + "?" + nonce;
            // The offline path comes from the URL without the query string, so every download
            // lands in the same local file.
            var localFile = Global.RALLEREXPath.GetOfflinePath(url);

            if (string.IsNullOrEmpty(localFile))
            {
                throw new InvalidOperationException("Get RALLEREX config: no offline file for " + url);
            }

            await OnlineClient.Instance.DownloadToDiskAsync(logger, extendedUrl, localFile, token, 24);
        }
    }
}
