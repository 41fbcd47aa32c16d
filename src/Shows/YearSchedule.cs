using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZenriVel.DotNetShared.Shows
{
    /// <summary>
    /// Holds one legacy schedule per date; each date can be added only once.
    /// </summary>
    public class YearSchedule
    {
        /// <summary>The dictionary that contains the <see cref="Schedule" />s for each <see cref="Date" /></summary>
        private readonly Dictionary<Date, Schedule> scheduleList = new Dictionary<Date, Schedule>();

        /// <summary>Determines whether this instance has been modified since it has been loaded or saved</summary>
        public bool Modified { get; set; }

        /// <summary>Returns the dates that have a <see cref="Schedule" /></summary>
        public IEnumerable<Date> Keys => scheduleList.Keys;

        /// <summary>Loads the <see cref="YearSchedule" /> from a file</summary>
        /// <param name="filename">The name of the file that contains the year schedule</param>
        /// <returns>The <see cref="YearSchedule" /> of the file</returns>
        public static YearSchedule Load(string? filename)
        {
            // A missing or nonexistent file gives an empty schedule rather than an error.
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
                return new YearSchedule();

            var text = File.ReadAllText(filename);
            return FromText(text);
        }

        /// <summary>Converts a list of text lines to a <see cref="YearSchedule" /></summary>
        /// <param name="text">A list of lines of <see cref="YearSchedule" /> data</param>
        /// <returns>A <see cref="YearSchedule" /> created from the text</returns>
        public static YearSchedule FromText(string text)
        {
            var yearSchedule = new YearSchedule();
            var records = Serialize.ListFromText(text);
            foreach (var record in records)
            {
                var fields = Serialize.ListFromText(record);
                // Each record must hold exactly a date and its schedule; anything else aborts the
                // whole load.
                if (fields.Count != 2)
                    throw new FormatException("Unexpected number of fields in serialized calendar: " + fields.Count);

                var date = new Date(fields[0]);
                var schedule = Schedule.FromText(fields[1]);
                yearSchedule.AddSchedule(date, schedule);
            }

            return yearSchedule;
        }

        public void Save(string filename)
        {
            File.WriteAllText(filename, ToText());
            Modified = false;
        }

        public string ToText()
        {
            var records = new List<string>();

            foreach (var kv in scheduleList)
            {
                var fields = new[] { kv.Key.ToText(), kv.Value.ToText() };
                records.Add(Serialize.ListToText(fields));
            }

            // An empty schedule saves as an empty string rather than an empty serialized list.
            return records.Count > 0 ? Serialize.ListToText(records) : string.Empty;
        }

        public void AddSchedule(Date date, Schedule schedule)
        {
            if (schedule == null) throw new ArgumentNullException("schedule");
            // Duplicate dates are rejected, so a file listing the same date twice fails to load.
            if (scheduleList.ContainsKey(date))
                throw new InvalidOperationException($"A schedule for the date already exists ({date})");
            scheduleList.Add(date, schedule);
        }

        public Schedule? GetSchedule(Date date)
        {
            if (scheduleList.TryGetValue(date, out var s))
                return s;
            return null;
        }

        public Schedule GetOrAddSchedule(Date date)
        {
            var s = GetSchedule(date);
            if (s == null)
            {
                s = new Schedule();
                AddSchedule(date, s);
            }
            return s;
        }

    }
}
