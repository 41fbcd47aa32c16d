/*
 * Replaces a destination collection's contents with the source items in order. With an
 * ObservableCollection, the Clear and each Add raise their own change notification.
 */
using System.Collections.ObjectModel;

namespace ZenriVel.DotNetShared;

public static class ObservableCollectionExtensions
{
    public static void CopyTo<T>( this IEnumerable<T> src, ObservableCollection<T> dest )
    {
        dest.Clear();

        foreach( T item in src )
        {
            dest.Add( item );
        }
    }

    public static void CopyTo<T>( this IEnumerable<T> src, ICollection<T> dest )
    {
        dest.Clear();

        foreach( T item in src )
        {
            dest.Add( item );
        }
    }
}
