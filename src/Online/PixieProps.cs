/*
 * Holds the list of selectable prop names, starting from a built-in list. DownloadDataAsync
 * fetches the prop table from the server into the downloads directory. LoadFile reads that same
 * file and replaces the list when it offers enough names. Read failures are logged and leave the
 * current list in place.
 */
using System.Collections.Immutable;
using System.Xml;
using System.Xml.Linq;

using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared.Online;

public class PixieProps
{
    private const int CacheHours = 240;

    private static readonly ILogger Logger = Global.LogFactory.CreateLogger<PixieProps>();

    private const string PropTableFileOnline = "shared/LORPProp.cfg";

    private const string PropTableFileOffline = "PropTable/LORPProp.cfg";

    /// <summary>
    /// The first entry stands for no selection, and LoadFile keeps it first when it rebuilds the
    /// list.
    /// </summary>
    public static ImmutableArray<string> PropList { get; private set; } =
        ["No prop selected", "Zuzu", "Elden", "Felix", "Ralphie", "Zuzu V2", "Elden V2", "Felix V2", "Ralphie V2", "Gourdy", "Jack", "Max", "Munchkin"];

    /// <summary>
    /// Does nothing when the downloads directory is unknown or the file has not been downloaded.
    /// </summary>
    public static void LoadFile()
    {
        string? dataDir = Global.RALLEREXPath.GetDirectory(PathIds.RALLEREXInternal_Downloads);
        if (!string.IsNullOrEmpty(dataDir))
        {
            LoadFile(Path.Combine(dataDir, PropTableFileOffline));
        }
    }

    public static void LoadFile(string fullPath)
    {
        if (!File.Exists(fullPath))
        {
            return;
        }

        try
        {
            var doc = XDocument.Load(fullPath);
            if (doc.Root != null)
            {
                List<string> newProps = [
                    "No prop selected"
                ];

                // Takes the propName attribute of each LORPROPID child of the root in document
                // order, skipping blank ones.
                newProps.AddRange(doc.Root.Elements("LORPROPID")
                                  .Select(x => XmlUtils.GetAttribute(x, "propName", null!))
                                  .Where(x => !string.IsNullOrWhiteSpace(x))
                                  );
                // The list is replaced only if the new one is not shorter. The built-in list has
                // 13 entries, so the file must supply at least 12 names.
                if (newProps.Count >= PropList.Length)
                {
                    PropList = [.. newProps];
                }
            }
        }
        catch (XmlException ex)
        {
            try
            {
                Logger.LogError(ex, "File: {FileName}", fullPath);

                int lineNumber = 1;
                // Logs the file at debug level, up to one line past the reported error line; any
                // failure while doing so is ignored.
                foreach (var line in File.ReadLines(fullPath).Take(ex.LineNumber + 1))
                {
                    Logger.LogDebug("  Line {Number}: {Content}", lineNumber, line);
                    lineNumber++;
                }
            }
            catch (Exception)
            {
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "File: {FileName}", fullPath);
        }
    }

    public static async Task DownloadDataAsync(CancellationToken token)
    {
        string uri = OnlineClient.UrlCombine(Global.RALLEREXPath.RALLEREXServer, PropTableFileOnline);
        string? dataDir = Global.RALLEREXPath.GetDirectory(PathIds.RALLEREXInternal_Downloads);
        if (string.IsNullOrEmpty(dataDir))
        {
            return;
        }
        string outputPath = Path.Combine(dataDir, PropTableFileOffline);
        // Adding the current millisecond (0–999) as a query string varies the request URL between
        // calls.
        string cacheBuster = DateTime.Now.Millisecond.ToString();
        await OnlineClient.Instance.DownloadToDiskAsync(Logger, uri + "?" + cacheBuster, outputPath, token, CacheHours);
    }
}
