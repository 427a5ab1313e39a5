/*
 * Swaps two entries of an int list in place; an index outside the list throws.
 */
using System.Collections.Generic;

namespace JaltaTec.Utilities
{
    public static class ListExtensions
    {
        public static void Swap(this IList<int> list,
            int indexA, int indexB)
        {
            int tmp = list[indexA];
            list[indexA] = list[indexB];
            list[indexB] = tmp;
        }
    }
}
