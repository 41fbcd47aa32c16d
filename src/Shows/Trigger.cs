/*
 * Identifies an input by network, unit and input number, with an optional user-given name, and
 * serializes it as a four-field list. Equality covers the three address parts plus Name, while
 * HasSamePhysicalAddress compares the address alone.
 */
using System;
using System.Collections.Generic;
namespace ZenriVel.DotNetShared.Shows {
	public class Trigger : IEquatable<Trigger> {
		public static Trigger Default() {
			return new Trigger(0, 1, 1);
		}

		public Trigger(byte network, byte unitId, short inputNumber, string name = null) {
			this.Network = network;
			this.UnitId = unitId;
			this.InputNumber = inputNumber;
			this.Name = name ?? string.Empty;
			// Description falls back to a generated label when name is null or whitespace. Name
			// keeps the given text, or an empty string for null, so a whitespace-only name still
			// takes part in equality.
			this.Description = string.IsNullOrWhiteSpace(name) ? Trigger.BuildDefaultTriggerName(network, unitId, inputNumber) : name;
		}

		/// <summary>
		/// Passing Name rather than Description makes the copy rebuild its own Description by the
		/// same rule.
		/// </summary>
		public Trigger(Trigger other) : this(other.Network, other.UnitId, other.InputNumber, other.Name) { }

		public byte Network { get; } = 0;

		public byte UnitId { get; }

		public short InputNumber { get; }

		public string Name { get; }

		public string Description { get; }

		public static string BuildDefaultTriggerName(byte network, byte unitId, short inputNumber) {
			string net = NetworkPreferences.Instance.GetRallerexNetName(network);
			string unit = NetworkPreferences.UnitNameRALLEREX(true, unitId);
			// For example, input 3 yields text that ends in ", Input 3" after the network and unit
			// labels.
			return $"{net}, {unit}, Input {inputNumber}";
		}

		public static Trigger FromText(string text) {
			List<string> elements = Shows.Serialize.ListFromText(text);
			// Field order is input, name, unit, network, matching ToText. A list with fewer than
			// four fields makes the indexer throw.
			short input = (short)Shows.Serialize.LongFromText(elements[0]);
			string name = Shows.Serialize.StringFromText(elements[1]);
			byte unit = (byte)Shows.Serialize.LongFromText(elements[2]);
			byte network = (byte)Shows.Serialize.LongFromText(elements[3]);
			return new Trigger(network, unit, input, name);
		}

		public string ToText() {
			List<string> subElements = new() {
				Shows.Serialize.LongToText(this.InputNumber),
				Shows.Serialize.StringToText(this.Name),
				Shows.Serialize.LongToText(this.UnitId),
				Shows.Serialize.LongToText(this.Network)
			};
			return Shows.Serialize.ListToText(subElements);
		}

		public bool HasSamePhysicalAddress(Trigger? other) {
			if (other == null) {
				return false;
			}

			return (this.Network == other.Network) && (this.UnitId == other.UnitId) &&
			       (this.InputNumber == other.InputNumber);
		}

		public bool Equals(Trigger? other) {
			if (other == null) {
				return false;
			}

			// This comparison is reference identity, because Trigger defines no == operator of its
			// own.
			if (this == other) {
				return true;
			}

			return (this.Network == other.Network) && (this.UnitId == other.UnitId) &&
			       (this.InputNumber == other.InputNumber) && this.Name.Equals(other.Name);
		}

		/// <summary>
		/// Add overrides object.Equals
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object? obj) {
			return Equals(obj as Trigger);
		}

		/// <summary>
		/// Add overrides object.GetHashCode
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode() {
			return HashCode.Combine(Network, UnitId, InputNumber, Name);
		}
	}
}
