/*
 * Keeps one HttpClient in a process-wide singleton for fetching remote text and for mirroring
 * remote files to local paths. The async and blocking DownloadToDisk methods work the same way.
 * Each skips the download if the local copy is younger than cacheHours. Otherwise it streams into
 * a sibling .tmp file, swaps that over the local file, and logs and swallows any failure.
 * UrlCombine joins URL segments with exactly one slash at each seam.
 */
using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared.Online
{
    public class OnlineClient
    {
        public static OnlineClient Instance { get; } = new OnlineClient();

        /// <summary>
        /// Every request made through Instance shares this client, so its default User-Agent header
        /// and 30 second timeout apply to all callers.
        /// </summary>
        private OnlineClient()
        {
            this.HttpClient = new HttpClient();
            this.HttpClient.DefaultRequestHeaders.UserAgent.ParseAdd(DefaultUserAgent);
            this.HttpClient.Timeout = TimeSpan.FromSeconds(30);
        }

        public HttpClient HttpClient { get; }

        public static string DefaultUserAgent => "Mozilla/5.0 (Windows NT 10.0; Win64; x64; rv:109.0) Gecko/20100101 Firefox/110.0";

        public async Task<string> DownloadStringAsync(string url, CancellationToken token)
        {
            return await this.HttpClient.GetStringAsync(url, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns true only when a download was made and moved into place; a local file still
        /// within cacheHours returns false with no network call, as does any failure. Example: with
        /// cacheHours 24 a file 25 hours old is fetched again, and a negative cacheHours makes any
        /// existing file count as stale.
        /// </summary>
        public async Task<bool> DownloadToDiskAsync(ILogger logger, string onlineFile, string offlineFile, CancellationToken token = default, int cacheHours = 24)
        {
            var result = false;

            if (!File.Exists(offlineFile) || FileUtils.GetFileAge(offlineFile) > TimeSpan.FromHours(cacheHours))
            {
                try
                {
                    FileUtils.CreateDirectoryForFile(offlineFile);

                    // Writing to a side file first leaves the previous offlineFile untouched if
                    // the transfer fails or is cancelled part way.
                    var tempFile = offlineFile + ".tmp";
                    // A .tmp left by an earlier failed run must be removed, because
                    // FileMode.CreateNew below throws when the file exists.
                    if (File.Exists(tempFile))
                    {
                        File.Delete(tempFile);
                    }

                    await using (var contentStream = await this.HttpClient.GetStreamAsync(onlineFile, token).ConfigureAwait(false))
                    await using (var fs = new FileStream(tempFile, FileMode.CreateNew))
                    {
                        await contentStream.CopyToAsync(fs, token).ConfigureAwait(false);
                    }

                    if (File.Exists(tempFile))
                    {
                        if (File.Exists(offlineFile))
                        {
                            File.Delete(offlineFile);
                        }
                        File.Move(tempFile, offlineFile);
                        logger.LogInformation("Updated from online: {filename}", offlineFile);
                    }

                    result = true;
                }
                catch (Exception ex)
                {
                    // Network errors, non-success status codes, cancellation and file errors all
                    // end here, so callers only ever see false.
                    logger.LogError(ex, "DownloadToDisk-unable to download: {filename}", onlineFile);
                }
            }

            return result;
        }

        /// <summary>
        /// Blocking counterpart of DownloadToDiskAsync with the same cache check, temp-file swap
        /// and return rules; it builds an explicit GET so the status can be checked before anything
        /// is written.
        /// </summary>
        public bool DownloadToDisk(ILogger logger, string onlineFile, string offlineFile, CancellationToken cancellationToken, int cacheHours = 24)
        {
            var result = false;

            if (!File.Exists(offlineFile) || FileUtils.GetFileAge(offlineFile) > TimeSpan.FromHours(cacheHours))
            {
                try
                {
                    FileUtils.CreateDirectoryForFile(offlineFile);

                    var tempFile = offlineFile + ".tmp";
                    if (File.Exists(tempFile))
                    {
                        File.Delete(tempFile);
                    }

                    using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, onlineFile))
                    {
                        request.Headers.UserAgent.ParseAdd(DefaultUserAgent);

                        // Send the request and ensure it's successful
                        using (HttpResponseMessage response = this.HttpClient.Send(request))
                        {
                            response.EnsureSuccessStatusCode();

                            // Open a FileStream to write the file to disk
                            using (FileStream fileStream = new FileStream(tempFile, FileMode.CreateNew))
                            {
                                response.Content.CopyTo(fileStream, null, cancellationToken);
                            }


                        }
                    }

                    if (File.Exists(tempFile))
                    {
                        if (File.Exists(offlineFile))
                        {
                            File.Delete(offlineFile);
                        }
                        File.Move(tempFile, offlineFile);
                        logger.LogInformation("Updated from online: {filename}", offlineFile);
                    }

                    result = true;
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "DownloadToDisk-unable to download: {filename}", onlineFile);
                }
            }

            return result;
        }

        public static string? UrlCombine(string? url1, string? url2)
        {
            if (string.IsNullOrEmpty(url1))
            {
                return url2;
            }
            else if (string.IsNullOrEmpty(url2))
            {
                return url1;
            }

            url1 = url1.TrimEnd('/', '\\');
            url2 = url2.TrimStart('/', '\\');

            return url1 + "/" + url2;
        }

        /// <summary>
        /// Joins url2 and url3 first, then passes that with url1 to the two-argument overload; an
        /// empty middle or last segment is dropped. Example: "h", "x/", "/y" becomes "h/x/y".
        /// </summary>
        public static string? UrlCombine(string? url1, string? url2, string? url3)
        {
            if (string.IsNullOrEmpty(url2))
            {
                return UrlCombine(url1, url3);
            }
            else if (string.IsNullOrEmpty(url3))
            {
                return UrlCombine(url1, url2);
            }

            url2 = url2.TrimEnd('/', '\\');
            url3 = url3.TrimStart('/', '\\');

            return UrlCombine(url1, url2 + "/" + url3);
        }
    }
}
