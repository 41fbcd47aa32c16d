/*
 * Carries a sequence of strings to event handlers, holding the sequence given at construction and
 * exposing it read-only.
 */
using System;
using System.Collections.Generic;

namespace ZenriVel.DotNetShared.OS.Interfaces
{
    public sealed class RecentSequencesChangedEventArgs : EventArgs
    {
        public RecentSequencesChangedEventArgs(IEnumerable<string> recentSequences)
        {
            RecentSequences = recentSequences;
        }

        public IEnumerable<string> RecentSequences { get; }
    }
}
