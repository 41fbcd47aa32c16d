/*
 * Holds a trigger and the ordered sequence filenames tied to it, plus a round-robin position for
 * stepping through them at run time. The list is private and exposed only through a read-only
 * view, so every change goes through the mutator methods.
 */
using System.Collections.Generic;
namespace ZenriVel.DotNetShared.Shows {
	public class TriggeredSequences {
		private readonly List<string> sequences = new();

		public TriggeredSequences() {
			// The read-only view wraps the live list, so it reflects every later change without
			// being rebuilt.
			this.Sequences = this.sequences.AsReadOnly();
			this.Trigger = new Trigger(0, 1, 1);
		}

		public TriggeredSequences(Trigger trigger, IEnumerable<string> sequences) : this() {
			this.Trigger = trigger;
			this.SetSequences(sequences);
		}

		public Trigger Trigger { get; private set; }

		public IReadOnlyList<string> Sequences { get; }

		public int RoundRobinIndex { get; private set; } // runtime bookkeeping only -- do not persist

		public void AddSequence(string filename) {
			this.sequences.Add(filename);
		}

		public void BumpRoundRobinIndex() {
			this.RoundRobinIndex++;
			// With three sequences the index runs 0, 1, 2, 0; with an empty list it resets to 0 on
			// every call.
			if (this.RoundRobinIndex >= this.sequences.Count || this.RoundRobinIndex < 0) {
				this.RoundRobinIndex = 0;
			}
		}

		public void ClearSequences() {
			this.sequences.Clear();
		}

		public void CopyFrom(TriggeredSequences other) {
			this.Trigger = new Trigger(other.Trigger);
			this.SetSequences(other.Sequences);
		}

		public void SetSequence(int index, string filename) {
			this.sequences[index] = filename;
		}

		public void SetSequences(IEnumerable<string> filenames) {
			this.ClearSequences();
			this.sequences.AddRange(filenames);
		}

		#region ==== Persistence ==============================================

		public string ToText() {
			List<string> elements = new() {
				Global.RALLEREXPath.FilepathToText(this.sequences[0], PathIds.Sequences),
				this.Trigger.ToText()
			};
			for (int ndx = 1; ndx < this.sequences.Count; ndx++) {
				elements.Add(Global.RALLEREXPath.FilepathToText(this.sequences[ndx], PathIds.Sequences));
			}

			return Serialize.ListToText(elements);
		}

		public void FromText(string text) {
			List<string> elements = Serialize.ListFromText(text);
			if (elements.Count < 2) {
				throw new System.FormatException("Unexpected number of fields in serialized triggered sequences: " +
				                                 elements.Count);
			}

			// Entries are appended to whatever the list already holds, so only a fresh or cleared
			// instance ends up with a list matching the text.
			this.sequences.Add(Global.RALLEREXPath.FilepathFromText(elements[0], PathIds.Sequences));
			this.Trigger = Trigger.FromText(elements[1]);
			for (int ndx = 2; ndx < elements.Count; ndx++) {
				this.sequences.Add(Global.RALLEREXPath.FilepathFromText(elements[ndx], PathIds.Sequences));
			}
		}

		#endregion
	}
}
