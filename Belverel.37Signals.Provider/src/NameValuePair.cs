/*
 * A mutable pair that collects a location name and its value.
 */
namespace Belverel._37Signals.Provider
{
    class NameValuePair<N, V>
    {
        public N Name { get; set; }

        public V Value { get; set; }
    }
}
