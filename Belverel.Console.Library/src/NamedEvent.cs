/*
 * Keeps one process-wide manual-reset event per Guid, so code that holds the same Guid can signal
 * it and wait on it.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Belverel.Console.Library
{
    public class NamedEvent
    {
        private static readonly ConcurrentDictionary<Guid, NamedEvent> _events = new ConcurrentDictionary<Guid, NamedEvent>();

        private readonly ManualResetEventSlim _event = new ManualResetEventSlim(false);

        private NamedEvent()
        {
        }


        public static NamedEvent Get(Guid name)
        {
            return _events.GetOrAdd(name, _ => new NamedEvent());
        }

        public void Set()
        {
            _event.Set();
        }

        public void Reset()
        {
            _event.Reset();
        }

        public bool Wait(TimeSpan timeout)
        {
            // Wait clears the event first, so a Set made before the call is discarded and only a
            // later one returns true.
            _event.Reset();
            return _event.Wait(timeout);
        }
    }
}
