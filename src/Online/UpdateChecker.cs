/*
 * Looks for a newer release in a release-announcement feed and exposes the newest one found
 * through change-notifying properties. CheckAsync starts from whichever is higher of the running
 * version and the last update already shown. It then scans each item of the downloaded XML for a
 * link and a title naming a three-part version. Only versions with the baseline's major number and
 * a higher minor or revision count. Each hit raises the baseline, so the properties end on the
 * highest such version in the feed, whatever the item order.
 */
using System.Text.RegularExpressions;
using System.Xml;
using System.ComponentModel;

using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared.Online;

public partial class UpdateChecker : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    private readonly ILogger logger = Global.LogFactory.CreateLogger<UpdateChecker>();

    private bool foundUpdate;

    private string updateDescription = string.Empty;

    private string updateUrl = string.Empty;

    private string updateVersion = string.Empty;

    /// <summary>
    /// Only CheckAsync sets these, and it never clears them, so a later check with no newer release
    /// keeps the previous values.
    /// </summary>
    public bool FoundUpdate
    {
        get { return foundUpdate; }
        private set { SetField(ref foundUpdate, value); }
    }

    public string UpdateDescription
    {
        get { return updateDescription; }
        private set { SetField(ref updateDescription, value); }
    }

    public string UpdateUrl
    {
        get { return updateUrl; }
        private set { SetField(ref updateUrl, value); }
    }

    public string UpdateVersion
    {
        get { return updateVersion; }
        private set { SetField(ref updateVersion, value); }
    }

    public async Task CheckAsync(string releaseAnnouncementsUrl, Version currentVersion, string lastUpdateDisplayed, CancellationToken token)
    {
        // The Build part of Version serves as the third, revision number.
        int latestMajor = currentVersion.Major;
        int latestMinor = currentVersion.Minor;
        int latestRevision = currentVersion.Build;

        // Versions are compared part by part. Running 6.2.4 with 6.3.0 last shown gives a baseline
        // of 6.3.0, while 6.1.9 last shown leaves 6.2.4. An unparseable lastUpdateDisplayed leaves
        // the running version as the baseline.
        if (TextUtils.TryParseVersion(lastUpdateDisplayed, out int lastMajor, out int lastMinor, out int lastRevision))
        {
            if (lastMajor > latestMajor)
            {
                latestMajor = lastMajor;
                latestMinor = lastMinor;
                latestRevision = lastRevision;
            }
            else if (lastMajor == latestMajor)
            {
                if (lastMinor > latestMinor)
                {
                    latestMinor = lastMinor;
                    latestRevision = lastRevision;
                }
                else if (lastMinor == latestMinor)
                {
                    if (lastRevision > latestRevision)
                    {
                        latestRevision = lastRevision;
                    }
                }
            }
        }

        // A missing URL ends the check without the completion log.
        if (string.IsNullOrEmpty(releaseAnnouncementsUrl))
        {
            logger.LogWarning("CheckAsync failed - no link");
            return;
        }
        try
        {
            string xmlData = await OnlineClient.Instance.DownloadStringAsync(releaseAnnouncementsUrl, token);
            if (string.IsNullOrEmpty(xmlData))
            {
                logger.LogWarning("CheckAsync failed - no data");
                return;
            }
            var eachSoftwareRelease = SoftwareReleaseSubjectLineRegex();
            using var reader = XmlReader.Create(new StringReader(xmlData));
            // Each item is read through its own subtree reader, so the title and link lookups stay
            // within that item.
            while (reader.ReadToFollowing("item"))
            {
                string? title = null;
                string? link = null;

                using var subReader = reader.ReadSubtree();
                while (!subReader.EOF)
                {
                    if (subReader.IsStartElement())
                    {
                        switch (subReader.Name)
                        {
                            case "title":
                                // ReadElementContentAsString moves past the element itself, so no
                                // extra Read is needed in these cases.
                                title = subReader.ReadElementContentAsString();
                                break;
                            case "link":
                                link = subReader.ReadElementContentAsString();
                                break;
                            default:
                                subReader.Read(); // step past current element
                                break;
                        }
                    }
                    else
                    {
                        subReader.Read(); // skip over non-element nodes
                    }
                }

                // Items lacking a title or a link, or whose title does not match the pattern, are
                // skipped.
                if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(link))
                {
                    continue;
                }

                var match = eachSoftwareRelease.Match(title);
                if (!match.Success)
                {
                    continue;
                }

                string version = match.Groups[1].Value;
                // A different major version is ignored, e.g. 7.0.0 against a 6.x baseline.
                if (TextUtils.TryParseVersion(version, out int pubMajor, out int pubMinor, out int pubRevision) && pubMajor == latestMajor)
                {
                    logger.LogDebug("Software update: {title}", title);
                    // With a baseline of 6.3.0, both 6.3.1 and 6.4.0 qualify, but 6.3.0 and 6.2.9
                    // do not.
                    if ((pubMinor > latestMinor) ||
                        (pubMinor == latestMinor && pubRevision > latestRevision))
                    {
                        latestMinor = pubMinor;
                        latestRevision = pubRevision;
                        FoundUpdate = true;
                        UpdateDescription = title;
                        UpdateUrl = link;
                        UpdateVersion = version;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Download and XML errors are only logged as warnings; properties already set by
            // earlier items stay set.
            logger.LogWarning("{0}: unable to retrieve {1}\n{2}", nameof(CheckAsync), releaseAnnouncementsUrl, ex);
        }

        logger.LogInformation("CheckAsync completed");
    }

    /// <summary>
    /// Matches case-insensitively; group 1 captures the dotted three-number version that follows
    /// "version".
    /// </summary>
    [GeneratedRegex(@"Light-O-Rama\s+version\s+(\d+\.\d+\.\d+)\s+released", RegexOptions.IgnoreCase, "en-US")]
    private static partial Regex SoftwareReleaseSubjectLineRegex();

    protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Assigns the value and raises PropertyChanged only when it differs under the default equality
    /// comparer, and returns whether it did. CallerMemberName supplies the calling property's name.
    /// </summary>
    protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
