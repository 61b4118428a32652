/*
 * Provides null-or-empty checks for sequences and a null-free read-only copy, each materializing
 * the source once with ToList so a lazy sequence is enumerated a single time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.AMCIPConfig.Core.Extensions
{
    public static class EnumerationExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable, bool ignoreNullEntries = false)
        {
            if (enumerable == null)
            {
                return true;
            }

            var list = enumerable.ToList();

            // A single null entry counts as empty unless ignoreNullEntries is set: { null } gives
            // true by default and false with the flag.
            if (!ignoreNullEntries && list.Any(x => null == x))
            {
                return true;
            }

            return list.Count == 0;
        }

        public static IReadOnlyList<T> ToSafeList<T>(this IEnumerable<T> enumerable)
        {
            if (enumerable == null)
            {
                throw new ArgumentNullException(nameof(enumerable));
            }

            var list = enumerable.ToList();

            // Null entries are not ignored here, so an empty input, or one holding any null entry,
            // throws ArgumentNullException.
            if (list.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(enumerable));
            }

            return list
                .Where(x => null != x)
                .ToList()
                .AsReadOnly();
        }
    }
}
