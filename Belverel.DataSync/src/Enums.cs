namespace Belverel.DataSync
{
    /// <summary>
    /// The side of a compare a Data Source or column belongs to. Names that mean the same side share a value.
    /// </summary>
    public enum DataSchemaSide
    {
        DataSourceA = 0,
        A = DataSourceA,
        Source = DataSourceA,
        SideA = DataSourceA,
        SchemaSideA = DataSourceA,
        Left = DataSourceA,
        ColumnA = DataSourceA,
        rhs = DataSourceA,

        DataSourceB = 1,
        B = DataSourceB,
        Target = DataSourceB,
        Destination = DataSourceB,

        None = 2
    }

    /// <summary>
    /// The side a change is written to; the same values as <see cref="DataSchemaSide"/>.
    /// </summary>
    public static class UpdateSide
    {
        public const DataSchemaSide SideA = DataSchemaSide.A;
        public const DataSchemaSide SideB = DataSchemaSide.B;
    }

    public enum LogSeverity
    {
        Debug = 0,
        Trace = Debug,
        Verbose = Debug,

        Information = 1,
        Info = Information,
        INFO = Information,
        Message = Information,
        Success = Information,

        Warning = 2,

        Error = 3,
        ERROR = Error,

        Audit = 4,
        Security = 5
    }

    /// <summary>
    /// What happens when a key value is found more than once in a <see cref="DataTableStore"/>.
    /// </summary>
    public enum DuplicateKeyMode
    {
        IncludeFirst = 0,
        ThrowException = 1,
        RemoveAll = 2,
        Abort = ThrowException,
        ErrorIfLookupHasDuplicateKeys = 3
    }

    public enum DataSchemaCompareMode
    {
        TargetNotEqual = 0,
        Default = TargetNotEqual,
        Compare = TargetNotEqual,
        TargetEquals = 1,
        TargetLessThan = 2,
        TargetGreaterThan = 3
    }

    public enum DateTimeCompareMode
    {
        Default = 0,
        IgnoreMilliseconds = 1,
        IgnoreSeconds = 2,
        DateOnly = 3
    }

    public enum MappingTarget
    {
        DataSourceA = 0,
        Source = DataSourceA,
        DataSourceB = 1,
        Destination = DataSourceB
    }

    public enum MappingOperator
    {
        TypeEquals = 0,
        Equal = TypeEquals,
        Equals = TypeEquals,
        PropertyEquals = 1,
        DatasourceProperty = PropertyEquals,
        SchemaContains = 2,
        Schema = SchemaContains,
        EqualsFromField = 3
    }

    public enum MappingActionOperator
    {
        SetProperty = 0,
        DatasourceProperty = SetProperty,
        SetProjectProperty = 1,
        SetFilter = 2,
        CreateCalculatedColumn = 3,
        ClearDataSourcePropertyCollection = 4,
        AddDataSourceProperty = 5,
        SetFieldValue = 6
    }

    /// <summary>
    /// How a project automation hook asks the run to stop: silently, or with an error.
    /// </summary>
    public enum ProjectAutomationResultCancellation
    {
        None = 0,
        CancelNoError = 1,
        CancelOperation = CancelNoError,
        Error = CancelNoError,
        CancelThrowError = 2,
        CancelWithError = CancelThrowError,
        CancelOperationWithErrors = CancelThrowError
    }

    public enum LicenseValidatorRequestMode
    {
        None = 0,
        Design = 1,
        Designer = Design,
        DesignMode = Design,
        Verification = 2,
        Trial = 3,
        Evaluation = Trial,
        Export = 4,
        Endpoint = 5,
        Configure = 6,
        ReUseExistingToken = 7
    }

    public enum RegistryImageEnum
    {
        Connection = 0,
        ConnectionGroup,
        Folder,
        Folder16x16,
        Database,
        Database16x16,
        Database32x32,
        DataTable,
        Table,
        table,
        TableObject,
        TableSmall,
        View,
        Query,
        Function,
        Package,
        Sheet,
        ListView16x16,
        ListViewSelected16x16,
        ServerType,
        SqlServerFilter,
        World,
        webservice,
        Ldap,
        Amazon,
        AzureCloudService,
        AzureCloudServiceBlob,
        AzureCloudServiceTable,
        CloudIconBlue,
        CrmConnect,
        CrmEntityRoot,
        Salesforce
    }
}

namespace Belverel.DataSync
{
    /// <summary>
    /// Which ends of a text value are trimmed of white space.
    /// </summary>
    public enum TextTrimMode
    {
        None = 0,
        Left = 1,
        Right = 2,
        Both = 3
    }
}

namespace Belverel.DataSync.Serializers
{
    using System;

    /// <summary>
    /// Names the XML element (and namespace) a class is written as by the XML serializers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SupportsXsDynamicSerializerAttribute : Attribute
    {
        public SupportsXsDynamicSerializerAttribute(string name, string ns)
        {
            Name = name;
            Namespace = ns;
        }

        public string Name { get; }

        public string Namespace { get; }
    }
}
