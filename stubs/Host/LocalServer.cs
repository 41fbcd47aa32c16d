// Stand-in for the vendor's web server, on 127.0.0.1 at a free port: it serves the files of a
// folder given to it (404 for a missing one), and its registration endpoints refuse every
// request, answering as each activation client reads a refusal. No licence is ever granted.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace HostStandIn;

public sealed class LocalServer : IDisposable
{
    /// <summary>
    /// The reason given with every refusal.
    /// </summary>
    public const string RefusalReason = "Registration is not available on this server.";

    private readonly HttpListener listener = new();
    private readonly string folder;

    /// <param name="folder">The folder whose files are served, by their path under it.</param>
    public LocalServer(string folder)
    {
        this.folder = folder;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        listener.Prefixes.Add(Url);
        listener.Start();
        _ = Task.Run(ServeAsync);
    }

    /// <summary>
    /// The server's base URL, ending with a slash.
    /// </summary>
    public string Url { get; }

    public void Dispose() => listener.Close();

    private async Task ServeAsync()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException)
            {
                return;
            }

            _ = Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        using var response = context.Response;
        // Each connection serves one request, so a client never reuses one the listener closed.
        response.KeepAlive = false;
        var path = Uri.UnescapeDataString(context.Request.Url!.AbsolutePath);
        var file = Path.Combine(folder, path.TrimStart('/'));
        var body = context.Request.HttpMethod != "POST"
            ? File.Exists(file) ? File.ReadAllBytes(file) : null
            : Refusal(path) is { } text ? Encoding.UTF8.GetBytes(text) : null;
        if (body == null)
        {
            response.StatusCode = 404;
            return;
        }

        response.OutputStream.Write(body);
    }

    /// <summary>
    /// Online.ActivationInet posts to /register.php and reads "0" then the reason, split on CRLF;
    /// Activation.ActivationInet posts to / and reads "Error" then the reason, split on the
    /// platform newline. Any other path is no endpoint (null).
    /// </summary>
    private static string? Refusal(string path) => path switch
    {
        "/register.php" => "0\r\n" + RefusalReason,
        "/" => "Error" + Environment.NewLine + RefusalReason,
        _ => null
    };
}
