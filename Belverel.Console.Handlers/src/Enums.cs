namespace Belverel.Console.Handlers
{
    /// <summary>
    /// What a Web API Test assertion looks at.
    /// </summary>
    public enum WebApiTestStepHandlerAssertionType
    {
        StatusCode,
        Header,
        Body,
        JsonProperty
    }

    /// <summary>
    /// How a Web API Test assertion compares the actual value with the expected one.
    /// </summary>
    public enum WebApiTestStepHandlerAssertionComparison
    {
        Equals,
        NotEquals,
        Contains,
        StartsWith,
        GreaterThan,
        LessThan
    }

    /// <summary>
    /// Whether an SSIS execution value is a package parameter or a system parameter (object type 30 or 50).
    /// </summary>
    public enum SqlSsisV2InputParameterType
    {
        Parameter,
        System
    }

    /// <summary>
    /// The data type an SSIS execution value is passed as.
    /// </summary>
    public enum SqlSsisV2InputParameterDataType
    {
        String,
        Boolean,
        Byte,
        SByte,
        Int8,
        Int16,
        Int32,
        Int64,
        UInt32,
        UInt64,
        Single,
        Double,
        Decimal,
        DateTime
    }

    /// <summary>
    /// Protocol of an IIS site binding.
    /// </summary>
    public enum IISAppInstallBindingProtocol
    {
        HTTP,
        HTTPS
    }
}

namespace Belverel.Console.Handlers
{
    /// <summary>
    /// Values of the SSIS catalog (SSISDB) that the SSIS step reads.
    /// </summary>
    public static class SqlSsisV2
    {
        /// <summary>
        /// catalog.operations status.
        /// </summary>
        public static class OperationStatus
        {
            public const int Created = 1;
            public const int Running = 2;
            public const int Canceled = 3;
            public const int Failed = 4;
            public const int Pending = 5;
            public const int Unexpected = 6;
            public const int Succeeded = 7;
            public const int Stopping = 8;
            public const int CompletedWithWarnings = 9;
        }

        /// <summary>
        /// catalog.event_messages message_type.
        /// </summary>
        public static class EventMessage
        {
            public const int Warning = 110;
            public const int Error = 120;
        }
    }
}
