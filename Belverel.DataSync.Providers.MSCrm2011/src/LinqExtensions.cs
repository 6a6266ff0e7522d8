/*
 * Extension methods that break one sequence into several: Chunk into consecutive runs of chunksize
 * items, Split round robin into at most parts groups.
 */
using System.Collections.Generic;
using System.Linq;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    internal static class LinqExtensions
    {
        public static IEnumerable<IEnumerable<T>> Chunk<T>(
            this IEnumerable<T> source, int chunksize)
        {
            while (source.Any())
            {
                yield return source.Take(chunksize);
                source = source.Skip(chunksize);
            }
        }

        public static IEnumerable<IEnumerable<T>> Split<T>(this IEnumerable<T> list,
                                                       int parts)
        {
            int i = 0;
            // Keys cycle from 0 to parts-1: parts 3 over items a to e gives {a, d}, {b, e}, {c}.
            var splits = from item in list
                         group item by i++ % parts into part
                         select part.AsEnumerable();
            return splits;
        }
    }
}
