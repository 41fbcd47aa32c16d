/*
 * Holds optional play settings; each value stays null unless set in an object initializer.
 */
using System;

namespace ZenriVel.DotNetShared
{
    public sealed class MediaPlayArgs
    {
        private readonly TimeSpan? _startTime;
        private readonly double? _speedRatio;

        public TimeSpan? StartTime
        {
            get => _startTime;
            init => _startTime = value;
        }

        public double? SpeedRatio
        {
            get => _speedRatio;
            init => _speedRatio = value;
        }
    }
}
