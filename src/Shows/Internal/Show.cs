using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZenriVel.DotNetShared.Shows.Internal
{
    /// <summary>
    /// One playable show in the JSON settings; unknown properties are kept in the extension data so
    /// they survive a load and save.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal sealed class Show
    {
        /// <summary>
        /// Gets or sets the unique id of the show
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the display name of the show (may not be the file name)
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the path to the show file
        /// </summary>
        public string Filepath { get; set; } = string.Empty;

        /// <summary>
        /// Whether the show is available to be scheduled/selected at any time
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets the last known time the external show file was modified
        /// </summary>
        public DateTime LastModified { get; set; }

        /// <summary>
        /// General storage for when the schema changes across versions
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, JsonElement>? ExtensionData { get; set; }

        /// <summary>
        /// Gets or sets multiple schedule entries for a show. The priority of the schedule entries are in order of list
        /// </summary>
        public List<ScheduleEntry> ScheduleEntries { get; set; } = new List<ScheduleEntry>();

        /// <summary>
        /// Gets or sets the options for the last time the show was overridden using on-demand scheduling
        /// </summary>
        public OnDemandOptions LastOnDemandOptions { get; set; } = new OnDemandOptions();
    }

}
