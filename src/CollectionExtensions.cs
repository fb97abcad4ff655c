using System.Collections;

namespace Solribex.Presentation.View.Components.Avalonia;

public static class CollectionExtensions
{
    /// <summary>The first item of the list that is a T.</summary>
    public static T FirstOfType<T>(this IList list) => list.OfType<T>().First();

    /// <summary>The positions of the items that match.</summary>
    public static IEnumerable<int> IndexesOf<T>(this IEnumerable<T> source, Func<T, bool> predicate) =>
        source.Select((item, index) => (item, index)).Where(p => predicate(p.item)).Select(p => p.index);
}
