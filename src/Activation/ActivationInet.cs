/*
 * Sends a license activation request to a server and reports the outcome through two events.
 * SendAsync builds form fields with ActivationParameters, which encrypts the request values with
 * AES under a key derived by CreateSha3Key from a fresh random IV and adds an HMAC over the
 * ciphertext. The reply text is split into lines: a first line of Success with exactly one more
 * line raises AuthTokenReceived with that line, anything else raises RegistrationError, and caught
 * exceptions also become RegistrationError. Cancel has an effect only while a send is running,
 * because the token source exists only between the start of SendAsync and its finally block.
 */
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared.Activation;

[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
public class ActivationInet
{
    private readonly ILogger? _logger;
    private readonly Version _version;
    /// <summary>
    /// Created at the start of each SendAsync and disposed and cleared in its finally block, so it
    /// is null when no request is in flight.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    private int _timeOut;

    public ActivationInet()
    {
        _logger = LogUtils.Instance.LogFactory?.CreateLogger<ActivationInet>();
        _timeOut = 5000;
        // Read once at construction; its Major, Minor and Revision are sent with every request.
        _version = PostInstall.AppVersion;
    }

    /// <summary>
    ///     Timeout when activating an new profile. Defaults to 5,000ms.
    /// </summary>
    public int TimeOut
    {
        get => _timeOut;
        set => _timeOut = value;
    }

    /// <summary>
    /// Where the activation request is posted; a host may point it at another server.
    /// </summary>
    public string RegistrationUrl { get; set; } = "https://do.zenrivel.com/";

    /// <summary>
    /// Cancels a pending HTTP send; the resulting exception is caught in SendAsync and its message
    /// is reported through RegistrationError.
    /// </summary>
    public void Cancel()
    {
        _cancellationTokenSource?.Cancel();
    }

    /// <summary>
    ///     Send activation request
    /// </summary>
    /// <param name="name"></param>
    /// <param name="licenseKey"></param>
    /// <param name="computerId"></param>
    /// <param name="offline"></param>
    public async Task SendAsync(string name, string licenseKey, string computerId, bool offline)
    {
        // Failures inside this try block reach the caller as a RegistrationError event rather than
        // as a thrown exception.
        try
        {
            _cancellationTokenSource = new CancellationTokenSource();

            var parameters = ActivationParameters(name, licenseKey, computerId, offline);
            using var content = new FormUrlEncodedContent(parameters);
            using var request = new HttpRequestMessage(HttpMethod.Post, RegistrationUrl)
            {
                Content = content
            };

            var response = await ZenriVel.DotNetShared.Online.OnlineClient.Instance.HttpClient
                .SendAsync(request, _cancellationTokenSource.Token).ConfigureAwait(false);
            if (response == null)
            {
                throw new InvalidDataException("response is null");
            }

            // A non-success status throws here and ends up as a RegistrationError carrying the
            // exception message.
            response.EnsureSuccessStatusCode();
            var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            _logger?.LogInformation(
                $"httpVersion:{response.Version} statusCode:{(int)response.StatusCode} reason:{response.ReasonPhrase}");
            response.Dispose();

            if (string.IsNullOrEmpty(result))
            {
                throw new InvalidDataException("Invalid response authorizing license");
            }

            // Splitting on Environment.NewLine means the reply's line endings must match the local
            // platform's; a trailing line break adds an empty element, so Success, a token and a
            // final newline give three elements and take the invalid-response branch.
            var lines = result.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            if (lines.Length < 1)
            {
                throw new InvalidDataException("Invalid response from authorizing license");
            }

            if (lines[0] == "Error")
            {
                // Error response, get error content.
                var contentLength = 0;
                var sb = new StringBuilder();
                // The error text is every line after the first; if all of them are empty, "no
                // content" is reported instead.
                for (var i = 1; i < lines.Length; i++)
                {
                    contentLength += lines[i].Length;
                    sb.AppendLine(lines[i]);
                }

                var errorContent = contentLength > 0 ? sb.ToString() : "no content";
                OnRegistrationError($"Failed to authorize license, received " + errorContent);
            }
            else if (lines[0] == "Success" && lines.Length == 2)
            {
                OnAuthTokenReceived(lines[1]);
            }
            else
            {
                OnRegistrationError("Failed to authorize license, invalid response");
            }
        }
        catch (Exception e)
        {
            _logger?.LogError("Activation exception: " + e);
            OnRegistrationError(e.Message);
        }
        finally
        {
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }
    }

    public event EventHandler<ActivationEventArgs>? AuthTokenReceived;

    protected virtual void OnAuthTokenReceived(string authToken)
    {
        AuthTokenReceived?.Invoke(this, new ActivationEventArgs(authToken));
    }

    public event EventHandler<ActivationEventArgs>? RegistrationError;

    protected virtual void OnRegistrationError(string errorMessage)
    {
        RegistrationError?.Invoke(this, new ActivationEventArgs(errorMessage));
    }

    /// <summary>
    /// Derives a 32-byte key by feeding the fixed ASCII bytes and the salt into SHA-256 alternately
    /// 4096 times, then closing with an empty final block. Because the IV is passed as the salt,
    /// the key differs for every request.
    /// </summary>
    private static byte[] CreateSha3Key(byte[] salt)
    {
        var junk = Encoding.ASCII.GetBytes("ACTIVATION_KEY_MATERIAL_PLACEHOLDER");

        using var SHA256 = System.Security.Cryptography.SHA256.Create();
        SHA256.Initialize();
        for (var i = 0; i < 4096; i++)
        {
            SHA256.TransformBlock(junk, 0, junk.Length, null, 0);
            SHA256.TransformBlock(salt, 0, salt.Length, null, 0);
        }

        SHA256.TransformFinalBlock(junk, 0, 0);
        return SHA256.Hash ?? throw new InvalidOperationException("SHA256.Hash is null");
    }

    /// <summary>
    /// Builds the form fields: IV, one encrypted field per argument named Param2 to Param9, and
    /// HMAC.
    /// </summary>
    private Dictionary<string, string> ActivationParameters(string name, string licenseKey, string computerId, bool offline)
    {
        var parameters = new Dictionary<string, string>();
        // These 16 random bytes serve both as the AES IV and as the salt for the key.
        var iv = new byte[16];
        RandomNumberGenerator.Fill(iv);
        var key = CreateSha3Key(iv);

        string[] args =
        {
            "Activate",
            name,
            licenseKey,
            computerId,
            _version.Major.ToString(),
            _version.Minor.ToString(),
            _version.Revision.ToString(),
            offline ? "Offline" : "Online"
        };
        var offsets = new int[args.Length];
        var counts = new int[args.Length];
        var allBytes = new List<byte>();
        // Concatenates the UTF-16 bytes of all arguments and records where each one starts;
        // "Activate" is 16 bytes, so offsets[0]=0, counts[0]=16 and the name starts at offset 16.
        for (var i = 0; i < args.Length; i++)
        {
            var argBytes = Encoding.Unicode.GetBytes(args[i]);
            offsets[i] = allBytes.Count;
            counts[i] = argBytes.Length;
            allBytes.AddRange(argBytes);
        }

        using (var aes = Aes.Create())
        {
            aes.Key = key;
            aes.IV = iv;

            // CFB with 8-bit feedback and no padding yields ciphertext exactly as long as the
            // plaintext, so the recorded offsets and counts locate each argument inside encrypted.
            aes.Mode = CipherMode.CFB;
            aes.FeedbackSize = 8;
            aes.Padding = PaddingMode.None;

            using (var encryptor = aes.CreateEncryptor())
            {
                var toEncrypt = allBytes.ToArray();
                var encrypted = encryptor.TransformFinalBlock(toEncrypt, 0, toEncrypt.Length);

                parameters.Add("IV", TextUtils.ByteArrayToHexString(iv, "", 0, 99999));
                for (var i = 0; i < args.Length; i++)
                {
                    parameters.Add($"Param{i + 2}",
                        TextUtils.ByteArrayToHexString(encrypted, string.Empty, offsets[i], counts[i]));
                }

                // The HMAC reuses the AES key and covers the whole ciphertext but not the IV.
                using var hmac = new HMACSHA256(key);
                hmac.Initialize();
                hmac.TransformFinalBlock(encrypted, 0, encrypted.Length);
                var hash = hmac.Hash;
                if (hash != null)
                {
                    parameters.Add("HMAC", TextUtils.ByteArrayToHexString(hash, "", 0, 99999));
                }

                return parameters;
            }
        }
    }

    /// <summary>
    /// Text holds the auth token or the error message, depending on which event raised it.
    /// </summary>
    public class ActivationEventArgs : EventArgs
    {
        public ActivationEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
