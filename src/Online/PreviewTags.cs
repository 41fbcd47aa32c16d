/*
 * Downloads a text list of preview tags from the server into a locally cached file, then loads its
 * trimmed, non-empty lines into one shared list. A static constructor creates the single instance.
 * Callers run DownloadDataAsync and then read Tags, which is a read-only view over that same list,
 * so it changes whenever a download refills it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ZenriVel.DotNetShared;


namespace ZenriVel.DotNetShared.Online {
    public class PreviewTags {

        private readonly List<string> _tags;
        private static readonly PreviewTags _instance;


        private PreviewTags() {
            _tags = new List<string>();

            Tags = _tags.AsReadOnly();
        }

        public static PreviewTags Instance => _instance;

        public IReadOnlyList<string> Tags { get; }

        public async Task DownloadDataAsync() {

            // Sent as the ?i= query value; it is only the millisecond part of the clock, 0 to 999,
            // so values repeat.
            var cacheBust = System.DateTime.Now.Millisecond.ToString();
            var fullUrl = OnlineClient.UrlCombine(Global.RALLEREXPath.RALLEREXServer, "Hacks/preview.txt");
            var offlinePath = Global.RALLEREXPath.GetOfflinePath(fullUrl);

            // Clearing comes before the path check, so a failed call leaves Tags empty.
            _tags.Clear();

            if (string.IsNullOrEmpty(offlinePath )) {
                throw new InvalidOperationException("Bad offline path: " + fullUrl);
            }

            await OnlineClient.Instance.DownloadToDiskAsync(Global.LogFactory.CreateLogger<PreviewTags>(), fullUrl + "?i=" +
                                                            cacheBust, offlinePath, cacheHours: 72);

            if (File.Exists(offlinePath)) {
                foreach (var line in File.ReadLines(offlinePath)) {
                    var tag = line.Trim();
                    if (tag.Length > 0) {
                        // Lines longer than 99 characters are skipped, and once 9999 tags are
                        // held, later lines are ignored.
                        if (tag.Length <= 99) {
                            if (_tags.Count < 9999) {
                                _tags.Add(tag);
                            }
                        }
                    }
                }
            }
        }


        static PreviewTags() {
            _instance = new PreviewTags();
        }

    }
}
