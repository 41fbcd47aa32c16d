using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZenriVel.DotNetShared.Shows.Internal
{
    /// <summary>
    /// Schedule settings that are a lot like <see cref="Schedule"/> but using JSON format instead of text format
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal sealed class ShowScheduleSettings
    {
        /// <summary>
        /// A list of shows that can be scheduled or considered on-demand 
        /// </summary>
        public List<Show> Shows { get; set; } = new List<Show>();

        /// <summary>
        /// General storage for when the schema changes across versions
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, JsonElement>? ExtensionData { get; set; }
    }
}
