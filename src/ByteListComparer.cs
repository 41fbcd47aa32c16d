using System.Collections.Generic;
using System.Linq;

namespace ZenriVel.DotNetShared
{
    public class ByteListComparer : EqualityComparer<List<byte>>
    {
        public override bool Equals(List<byte> x, List<byte> y)
        {
            // Two null lists count as equal; a null and a non-null list never do.
            if (x == null || y == null)
                return x == y;
            if (ReferenceEquals(x, y))
                return true;
            if (x.Count != y.Count)
                return false;

            return x.SequenceEqual(y);
        }

        public override int GetHashCode(List<byte> obj)
        {
            // This needs to use the same value every time for an entire list of byte values,
            // so don't use [something].GetHashCode() here.
            var result = 0;
            // Only the first four bytes feed the hash, so lists sharing those bytes and length
            // collide but still compare unequal in Equals.
            var byteCount = System.Math.Min(obj.Count, 4); // ignore high-order values beyond 32 bits
            for (var i = 0; i < byteCount; i++)
            {
                result <<= 8;
                result = result | obj[i];
            }

            // Mixing in the count separates lists like {1} and {0,1}, which both give 1 from the
            // shifted bytes.
            return result ^ obj.Count;
        }
    }
}
