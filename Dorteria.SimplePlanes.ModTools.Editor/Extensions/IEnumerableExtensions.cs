/*
 * Adds a ForEach that runs an action on each element of any sequence, enumerating it immediately
 * in order.
 */
using System;
using System.Collections.Generic;

namespace Dorteria.SimplePlanes.ModTools.Editor.Extensions
{
    public static class IEnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            foreach (var element in enumerable)
            {
                action(element);
            }
        }
    }
}
