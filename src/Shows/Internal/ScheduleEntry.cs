using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZenriVel.DotNetShared.Shows.Internal
{
    /// <summary>
    /// <para>
    /// Represents a schedule entry, whether that's applicable when scheduling a show,
    /// or in the legacy Calendar page.
    /// </para>
    /// <para>
    /// When no date is provided, the schedule entry is <em>always</em> applicable to the show (no set start or end date),
    /// like an entry of the legacy "Weekly Schedule" page.
    /// </para>
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal sealed class ScheduleEntry
    {
        /// <summary>
        /// Gets the unique identifier of the schedule entry
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// <para>
        /// Gets the start date (inclusive) of when a show should follow this entry's schedule timings.
        /// </para>
        /// <para>
        /// When the value is <see langword="null"/>, the show is scheduled every day
        /// </para>
        /// </summary>
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// <para>
        /// Gets the end date (inclusive) of when a show should follow this entry's schedule timings.
        /// </para>
        /// <para>
        /// When the value is <see langword="null"/>, the show is scheduled every day
        /// </para>
        /// </summary>
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Defines how the start date/time is viewed for this entry.
        /// </summary>
        public ScheduleTimeType StartTimeType { get; set; }

        /// <summary>
        /// Defines a time offset for the start of this entry.
        /// </summary>
        public TimeSpan StartTimeOffset { get; set; }

        /// <summary>
        /// Gets the time of day when the show should start.
        /// </summary>
        public TimeSpan StartTime { get; set; }

        /// <summary>
        /// Defines how the end date/time is viewed for this entry.
        /// </summary>
        public ScheduleTimeType EndTimeType { get; set; }

        /// <summary>
        /// Defines a time offset for the end of this entry.
        /// </summary>
        public TimeSpan EndTimeOffset { get; set; }

        /// <summary>
        /// Gets the time of day when the show should end.
        /// </summary>
        public TimeSpan EndTime { get; set; }

        /// <summary>
        /// Should sunday be scheduled or not
        /// </summary>
        public bool Sunday { get; set; }

        /// <summary>
        /// Should monday be scheduled or not
        /// </summary>
        public bool Monday { get; set; }

        /// <summary>
        /// Should tuesday be scheduled or not
        /// </summary>
        public bool Tuesday { get; set; }

        /// <summary>
        /// Should wednesday be scheduled or not
        /// </summary>
        public bool Wednesday { get; set; }

        /// <summary>
        /// Should thursday be scheduled or not
        /// </summary>
        public bool Thursday { get; set; }

        /// <summary>
        /// Should friday be scheduled or not
        /// </summary>
        public bool Friday { get; set; }

        /// <summary>
        /// Should saturday be scheduled or not
        /// </summary>
        public bool Saturday { get; set; }

        /// <summary>
        /// General storage for when the schema changes across versions
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, JsonElement>? ExtensionData { get; set; }
    }

}
