using System;

namespace ZenriVel.DotNetShared.Timecode
{
    /// <summary>
    /// A SMPTE time code: hours, minutes, seconds and frames counted at a frame rate.
    /// </summary>
    public readonly record struct TimeCode
    {
        /// <exception cref="FormatException">A field is out of range for the rate.</exception>
        public TimeCode(int hours, int minutes, int seconds, int frames, SmpteFrameRate frameRate)
        {
            var framesPerSecond = frameRate switch
            {
                SmpteFrameRate.Smpte24 => 24,
                SmpteFrameRate.Smpte25 => 25,
                _ => 30
            };
            // Drop frame skips frame numbers 0 and 1 at the start of each minute, except every tenth minute.
            var skipped = frameRate == SmpteFrameRate.Smpte2997Drop && seconds == 0 && frames < 2 && minutes % 10 != 0;
            if (hours is < 0 or > 23 || minutes is < 0 or > 59 || seconds is < 0 or > 59 || frames < 0 || frames >= framesPerSecond || skipped)
                throw new FormatException($"{hours:00}:{minutes:00}:{seconds:00}:{frames:00} is not a time code at {frameRate}");

            Hours = hours;
            Minutes = minutes;
            Seconds = seconds;
            Frames = frames;
            FrameRate = frameRate;
        }

        public int Hours { get; }

        public int Minutes { get; }

        public int Seconds { get; }

        public int Frames { get; }

        public SmpteFrameRate FrameRate { get; }

        public override string ToString() => $"{Hours:00}:{Minutes:00}:{Seconds:00}:{Frames:00}";
    }
}
