/*
 * Exposes carriage return, line feed, tab and double quote as one-character strings, built once
 * from their ASCII codes in the static constructor.
 */
namespace System
{
    public class Chars
    {
        public static readonly string Cr;
        public static readonly string Lf;
        public static readonly string Tab;
        public static readonly string Quote;

        static Chars()
        {
            Cr = Convert.ToChar(13).ToString();
            Lf = Convert.ToChar(10).ToString();
            Tab = Convert.ToChar(9).ToString();
            Quote = Convert.ToChar(34).ToString();
        }
    }
}
