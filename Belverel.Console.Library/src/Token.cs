/*
 * Plain holder pairing a string Key with a string Value, both freely settable.
 */
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Configuration;
using System;

namespace Belverel.Console.Library
{
    public class Token
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
