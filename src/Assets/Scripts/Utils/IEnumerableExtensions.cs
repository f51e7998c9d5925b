using System;
using System.Collections.Generic;

/// <summary>
/// Contains extension methods for IEnumerable types.
/// </summary>
public static class IEnumerableExtensions
{
    /// <summary>
    /// Iterates over each item in the collection, invoking the passed action for each.
    /// </summary>
    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
        // Runs eagerly in order. An exception from the action stops the loop, and a null sequence
        // throws.
        foreach (T item in items)
        {
            action(item);
        }
    }
}
