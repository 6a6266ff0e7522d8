/*
 * Provides a singleton built on GenericSingleton<Globals> that holds a lock and a string-keyed
 * dictionary of ReaderCloser objects.
 */
using System.Collections.Generic;

namespace Belverel.DataSync.Engine
{
    internal sealed partial class Globals : GenericSingleton<Globals>
    {
        private static readonly object SyncLock = new object();

        private readonly Dictionary<string, ReaderCloser> _readers = new Dictionary<string, ReaderCloser>();

        private Globals()
        {
        }
    }
}
