/*
 * Extension methods divide a sequence into chunks of a set size, or into a set number of
 * interleaved parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Belverel.Console.Library
{
    public static class LinqHelper
    {
        /// <summary>
        /// Each chunk is a deferred Take over a growing Skip chain, so every Any check and every
        /// chunk read enumerates the source from its start. chunksize must be positive for the loop
        /// to end.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Chunk<T>(this IEnumerable<T> source, int chunksize)
        {
            while (source.Any())
            {
                yield return source.Take(chunksize);
                source = source.Skip(chunksize);
            }
        }

        /// <summary>
        /// Chunks the list.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source">The source.</param>
        /// <param name="chunksize">The chunksize.</param>
        /// <returns></returns>
        public static IEnumerable<IList<T>> ChunkList<T>(this IList<T> source, int chunksize)
        {
            int position = 0;

            while (source != null && position < source.Count)
            {
                var result = new List<T>();

                // With 7 items and a chunksize of 3, the lists hold 3, 3 and 1 items.
                for (int i = position; i < source.Count; i++)
                {
                    result.Add(source[i]);

                    if (result.Count >= chunksize)
                        break;
                }

                yield return result;

                position += result.Count;
            }
        }

        /// <summary>
        /// Splits the specified list.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list">The list.</param>
        /// <param name="parts">The parts.</param>
        /// <returns></returns>
        public static IEnumerable<IEnumerable<T>> Split<T>(this IEnumerable<T> list, int parts)
        {
            int i = 0;

            // The captured counter assigns items round-robin: with parts 3, items a to g give
            // [a,d,g], [b,e] and [c,f].
            return list.GroupBy(item => i++ % parts).Select(part => part.AsEnumerable());
        }
    }
}
