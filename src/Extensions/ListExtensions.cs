/*
 * Reads a list element by index without throwing on a bad index.
 */
using System;
using System.Collections.Generic;

namespace Ixdalin.AMCIPConfig.Core.Extensions
{
    internal static class ListExtensions
    {
        public static bool TryGet<T>(this IList<T> list, int pos, out T result)
        {
            result = default;

            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            if (pos >= 0 && pos < list.Count)
            {
                result = list[pos];
            }

            // Returns true only for an in-range index holding a non-null element. A null element
            // still ends up in result, but the method reports false.
            return pos >= 0 && pos < list.Count && null != result;
        }
    }
}
