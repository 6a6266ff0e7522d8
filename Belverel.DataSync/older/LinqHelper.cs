/*
 * Extension methods that split a sequence into pieces: lazy fixed-size chunks from any sequence,
 * materialized fixed-size lists from an IList, and round-robin groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Belverel.DataSync
{
    public static class LinqHelper
    {
        public static IEnumerable<IEnumerable<T>> Chunk<T>(this IEnumerable<T> source, int chunksize)
        {
            // Each pass enumerates the source again through a growing chain of Skip calls, so the
            // source is walked once per chunk; with chunksize 0, Take and Skip pass nothing on and
            // skip nothing, so the loop does not end.
            while (source.Any())
            {
                yield return source.Take(chunksize);
                source = source.Skip(chunksize);
            }
        }

        public static IEnumerable<IList<T>> ChunkList<T>(this IList<T> source, int chunksize)
        {
            int position = 0;

            // A null source yields no chunks; for example, 5 items with chunksize 2 give chunks of
            // 2, 2 and 1.
            while (source != null && position < source.Count)
            {
                List<T> chunk = new List<T>();

                for (int i = position; i < source.Count; i++)
                {
                    chunk.Add(source[i]);

                    // Because the check comes after Add, a chunksize of zero or less still puts
                    // one item in each chunk, so position always moves forward.
                    if (chunk.Count >= chunksize)
                    {
                        break;
                    }
                }

                yield return chunk;

                position = position + chunk.Count;
            }
        }

        /// <summary>
        /// Split Source into seperate groups - https://codereview.stackexchange.com/a/176154/11935
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Split<T>(this IEnumerable<T> list, int parts)
        {
            // The counter advances once per item as the query runs, so with parts 3 the items go
            // to groups 0, 1, 2, 0, 1 and so on; seven items give groups of 3, 2 and 2.
            int i = 0;

            var splits = from item in list
                         group item by i++ % parts into part
                         select part.AsEnumerable();

            return splits;
        }

    }
}
