/*
 * Loads a list of prop sources from an XML file on the RALLEREX server, mirrored to a local
 * offline copy, and exposes it as Sources. DownloadDataAsync refreshes the cache through
 * OnlineClient, then parses each source element into an OnlinePropSource.
 */
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Xml.Linq;

namespace ZenriVel.DotNetShared.Online
{
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public class OnlinePropLinks
    {
        private const string XmlpropsMainFile = "xmlprops/lorpropsources.xml";

        public static OnlinePropLinks Instance { get; } = new();

        private ILogger? logger;

        public const string DeviceFile = "HWU/RALLEREX_DeviceFile.txt";

        public class OnlinePropSource
        {
            public OnlinePropSource(string url, string description, string? lightsColumnDef, string? lightsColumnLink)
            {
                Url = url;
                Description = description;
                LightsColumnDef = lightsColumnDef;
                LightsColumnLink = lightsColumnLink;
            }

            public string Url { get; }
            public string Description { get; }

            public string? LightsColumnDef { get; }

            public string? LightsColumnLink { get; }
        }

        /// <summary>
        /// Read-only view over onlineSources, so it reflects every Clear and Add made by
        /// DownloadDataAsync.
        /// </summary>
        public ReadOnlyCollection<OnlinePropSource> Sources { get; }

        private readonly List<OnlinePropSource> onlineSources = [];

        private OnlinePropLinks()
        {
            this.Sources = this.onlineSources.AsReadOnly();
        }

        public async Task DownloadDataAsync(bool forceRefresh, CancellationToken token)
        {
            var onlineFile = OnlineClient.UrlCombine(Global.RALLEREXPath.RALLEREXServer, XmlpropsMainFile);
            // The offline path is derived before the query string is appended, so the local cache
            // file name stays the same between calls.
            var offlineFile = Global.RALLEREXPath.GetOfflinePath(onlineFile);

            // Cleared up front, so Sources stays empty when the method throws or no local file
            // exists.
            this.onlineSources.Clear();

            if (string.IsNullOrEmpty(offlineFile))
            {
                throw new InvalidOperationException($"Get XML prop sources: no offline file for {onlineFile}");
            }

            var cacheBust = DateTime.Now.Millisecond.ToString();
            onlineFile += $"?{cacheBust}";

            // -1 makes any existing file count as stale in DownloadToDiskAsync, forcing a
            // download.
            var cacheHours = forceRefresh ? -1 : 24;

            this.logger ??= Global.LogFactory.CreateLogger<OnlinePropLinks>();

            await OnlineClient.Instance.DownloadToDiskAsync(this.logger, onlineFile, offlineFile, token, cacheHours);
            // The download result is ignored, so an older cached copy is still parsed when the
            // refresh fails; XML parse errors are not caught here.
            if (File.Exists(offlineFile))
            {
                var doc = XDocument.Load(offlineFile);

                if (doc.Root != null)
                {
                    foreach (var element in doc.Root.Elements("source"))
                    {
                        var name = XmlUtils.GetAttribute(element, "name");
                        var link = XmlUtils.GetAttribute(element, "link");
                        var colDef = XmlUtils.GetAttribute(element, "LightsColumn");
                        var colLink = XmlUtils.GetAttribute(element, "LightsColumnLink");
                        // Entries lacking a name or link are skipped; the link becomes Url and the
                        // name becomes Description.
                        if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(link))
                        {
                            this.onlineSources.Add(new OnlinePropSource(link, name, colDef, colLink));
                        }
                    }
                }
            }
        }
    }
}
