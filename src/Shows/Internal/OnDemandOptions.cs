using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZenriVel.DotNetShared.Shows.Internal
{
    /// <summary>
    /// Remembers the on-demand settings last used for a show; the migrator sets only the startup
    /// type.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal sealed class OnDemandOptions
    {
        /// <summary>
        /// Gets or sets the last stored time when the show should be started.
        /// </summary>
        public TimeSpan? StartTime { get; set; }

        /// <summary>
        /// Gets or sets the last stored time when the show should be stopped.
        /// </summary>
        public TimeSpan? EndTime { get; set; }

        /// <summary>
        /// Gets or sets the type of schedule
        /// </summary>
        public OnDemandStartupType StartupType { get; set; }

        /// <summary>
        /// General storage for when the schema changes across versions
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, JsonElement>? ExtensionData { get; set; }
    }
}
