/*
 * Pairs a column name with its .NET type, nothing more.
 */
using System;

namespace SQLServerQuickStart
{
    class SqlColumn
    {
        public string Name { get; set; }
        public Type DataType { get; set; }
    }
}
