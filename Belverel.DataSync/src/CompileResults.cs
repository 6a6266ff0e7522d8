using System;
using System.Collections.Generic;

namespace Belverel.DataSync
{
    /// <summary>
    /// One compiler error: its text and its position in the generated source (zero based).
    /// </summary>
    public class CompileExceptionErrorItem
    {
        public string ErrorText { get; set; }
        public int LineNo { get; set; }
        public int ColumnNo { get; set; }

        public override string ToString()
        {
            return string.Format("({0},{1}) {2}", LineNo + 1, ColumnNo + 1, ErrorText);
        }
    }

    /// <summary>
    /// Thrown when run-time generated code (dynamic columns, project automation) does not compile.
    /// </summary>
    [Serializable]
    public class CompileException : Exception
    {
        public CompileException()
        {
        }

        public CompileException(string message) : base(message)
        {
        }

        public CompileException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public string SourceCode { get; set; }

        public List<string> Messages { get; set; } = new List<string>();

        public List<CompileExceptionErrorItem> Errors { get; set; } = new List<CompileExceptionErrorItem>();
    }

    /// <summary>
    /// The result of validating the dynamic column (transform) code.
    /// </summary>
    public class DataTransformCompileResult
    {
        public bool Valid { get; set; }
        public string SourceCode { get; set; }
        public List<string> Messages { get; set; } = new List<string>();
        public List<CompileExceptionErrorItem> Errors { get; set; } = new List<CompileExceptionErrorItem>();
    }

    /// <summary>
    /// The result of validating the project automation code.
    /// </summary>
    public class ProjectAutomationCompileResult
    {
        public bool Valid { get; set; }
        public string SourceCode { get; set; }
        public List<string> Messages { get; set; } = new List<string>();
        public List<CompileExceptionErrorItem> Errors { get; set; } = new List<CompileExceptionErrorItem>();
    }
}

namespace Belverel.DataSync.Engine
{
    using Belverel.DataSync.Interfaces;

    /// <summary>
    /// Thrown when the dynamic column code fails on a row; carries the row store and the value being converted.
    /// </summary>
    [Serializable]
    public class DataTransformException : Exception
    {
        public DataTransformException(string message, string action, Type targetType, object propertyValue, DataTableStore table, Exception innerException)
            : base(message, innerException)
        {
            Method = action;
            TargetType = targetType;
            PropertyValue = propertyValue;
            Table = table;
        }

        /// <summary>The step of the row class that failed, e.g. "Setup()".</summary>
        public string Method { get; }

        public Type TargetType { get; }

        public object PropertyValue { get; }

        [field: NonSerialized]
        public DataTableStore Table { get; }
    }

    /// <summary>
    /// The generated row class of the source side (see <see cref="DataTransform"/>).
    /// </summary>
    public interface IDataSourceRow
    {
        DataTableStoreRow Row { get; set; }
        ITraceWriter Trace { get; set; }
        IValueStoreService ValueStoreService { get; set; }
        DataTransformSource DataSourceA { get; set; }
        DataTransformSource DataSourceB { get; set; }
        Dictionary<string, string> Properties { get; set; }
        void Setup();
        void End();
        bool FilterRow();
        bool BeginRow();
        void EndRow();
        DataTableStore GetDataTable(DataTableStore dt, IDataSourceReader reader);
    }

    /// <summary>
    /// The generated row class of the target side: only its filter.
    /// </summary>
    public interface IDataTargetRow
    {
        DataTableStoreRow Row { get; set; }
        bool FilterRow();
    }

    /// <summary>
    /// The C# source file the dynamic column classes are generated into.
    /// </summary>
    internal static class CodeTemplate
    {
        private const string Template =
@"using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Belverel.DataSync;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace %Namespace%
{
%DataSourceRowInternal%
%DataSourceRowOverride%
}
";

        internal static string Get()
        {
            return Template;
        }
    }

    /// <summary>
    /// C# keywords: a column name equal to one gets an underscore in front to become a property name.
    /// </summary>
    internal static class ReservedWords
    {
        private static readonly string[] Words =
        {
            "abstract", "as", "base", "bool", "break", "byte", "case", "catch", "char", "checked", "class", "const",
            "continue", "decimal", "default", "delegate", "do", "double", "else", "enum", "event", "explicit", "extern",
            "false", "finally", "fixed", "float", "for", "foreach", "goto", "if", "implicit", "in", "int", "interface",
            "internal", "is", "lock", "long", "namespace", "new", "null", "object", "operator", "out", "override",
            "params", "private", "protected", "public", "readonly", "ref", "return", "sbyte", "sealed", "short",
            "sizeof", "stackalloc", "static", "string", "struct", "switch", "this", "throw", "true", "try", "typeof",
            "uint", "ulong", "unchecked", "unsafe", "ushort", "using", "virtual", "void", "volatile", "while",
            // members of the generated row classes
            "Row", "Table", "Trace", "ValueStoreService", "DataSourceA", "DataSourceB", "Properties",
            "Setup", "End", "FilterRow", "BeginRow", "EndRow", "GetDataTable", "GetDataSourceA", "GetDataSourceB"
        };

        internal static List<string> ToList()
        {
            return new List<string>(Words);
        }
    }
}
