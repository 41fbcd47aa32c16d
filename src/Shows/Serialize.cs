using System.Collections.Generic;
using System.Globalization;
using System.Text;
namespace ZenriVel.DotNetShared.Shows {
	/// <summary>
	/// Text helpers for the bracketed format. A list is "(a,b,c)". Nested lists are kept whole as
	/// elements, and plain strings are escaped so their punctuation cannot be mistaken for list
	/// structure.
	/// </summary>
	public static class Serialize {
		#region ===============================================================
		// serialized text format for a simple list of strings:
		//
		// Open paren, followed by comma separated strings, closed by close paren.
		// Strings are the unmodified input (i.e. no extra whitespace or paren
		// added, and no changes to the case of the text. Characters which need
		// escaping in the core strings in the list are are converted to text
		// sequences which will not cause conflict with the reserved punctuation
		// marks of the serialization text format.
		//
		// In a case where an actual escape marker is included in the original
		// text, it will be converted correctly to an unambiguous text sequence
		// as well.
		//

		private const string SerOpen = "(";
		private const string SerClose = ")";
		private const string SerSep = ",";
		private const string SerEsc = "*";
		private const string EscOpen = SerEsc + "O";
		private const string EscClose = SerEsc + "C";
		private const string EscSep = SerEsc + "S";
		private const string EscEsc = SerEsc + "E";

		#endregion

		#region ===============================================================

		// use ISO 8601 format for date
		// see https://docs.microsoft.com/en-us/dotnet/standard/base-types/standard-date-and-time-format-strings#RFC1123

		private const string DateFormatString = "yyyy-MM-dd HH:mm:ss";

