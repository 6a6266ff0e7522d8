using System;

namespace System
{
    public class Chars
    {
        public static readonly string Cr = Char.ConvertFromUtf32(13);
        public static readonly string Lf = Char.ConvertFromUtf32(10);
        public static readonly string Tab = Char.ConvertFromUtf32(9);
        public static readonly string Quote = Char.ConvertFromUtf32(34);
    }
}
