namespace System.Linq
{
    using System.Collections.Generic;

    /// <summary>
    /// Linq extensions.
    /// </summary>
    public static class LinqExtensions
    {
        /// <summary>
        /// Gets the index of the first matching item.
        /// </summary>
        /// <typeparam name="TSource">Type of the source.</typeparam>
        /// <param name="source">The source to search.</param>
        /// <param name="predicate">The comparison predicate.</param>
        /// <returns>Returns the zero based value if found, -1 if not.</returns>
        public static int IndexOf<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            // Stops at the first match, so an infinite source with no match never returns.
            return ItemAndIndexOf(source, predicate, out TSource _);
        }

        /// <summary>
        /// Gets the item and index of the first matching item.
        /// </summary>
        /// <typeparam name="TSource">Type of the source.</typeparam>
        /// <param name="source">The source to search.</param>
        /// <param name="predicate">The comparison predicate.</param>
        /// <param name="item">Returns the first matching item, or the default if not found.</param>
        /// <returns>Returns the zero based value if found, -1 if not.</returns>
        public static int ItemAndIndexOf<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate, out TSource item)
        {
            // Counts positions so the index matches the order the sequence is enumerated in.
            var index=0;
            foreach (var s in source)
            {
                if (predicate(s))
                {
                    item = s;
                    return index;
                }

                index++;
            }

            // Not found gives -1 and the default value, so a default-valued match and no match
            // share the same item.
            item = default;
            return -1;
        }
    }
}