		/// <summary>
		/// The date becomes a fixed-width invariant-culture string, then is escaped. For example, a
		/// date on the 5th of March of some year at 14:07:09 is written with "-03-05 14:07:09"
		/// after the year.
		/// </summary>
		public static string DateToText(System.DateTime date) {
			return Serialize.StringToText(date.ToString(Shows.Serialize.DateFormatString, System.Globalization
				.CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Seconds are the finest unit kept, and the result is always marked Local. This means a
		/// round trip drops milliseconds and any UTC kind.
		/// </summary>
		public static System.DateTime DateFromText(string text) {
			System.DateTime parsed = System.DateTime.ParseExact(Serialize.StringFromText(text), Shows.Serialize
				.DateFormatString, System.Globalization.CultureInfo.InvariantCulture);
			return new System.DateTime(parsed.Year, parsed.Month, parsed.Day, parsed.Hour, parsed.Minute, parsed.Second,
				System.DateTimeKind.Local);
		}

		#endregion

		#region ==== List Functions ===========================================

		/// <summary>
		/// Elements are joined as they are, with no escaping. Callers must escape plain strings
		/// first with StringToText, but nested lists must be passed unescaped so that ListFromText
		/// can find their parens. An empty sequence gives "()".
		/// </summary>
		public static string ListToText(IEnumerable<string> strings) {
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.Append(Serialize.SerOpen);
			bool atStart = true;
			foreach (string str in strings) {
				if (atStart) {
					atStart = false;
				}
				else {
					builder.Append(Serialize.SerSep);
				}
				builder.Append(str);
			}
			builder.Append(Serialize.SerClose);
			return builder.ToString();
		}

		/// <summary>
		/// This splits only on top-level separators and keeps each nested "(...)" as one element.
		/// Null or paren-free text gives an empty list. Text with only one paren, or a ")" before
		/// the first "(", throws FormatException.
		/// </summary>
		public static List<string> ListFromText(string szText) {
			List<string> rc = new();
			if (szText == null) {
				szText = string.Empty;
			}

			string inner = string.Empty;
			bool foundNoListParens = true;
			// The first "(" and the last ")" bound the outer list, so anything outside them is
			// ignored.
			int ndxOpenParen = szText.IndexOf(Serialize.SerOpen, System.StringComparison.Ordinal);
			int ndxCloseParen = szText.LastIndexOf(Serialize.SerClose, System.StringComparison.Ordinal);
			if (((ndxOpenParen < 0) || (ndxCloseParen < 0)) || (ndxOpenParen > ndxCloseParen)) {
				if ((ndxOpenParen >= 0) || (ndxCloseParen >= 0)) {
					throw new System.FormatException("Serialize.ListFromText: Badly formatted list, enclosing parens");
				}
			}
			else {
				inner = szText.Substring(ndxOpenParen + 1, ndxCloseParen - ndxOpenParen - 1);
				foundNoListParens = false;
			}

			// extraLevels counts the nesting depth inside the current element. Separators are only
			// split on while it is zero.
			int extraLevels = 0;
			ndxOpenParen = inner.IndexOf(Serialize.SerOpen, System.StringComparison.Ordinal);
			ndxCloseParen = inner.IndexOf(Serialize.SerClose, System.StringComparison.Ordinal);
			int sep = inner.IndexOf(Serialize.SerSep, System.StringComparison.Ordinal);
			while ((sep >= 0) || (extraLevels > 0)) {
				int start;
				if (extraLevels == 0) {
					if (ndxCloseParen < ndxOpenParen) {
						string msg;
						if (ndxCloseParen == 0) {
							msg = "Badly formatted list, missing closing paren";
						}
						else {
							msg = "Badly formatted list, unexpected closing paren";
						}

						throw new System.FormatException("Serialize.ListFromText: " + msg);
					}

					if ((ndxOpenParen < 0) && (ndxCloseParen < 0)) {
						// With no parens left, the text up to the next separator is one plain
						// element.
						rc.Add(inner[..sep]);
						inner = inner[(sep + 1)..];
						start = 0;
					}
					else if (sep < ndxOpenParen) {
						rc.Add(inner[..sep]);
						inner = inner[(sep + 1)..];
						start = 0;
					}
					else {
						// A "(" comes before the next separator, so the parser descends and the
						// separator search resumes after that paren.
						start = ndxOpenParen + 1;
						extraLevels = 1;
					}
				}
				else {
					// Inside a nested list, every "(" must eventually be matched by a ")".
					if (ndxCloseParen < 0) {
						throw new System.FormatException(
							"Serialize.ListFromText: Badly formatted list, missing closing paren");
					}

					if ((ndxOpenParen >= 0) && (ndxOpenParen < ndxCloseParen)) {
						start = ndxOpenParen + 1;
						extraLevels++;
					}
					else {
						start = ndxCloseParen + 1;
						extraLevels--;
					}
				}

				// Searches restart from start within the remaining text, so elements already taken
				// are never scanned again.
				ndxOpenParen = inner.IndexOf(Serialize.SerOpen, start, System.StringComparison.Ordinal);
				ndxCloseParen = inner.IndexOf(Serialize.SerClose, start, System.StringComparison.Ordinal);
				sep = inner.IndexOf(Serialize.SerSep, start, System.StringComparison.Ordinal);
			}

			// Whatever follows the last top-level separator is the final element. Because of this,
			// "()" yields one empty string, not an empty list.
			if (!foundNoListParens) {
				rc.Add(inner);
			}

			return rc;
		}

		#endregion

		#region ==== Primitive Text Data Serializers ==========================

		/// <summary>
		/// Order matters. If "*" were escaped after the others, the "*" inside "*O", "*C" and "*S"
		/// would be doubled, so "(" would decode back as "*O".
		/// </summary>
		public static string StringToText(string text) {
			// We have to substitute the escape marker before any others, or we
			// will end up with incorrect text escape sequences.
			return text.Replace(Serialize.SerEsc, Shows.Serialize.EscEsc).Replace(Serialize.SerOpen, Shows.Serialize.EscOpen)
				.Replace(Serialize.SerClose, Shows.Serialize.EscClose).Replace(Serialize.SerSep, Shows.Serialize.EscSep);
		}

		/// <summary>
		/// "*E" is undone last, so an original "*S" (encoded as "*ES") does not decode as ",".
		/// </summary>
		public static string StringFromText(string text) {
			// We have to de-substitute the escape marker aft any others, or
			// we will end up removing characters incorrectly.
			return text.Replace(Shows.Serialize.EscSep, Serialize.SerSep).Replace(Shows.Serialize.EscClose, Serialize.SerClose)
				.Replace(Shows.Serialize.EscOpen, Serialize.SerOpen).Replace(Shows.Serialize.EscEsc, Serialize.SerEsc);
		}

		public static string LongToText(long value) {
			return Serialize.StringToText(value.ToString(CultureInfo.InvariantCulture));
		}

		public static long LongFromText(string text) {
			return long.Parse(Serialize.StringFromText(text), CultureInfo.InvariantCulture);
		}

		public static string BooleanToText(bool value) {
			return Serialize.StringToText(value ? "T" : "F");
		}

		/// <summary>
		/// Only "T" or "t" gives true. Anything else, including empty text, gives false.
		/// </summary>
		public static bool BooleanFromText(string text) {
			return (Serialize.StringFromText(text).ToUpperInvariant()).Equals("T");
		}

		#endregion
	}
}
