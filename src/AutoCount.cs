namespace ZenriVel.DotNetShared
{
    using System.Threading;

    /// <summary>
    /// A simple counter to give new unique numbers.
    /// </summary>
    public class AutoCount
    {
        private int value;

        /// <summary>
        /// Gets the value.
        /// </summary>
        public int Value
        {
            get
            {
                // Each read increments first, so the first value returned is 1 and no two readers
                // get the same number.
                return Interlocked.Increment(ref value);
            }
        }
    }
}
