namespace Belverel.Console.Library
{
    /// <summary>
    /// A key with its value, e.g. a row ID with its index.
    /// </summary>
    public class ValuePair<TKey, TValue>
    {
        public TKey Key { get; set; }
        public TValue Value { get; set; }
    }
}
