/*
 * Base class that gives each derived type T one shared instance, created through reflection when
 * the static field is initialized. The NonPublic flag lets T keep a private constructor.
 */
using System.Globalization;
using System.Reflection;


namespace Belverel.DataSync
{
    public abstract class GenericSingleton<T> where T : class
    {
        protected GenericSingleton() {}
        public static readonly T _instance = typeof(T).InvokeMember(typeof(T).Name,
            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.CreateInstance, null,
            null, null, CultureInfo.InvariantCulture) as T;
        public static T Current
        {
            get
            {
                return _instance;
            }
        }
    } 
}
