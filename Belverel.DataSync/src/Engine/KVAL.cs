/*
 * Mutable holder that pairs an untyped key with an untyped value. The parameterless constructor
 * leaves both null, and either can be reassigned at any time.
 */
namespace Belverel.DataSync.Engine
{
    public class KVAL
    {
        private object _key;
        private object _value;

        public KVAL()
        {
        }

        public KVAL(object key, object value)
        {
            Key = key;
            Value = value;
        }

        public object Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
