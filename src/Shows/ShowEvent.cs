/*
 * Represents one slot in a weekly schedule: either a wait or a show that carries a filename
 * between two WeekTime points. The setters for event type and filename keep the two values in
 * step, so whichever is assigned last decides both. Range turns the weekly start and end into
 * concrete dates around a reference moment. ToText and FromText store the event as a four-field
 * list, with the filename wrapped in a nested three-field list.
 */
using System;
using System.Collections.Generic;
namespace ZenriVel.DotNetShared.Shows {
	public class ShowEvent {
		#region ==== Fields ===================================================

		private EType eventType;
		private string filename;

		#endregion

		#region ==== Lifecycle ================================================

		/// <summary>
		/// Filename is left null here, and ToText writes an empty string in its place.
		/// </summary>
		public ShowEvent() {
			eventType = EType.WAIT;
			StartTime = new WeekTime(0);
			EndTime = new WeekTime(0);
		}

		/// <summary>
		/// Start, end, type and filename all come from FromText, which throws FormatException
		/// unless the text parses to exactly four fields.
		/// </summary>
		public ShowEvent(string text) {
			FromText(text);
		}

		public static ShowEvent CreateWaitEvent(WeekTime start, int duration) {
			ShowEvent rc = new();
			rc.EventType = EType.WAIT;
			rc.StartTime = start;
			// StartTime must be set before this call, because the end time is computed from it.
			rc.SetDuration(duration);
			return rc;
		}

		public static ShowEvent CreateShowEvent(string filename, WeekTime startTime, WeekTime endTime) {
			// The initializer assigns EventType before Filename, so a null or empty filename
			// switches the result back to WAIT.
			return new ShowEvent {
				EventType = EType.FILESHOW,
				Filename = filename,
				StartTime = startTime,
				EndTime = endTime
			};
		}

		#endregion

		#region === Public Properties ================================================

		public EType EventType {
			get => eventType;
			set {
				eventType = value;
				if (eventType == EType.WAIT) {
					// Prevent sequence file text when in wait type
					filename = string.Empty;
				}
			}
		}

		public WeekTime StartTime { get; set; }

		public WeekTime EndTime { get; set; }

		public string Filename {
			get => filename;
			set {
				filename = value;
				eventType = string.IsNullOrEmpty(filename) ? EType.WAIT : EType.FILESHOW;
			}
		}

		#endregion

		#region === Public Methods ================================================

		public void SetDuration(int newDuration) {
			EndTime = StartTime.PlusDuration(newDuration);
		}

		public TimeRange Range(System.DateTime dtReference) {
			TimeRange rc = new();
			// Equal start and end values give no usable range, so both ends of the result are
			// cleared.
			if (StartTime.TimeVal != EndTime.TimeVal) {
				System.DateTime start = StartTime.ToDate(dtReference);
				System.DateTime end = EndTime.ToDate(dtReference);
				// Both dates are shifted by whole weeks relative to dtReference. A range that has
				// already ended moves a week ahead. For a range that wraps past the week boundary,
				// a reference after the end moves the end ahead, and any other reference moves the
				// start back.
				if (start < end) {
					// start is before end - this is the usual case, no week wrap
					if (end < dtReference) {
						start += System.TimeSpan.FromDays(TimeConstants.DaysPerWeek);
						end += System.TimeSpan.FromDays(TimeConstants.DaysPerWeek);
					}
				} else {
					// then must be a week wrap, so end is after start by going
					// through the week boundary
					if (end < dtReference) {
						end += System.TimeSpan.FromDays(TimeConstants.DaysPerWeek);
					}
					else {
						// dtReference falls in this range; start is in past,
						// assumed to be last week instance
						start -= System.TimeSpan.FromDays(TimeConstants.DaysPerWeek);
					}
				}

				rc.StartTime = start;
				rc.EndTime = end;
			}
			else {
				rc.ClearStart();
				rc.ClearEnd();
			}

			return rc;
		}

		#endregion

		#region ==== Persistence ==============================================

		public string ToText() {
			List<string> elements = new() {
				EndTime.ToText(),
				Serialize.LongToText((int)EventType),
				this.ShowFilenameAsDeprecatedShowFileToText(),
				StartTime.ToText()
			};
			return Serialize.ListToText(elements);
		}

		public void FromText(string text) {
			List<string> elements = Serialize.ListFromText(text);
			if (elements.Count != 4) {
				throw new System.FormatException("Unexpected number of fields in serialized show event: " +
				                                 elements.Count);
			}

			EndTime = new WeekTime(elements[0]);
			// Filename is assigned next, and its setter resets the type from whether the filename
			// is empty, so the stored type field is effectively overridden.
			EventType = (EType)Serialize.LongFromText(elements[1]);
			Filename = ShowFilenameFromDeprecatedShowFileText(elements[2]);
			StartTime = new WeekTime(elements[3]);
		}

		private static string ShowFilenameFromDeprecatedShowFileText(string text) {
			// Only field 2 of the nested list, the escaped filename, is read back; the other two
			// nested fields are ignored.
			return Serialize.StringFromText(Serialize.ListFromText(text)[2]);
		}

		private string ShowFilenameAsDeprecatedShowFileToText() {
			// The first two nested fields are always written as an empty string and zero. The
			// filename is escaped so that its commas and parentheses cannot split the outer list.
			List<string> subElements = new() {
				Serialize.StringToText(string.Empty),
				Serialize.LongToText(0),
				Serialize.StringToText(this.Filename ?? string.Empty)
			};
			return Serialize.ListToText(subElements);
		}

		#endregion
	}
}
