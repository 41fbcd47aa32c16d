/*
 * Fetches the hub config from the RALLEREX server and caches it locally for up to 72 hours. It
 * keeps a list of named web links read from the config's URLs element. GetUrl and LinkCount read
 * that list, so they return nothing until DownloadDataAsync has filled it.
 */
using Microsoft.Extensions.Logging;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace ZenriVel.DotNetShared.Online
{
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public class RALLEREXOnlineLinks
    {
        private const int CacheHours = 72;

        public static RALLEREXOnlineLinks Instance { get; } = new();

        private ILogger? logger;

        private readonly List<OnlineFileLink> webLinks = new();

        private RALLEREXOnlineLinks()
        {
        }

        public class OnlineFileLink
        {
            public OnlineFileLink(string url, string name, int index)
            {
                Url = url;
                Name = name;
                Index = index;
            }

            public string Url { get; }
            public string Name { get; }

            public int Index { get; }
        }

        public int LinkCount => this.webLinks.Count;

        /// <summary>
        /// Case-insensitive match on the element name; returns the first match's Url, or null when
        /// none matches.
        /// </summary>
        public string? GetUrl(string key)
        {
            return this.webLinks.FirstOrDefault(entry => entry.Name.Equals(key, StringComparison.InvariantCultureIgnoreCase))?.Url;
        }

        public async Task DownloadDataAsync(CancellationToken token)
        {
            var cacheBust = DateTime.Now.Millisecond.ToString();

            string? onlineFile = OnlineClient.UrlCombine(Global.RALLEREXPath.RALLEREXServer, "hub/lorhub.cfg");
            string offlineFile = Global.RALLEREXPath.GetOfflinePath(onlineFile);

            // Cleared before any check, so a failed load leaves no links rather than stale ones.
            this.webLinks.Clear();

            if (string.IsNullOrEmpty(offlineFile))
            {
                throw new InvalidOperationException($"Get Hub config: no offline file for {onlineFile}");
            }

            this.logger ??= Global.LogFactory.CreateLogger<RALLEREXOnlineLinks>();

            await OnlineClient.Instance.DownloadToDiskAsync(this.logger, onlineFile + "?" + cacheBust, offlineFile, token, cacheHours: CacheHours);
            if (File.Exists(offlineFile))
            {
                XDocument doc;
                try
                {
                    doc = XDocument.Load(offlineFile);
                }
                catch (XmlException ex)
                {
                    // On malformed XML the error is logged, then the file's lines up to one past
                    // the failing line are written at debug level. Any error while writing them is
                    // ignored, and the method returns with an empty list.
                    try
                    {
                        this.logger.LogError(ex, "File: {FileName}", offlineFile);
                        var lineNumber = 1;
                        foreach (string line in File.ReadLines(offlineFile).Take(ex.LineNumber + 1))
                        {
                            this.logger.LogDebug("  Line {Number}: {Content}", lineNumber, line);
                            lineNumber++;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    return;
                }

                var node = doc.Root?.Element("URLs");
                if (node != null)
                {
                    // Each child element's tag name is its lookup key, so a child named Docs with
                    // an http url attribute is found by GetUrl("docs").
                    foreach (var xmlLink in node.Elements())
                    {
                        var name = xmlLink.Name.LocalName;

                        // A missing index attribute defaults to "0", and text that is not an
                        // integer also yields 0.
                        if (!int.TryParse(XmlUtils.GetAttribute(xmlLink, "index") ?? "0", out var index))
                        {
                            index = 0;
                        }

                        var url = XmlUtils.GetAttribute(xmlLink, "url");

                        // Only URLs beginning with http in any letter case are kept, which admits
                        // both http and https.
                        if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(url) && url.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
                        {
                            this.webLinks.Add(new OnlineFileLink(url, name, index));
                        }
                    }
                }
            }
        }
    }
}
