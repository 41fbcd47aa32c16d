using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenriVel.DotNetShared.Shows
{
	/// <summary>
	/// Represents a group of triggered sequences that can have specific associations.
	/// This class allows for configuration of how sequences within a group are triggered
	/// and played, including independence, interruptibility, and musical interaction.
	/// </summary>
	public class InteractiveGroup
	{
		/// <summary>
		/// Type name constant for a non-independent, non-interruptible group.
		/// This configuration means only one sequence from this group can play at any time
		/// and triggers will be ignored if another sequence is already playing.
		/// </summary>
		public const string TypeNonindependentNoninterruptible = "Jukebox";

		/// <summary>
		/// Type name constant for a non-independent, interruptible group.
		/// This configuration means only one sequence from this group can play at any time.
		/// A new trigger will stop any currently playing sequence from this group.
		/// </summary>
		public const string TypeNonindependentInterruptible = "Soundboard";

		/// <summary>
		/// Type name constant for an independent, interruptible group.
		/// This configuration allows multiple sequences from this group to play simultaneously.
		/// Typically used for animation sequences only.
		/// </summary>
		public const string TypeIndependentInterruptible = "Magic Toy";

		/// <summary>
		/// Description for the non-independent, non-interruptible group type.
		/// </summary>
		public const string TypeDescNonindependentNoninterruptible =
			"Only one sequence from this group can be playing at any given time.  "
			+ "If a unit/circuit from this group is triggered, but a sequence from this group is already playing, the trigger will be ignored.\r\n\r\n"
			+ "If a unit/circuit in this group is associated with more than one sequence, then every time it is triggered, "
			+ "the next such sequence will be played, in a round-robin fashion (unless it is ignored because a sequence from this group is already playing).";

		/// <summary>
		/// Description for the non-independent, interruptible group type.
		/// </summary>
		public const string TypeDescNonindependentInterruptible =
			"Only one sequence from this group can be playing at any given time.  If a unit/circuit from this group is triggered, "
			+ "but a sequence from this group is already playing, the playing sequence will immediately stop, "
			+ "and the sequence associated with the triggered unit/circuit will be played.\r\n\r\n"
			+ "If a unit/circuit in this group is associated with more than once sequence, then every time it is triggered, "
			+ "the next such sequence will be played, in a round-robin fashion.";

		/// <summary>
		/// Description for the independent, interruptible group type.
		/// </summary>
		public const string TypeDescIndependentInterruptible =
			"Any unit/circuit in this group can be associated with any number of sequences, all of which will play simultaneously whenever that Unit/circuit is triggered.  "
			+ "If any sequences from this group were already playing, they will immediately stop.\r\n\r\n"
			+ "Only animation sequences can be used in this group - musical sequences cannot be used.";

		/// <summary>
		/// Callers only see this list through the read-only TriggeredSequences view. It is changed
		/// only by the Add, Delete, Clear, CopyFrom and FromText methods.
		/// </summary>
		private readonly List<TriggeredSequences> triggeredSequences = new();
		/// <summary>
		/// These backing fields let the flag setters refresh TypeName and TypeDesc. Code that
		/// writes the fields directly must call SetTypeName itself.
		/// </summary>
		private bool independent;
		private bool interruptible;

		/// <summary>
		/// Initializes a new instance of the <see cref="InteractiveGroup"/> class
		/// with default property values.
		/// Defaults to a non-independent, non-interruptible group that allows
		/// musical sequences and should turn off lights at the end.
		/// </summary>
		public InteractiveGroup()
		{
			// This is a read-only wrapper over the same list, so it reflects later changes. It is
			// set once and never replaced.
			this.TriggeredSequences = this.triggeredSequences.AsReadOnly();

			// Property Defaults
			this.TypeName = string.Empty;
			// This empty value is overwritten by the SetTypeName call below; with both flags
			// false, that gives "Jukebox" and its description.
			this.TypeDesc = string.Empty;
			// The fields are assigned instead of the properties, so that the type is worked out
			// once at the end rather than on each assignment.
			this.interruptible = false;
			this.independent = false;
			this.MusicalAllowed = true;
			this.Name = string.Empty;
			this.Description = string.Empty;
			// A new group turns the lights off at the end unless told otherwise; FromText keeps
			// this default when the text has no field 7.
			this.LightsOffAtEnd = true;

			// Set default TypeName based on properties
			this.SetTypeName();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InteractiveGroup"/> class
		/// by deserializing its properties from a text string.
		/// </summary>
		/// <param name="text">The text string containing serialized interactive group data.</param>
		public InteractiveGroup(string text)
			: this() => this.FromText(text);

		/// <summary>
		/// Initializes a new instance of the <see cref="InteractiveGroup"/> class
		/// by copying properties from an existing instance.
		/// </summary>
		/// <param name="other">The <see cref="InteractiveGroup"/> instance to copy properties from.</param>
		public InteractiveGroup(InteractiveGroup other)
			: this() => this.CopyFrom(other);

		/// <summary>
		/// Gets or sets the name of this interactive group.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets a descriptive text about this interactive group.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Gets the user-friendly type name string ("Jukebox", etc.) describing the type of group,
		/// based on its Independent and Interruptible flags.
		/// </summary>
		public string TypeName { get; private set; }

		/// <summary>
		/// Gets a descriptive string for the type of group.
		/// </summary>
		public string TypeDesc { get; private set; }

		/// <summary>
		/// Gets or sets a value indicating whether sequences from this group are allowed to contain
		/// musical content.
		/// </summary>
		public bool MusicalAllowed { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the lights should turn off
		/// after a sequence from this group finishes playing.
		/// </summary>
		public bool LightsOffAtEnd { get; set; }

		/// <summary>
		/// Gets a read-only list of <see cref="Shows.TriggeredSequences"/> objects,
		/// each mapping a unit/circuit to a set of sequences.
		/// </summary>
		public IReadOnlyList<TriggeredSequences> TriggeredSequences { get; }

		/// <summary>
		/// Gets the total count of sequences across all Triggered Sequences in this group.
		/// </summary>
		public int TotalSequenceCount
			=> this.TriggeredSequences.Sum(ts => ts.Sequences.Count);

		/// <summary>
		/// Gets or sets a value indicating whether more than one sequence
		/// from this interactive group can be playing at the same time.
		/// Setting this property updates the <see cref="TypeName"/> and
		/// <see cref="TypeDesc"/> properties.
		/// </summary>
		public bool Independent
		{
			get => this.independent;
			set
			{
				this.independent = value;
				// Every assignment, even of an unchanged value, recalculates TypeName and
				// TypeDesc.
				this.SetTypeName();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether new sequences can be triggered
		/// while another sequence from the group is playing.
		/// Setting this property updates the <see cref="TypeName"/> and <see cref="TypeDesc"/> properties.
		/// </summary>
		public bool Interruptible
		{
			get => this.interruptible;
			set
			{
				this.interruptible = value;
				// Every assignment recalculates TypeName and TypeDesc, so the type always matches
				// both flags.
				this.SetTypeName();
			}
		}

		/// <summary>
		/// Copies all relevant property values and triggered sequences mapping from another
		/// <see cref="InteractiveGroup"/> instance to this one, overwriting existing values.
		/// </summary>
		/// <param name="other">The <see cref="InteractiveGroup"/> instance to copy from.</param>
		public void CopyFrom(InteractiveGroup other)
		{
			// A null other throws NullReferenceException here, before anything has been changed.
			this.Name = other.Name;
			this.Description = other.Description;
			// Fields are written directly, then SetTypeName runs once after both flags are copied.
			this.independent = other.Independent;
			this.interruptible = other.Interruptible;
			this.MusicalAllowed = other.MusicalAllowed;
			this.LightsOffAtEnd = other.LightsOffAtEnd;
			this.SetTypeName();
			// Existing entries are replaced, not merged. Each copied entry is a new
			// TriggeredSequences object, so the two groups do not share entries.
			this.triggeredSequences.Clear();
			foreach (var ts in other.TriggeredSequences)
			{
				var newTs = new TriggeredSequences();
				newTs.CopyFrom(ts);
				this.triggeredSequences.Add(newTs);
			}
		}

		/// <summary>
		/// Clears all <see cref="Shows.TriggeredSequences"/> objects from this group's collection.
		/// </summary>
		public void ClearTriggeredSequences()
			=> this.triggeredSequences.Clear();

		/// <summary>
		/// Adds a new <see cref="Shows.TriggeredSequences"/> object to this group's collection.
		/// </summary>
		/// <param name="ts">The <see cref="Shows.TriggeredSequences"/> object to add.</param>
		public void AddTriggeredSequences(TriggeredSequences ts)
			=> this.triggeredSequences.Add(ts);

		/// <summary>
		/// Deletes the <see cref="Shows.TriggeredSequences"/> object at the specified index
		/// from this group's collection.
		/// </summary>
		/// <param name="index">The zero-based index of the object to delete.</param>
		public void DeleteTriggeredSequence(int index)
			=> this.triggeredSequences.RemoveAt(index);

		/// <summary>
		/// Serializes this <see cref="InteractiveGroup"/> into a text string.
		/// </summary>
		/// <returns>A CSV-like string representing the object's properties.</returns>
		public string ToText()
		{
			// The positions make up the format, and FromText reads by index: 0 count, 1
			// Description, 2 Independent, 3 Interruptible, 4 MusicalAllowed, 5 Name, 6 nested
			// sequence list, 7 LightsOffAtEnd. Any new field must go at the end so that seven- and
			// eight-field text still parses.
			string[] fields =
			[
				Serialize.LongToText(this.TriggeredSequences.Count),
				Serialize.StringToText(this.Description),
				Serialize.BooleanToText(this.Independent),
				Serialize.BooleanToText(this.Interruptible),
				Serialize.BooleanToText(this.MusicalAllowed),
				Serialize.StringToText(this.Name),
				this.triggeredSequences.Count > 0 ? Serialize.ListToText(this.triggeredSequences.Select(trigSeq => trigSeq.ToText())) :
					string.Empty,
				Serialize.BooleanToText(this.LightsOffAtEnd)
			];
			// The nested triggered-sequence list is a single element of this outer list.
			return Serialize.ListToText(fields);
		}

		/// <summary>
		/// Deserializes this <see cref="InteractiveGroup"/> from a text string,
		/// populating its properties. Throws a <see cref="FormatException"/> if the text format is unexpected.
		/// </summary>
		/// <param name="text">The text string containing serialized interactive group data.</param>
		/// <exception cref="FormatException">
		/// Thrown if the text string does not contain the expected number of fields.
		/// </exception>
		public void FromText(string text)
		{
			var bits = Serialize.ListFromText(text);
			// Text with seven fields is accepted; LightsOffAtEnd then keeps its current value,
			// which is true on a new object.
			if (bits.Count < 7)
			{
				throw new FormatException("Unexpected number of fields in serialized interactive group: " + bits.Count);
			}

			// Bits 0 (the number of triggered sequences) is not used - it's just to let some other
			// decoding mechanism know how may fields one might expect are with the given serialized string.
			this.Description = Serialize.StringFromText(bits[1]);
			// Properties are used here, not fields, so TypeName and TypeDesc are recalculated
			// after each flag is set.
			this.Independent = Serialize.BooleanFromText(bits[2]);
			this.Interruptible = Serialize.BooleanFromText(bits[3]);
			this.MusicalAllowed = Serialize.BooleanFromText(bits[4]);
			this.Name = Serialize.StringFromText(bits[5]);

			// Fields above are already overwritten if a later parse throws, which leaves the
			// object partly updated.
			this.triggeredSequences.Clear();
			// The count in field 0 is not checked against the number of entries read here.
			foreach (var csv in Serialize.ListFromText(bits[6]))
			{
				var trigSeq = new TriggeredSequences();
				trigSeq.FromText(csv);
				this.triggeredSequences.Add(trigSeq);
			}

			if (bits.Count > 7)
			{
				this.LightsOffAtEnd = Serialize.BooleanFromText(bits[7]);
			}
		}

		/// <summary>
		///  Sets the 'TypeName' and 'TypeDesc' properties according to the values
		///  of the 'Independent' and 'Interruptible' control properties.
		/// </summary>
		private void SetTypeName()
		{
			// This is the starting value. Independent true with Interruptible false matches none
			// of the cases below: TypeName stays "Interactive Group" and TypeDesc keeps its
			// previous value, which is empty on a new object.
			this.TypeName = "Interactive Group";
			if (this.Independent && this.Interruptible)
			{
				this.TypeName = TypeIndependentInterruptible;
				this.TypeDesc = TypeDescIndependentInterruptible;
			}

			if (!this.Independent && this.Interruptible)
			{
				this.TypeName = TypeNonindependentInterruptible;
				this.TypeDesc = TypeDescNonindependentInterruptible;
			}

			if (!this.Independent && !this.Interruptible)
			{
				this.TypeName = TypeNonindependentNoninterruptible;
				this.TypeDesc = TypeDescNonindependentNoninterruptible;
			}
		}
	}
}
