/*
 * Extension methods that break a sequence into pieces. Chunk and ChunkList cut it into consecutive
 * runs of a given size, while Split deals items round-robin into groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belverel.DataSync
{
    public static class LinqHelper
    {
        public static IEnumerable<IEnumerable<T>> Chunk<T>(this IEnumerable<T> source, int chunksize)
        {
            // Each pass re-enumerates the source through the chained Skip calls. For example, 5
            // items with size 2 yield 2, 2, then 1.
            while (source.Any())
            {
                yield return source.Take(chunksize);
                source = source.Skip(chunksize);
            }
        }

        public static IEnumerable<IList<T>> ChunkList<T>(this IList<T> source, int chunksize)
        {
            int startIndex = 0;
            while (source != null && startIndex < source.Count)
            {
                var chunk = new List<T>();
                // Add chunk size items to this list.
                for (int i = startIndex; i < source.Count; i++)
                {
                    chunk.Add(source[i]);
                    // The check comes after Add, so a chunksize of zero or less still gives one
                    // item per chunk.
                    if (chunk.Count >= chunksize)
                        break;
                }

                yield return chunk;
                startIndex += chunk.Count;

                chunk = null;
            }
        }

        public static IEnumerable<IEnumerable<T>> Split<T>(this IEnumerable<T> list, int parts)
        {
            int i = 0;
            // Item n goes to group n % parts. For example, 5 items into 2 parts give {0,2,4} and
            // {1,3}.
            return list.GroupBy(x => i++ % parts).Select(x => x.AsEnumerable());
        }
    }
}
