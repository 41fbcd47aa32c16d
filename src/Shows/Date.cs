/*
 * Holds a calendar date as separate year, month and day fields in an immutable struct, built from
 * numbers, a DateTime or dash-separated text. Every ordering and equality operator, both Equals
 * overloads and IComparable go through CompareTo, which orders by year, then month, then day.
 * ToText writes the zero-padded form that the string constructor reads back.
 */
using System;

namespace ZenriVel.DotNetShared.Shows
{
    /// <summary>
    /// Container for a Date
		/// This class makes thread locking date usage easier because its a blittable type and immuteable ;)
		/// https://docs.microsoft.com/en-us/dotnet/fundamentals/code-analysis/quality-rules/diagnostic-ids-quantity-quality-ca2300s-ca2302s#ca2301
		/// https://docs.microsoft.com/en-us/dotnet/framework/interop/blittable-and-non-blittable-types
    /// </summary>
    public readonly struct Date : IComparable<Date>, IEquatable<Date>
    {
        /// <summary>
        /// Month must be 1 to 12 and day 1 to 31; any year value is accepted.
        /// </summary>
        public Date(short year, byte month, byte day)
        {
            if (month < 1 || month > 12)
            {
                throw new ArgumentOutOfRangeException(nameof(month));
            }

            if (day < 1 || day > 31)
            {
                throw new ArgumentOutOfRangeException(nameof(day));
            }

            Year = year;
            Month = month;
            Day = day;
        }

        public Date(DateTime dateTime)
        {
            // DateTime years run from 1 to 9999, so the cast to short cannot overflow.
            Year = (short)dateTime.Year;
            Month = (byte)dateTime.Month;
            Day = (byte)dateTime.Day;
        }

        public Date(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            // Example: "2024-03-07" splits into three parts giving 2024, 3 and 7, while "-5-1-1"
            // splits into four parts and fails the count check.
            var bits = text.Split('-');
            if (bits.Length != 3 || !short.TryParse(bits[0], out var year)
                || !byte.TryParse(bits[1], out var month)
                || !byte.TryParse(bits[2], out var day))
            {
                throw new FormatException("Unexpected date string format: " + text);
            }

            Year = year;
            Month = month;
            Day = day;
        }

        public short Year { get; }

        public byte Month { get; }

        public byte Day { get; }

        public static bool operator <(Date x, Date y) => x.CompareTo(y) < 0;

        public static bool operator >(Date x, Date y) => x.CompareTo(y) > 0;

        public static bool operator <=(Date x, Date y) => x.CompareTo(y) <= 0;

        public static bool operator >=(Date x, Date y) => x.CompareTo(y) >= 0;

        public static bool operator ==(Date x, Date y) => x.CompareTo(y) == 0;

        public static bool operator !=(Date x, Date y) => x.CompareTo(y) != 0;

        public bool Equals(Date x) => CompareTo(x) == 0;

        public override bool Equals(Object obj)
        {
            if (obj is Date)
            {
                var d = (Date)obj;
                return Equals(d);
            }
            return false;
        }

        /// <summary>
        /// Equal dates have equal fields and so hash alike, keeping hashing consistent with Equals
        /// for dictionary keys.
        /// </summary>
        public override int GetHashCode() => ((Year.GetHashCode() * 397) ^ Month.GetHashCode()) * 397 ^ Day.GetHashCode();

        /// <summary>
        /// The first differing field decides, so 2023-12-31 sorts before 2024-01-01 on the year
        /// alone.
        /// </summary>
        public int CompareTo(Date other)
        {
            var i = Year.CompareTo(other.Year);
            if (i != 0)
            {
                return i;
            }
            else
            {
                i = Month.CompareTo(other.Month);
                if (i != 0)
                {
                    return i;
                }
                else
                {
                    return Day.CompareTo(other.Day);
                }
            }
        }

        /// <summary>
        /// DateTime's constructor throws ArgumentOutOfRangeException when the day does not exist in
        /// that month.
        /// </summary>
        public DateTime ToDateTime() => new DateTime(Year, Month, Day);

        /// <summary>
        /// Year 5, month 3, day 7 gives "0005-03-07", which the string constructor parses back to
        /// the same value.
        /// </summary>
        public string ToText() => $"{Year:0000}-{Month:00}-{Day:00}"; 

        public override string ToString() => ToText();
    }
}
