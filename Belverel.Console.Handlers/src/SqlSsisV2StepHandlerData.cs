/*
 * Holds the configuration of a step that runs an SSIS package named by folder, project and
 * package, and builds the designer layout that edits it. A new instance has the connection string
 * set to a double-brace placeholder, 32-bit runtime set to false, and one system parameter
 * LOGGING_LEVEL with value "1". GetLayout returns a configuration group of four rows and a
 * parameters table built over the Parameters list. In edit mode it first appends blank rows to
 * that list, so building the layout changes the object it describes. SqlSsisV2InputParameter is
 * one table row, and SqlSsisV2ConversionNumberStyles offers two number parsing styles.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Handlers
{
    public class SqlSsisV2StepHandlerData : IStepDataLayout
    {
        /// <summary>
        /// The connection string of the SSIS SQL Server.
        /// </summary>
        [Designer(ControlType = DesignerControlType.Text, Description = "SQL SSIS Connection String", RequiredField = true)]
        public string SQLConnectionString { get; set; }

        /// <summary>
        /// FolderName and EnvironmentID are the only optional fields, both in these attributes and
        /// in GetLayout.
        /// </summary>
        [Designer(ControlType = DesignerControlType.Text, Description = "Folder Name", RequiredField = false)]
        public string FolderName { get; set; }

        [Designer(ControlType = DesignerControlType.Text, Description = "Project Name", RequiredField = true)]
        public string ProjectName { get; set; }

        [Designer(ControlType = DesignerControlType.Text, Description = "Package Name", RequiredField = true)]
        public string PackageName { get; set; }

        /// <summary>
        /// The flag is kept as text; the constructor fills it from
        /// BooleanHelper.GetBoolString(false).
        /// </summary>
        [Designer(ControlType = DesignerControlType.Boolean, Description = "Use 32Bit Runtime", RequiredField = true)]
        public string Use32BitRuntime { get; set; }

        [Designer(ControlType = DesignerControlType.Text, Description = "Environment ID", RequiredField = false)]
        public string EnvironmentID { get; set; }

        /// <summary>
        /// Has no Designer attribute; it is edited through the table group in GetLayout, one row
        /// per element.
        /// </summary>
        public List<SqlSsisV2InputParameter> Parameters { get; set; }

        public SqlSsisV2StepHandlerData()
        {
            // Starts with one Int16 system parameter, so even a new step has a LOGGING_LEVEL row
            // before any blank rows are added.
            Parameters = new List<SqlSsisV2InputParameter>()
            {
                new SqlSsisV2InputParameter() { Type =  SqlSsisV2InputParameterType.System, DataType = SqlSsisV2InputParameterDataType.Int16, Name = "LOGGING_LEVEL", Value = "1" }
            };
            Use32BitRuntime = BooleanHelper.GetBoolString(false);
            SQLConnectionString = "{{SQLSSISServerConnectionString}}";
        }

        #region IStepDataLayout

        public DynamicLayoutGroupList GetLayout(IDataService dataService, DynamicLayoutOptions options)
        {
            // Each edit-mode call appends five more blank rows. A new instance then has six rows,
            // LOGGING_LEVEL plus five blanks, and a second call on the same object leaves eleven.
            if (options.EditMode)
            {
                //We are creating a new StepData object, add the empty defaults to the layout so the end user can just start editing without having to add new rows.
                Parameters.Add(new SqlSsisV2InputParameter());
                Parameters.Add(new SqlSsisV2InputParameter());
                Parameters.Add(new SqlSsisV2InputParameter());
                Parameters.Add(new SqlSsisV2InputParameter());
                Parameters.Add(new SqlSsisV2InputParameter());
            }

            // The drop-down choices for the Type and DataType columns are built from the two
            // enums.
            var parameterTypeList = DesignerListCollection.FromEnum(typeof(SqlSsisV2InputParameterType));
            var parameterDataTypeList = DesignerListCollection.FromEnum(typeof(SqlSsisV2InputParameterDataType));

            var layoutConfigRow1 = DynamicLayoutRow.FromControls(
                new DynamicLayoutControl(nameof(SQLConnectionString), SQLConnectionString) { Description = "SSIS Connection String" }
            );

            var layoutConfigRow2 = DynamicLayoutRow.FromControls(
                new DynamicLayoutControl(nameof(FolderName), FolderName) { Description = "Folder Name", RequiredField = false, Span = DesignerLayoutSpanEnum.Span6 },
                new DynamicLayoutControl(nameof(ProjectName), ProjectName) { Description = "Project Name", Span = DesignerLayoutSpanEnum.Span6 }
            );

            var layoutConfigRow3 = DynamicLayoutRow.FromControls(
                new DynamicLayoutControl(nameof(PackageName), PackageName) { Description = "Package Name", Span = DesignerLayoutSpanEnum.Span6 },
                new DynamicLayoutControl(nameof(EnvironmentID), EnvironmentID) { Description = "Environment ID", RequiredField = false, Span = DesignerLayoutSpanEnum.Span6 }
            );

            // The stored text is passed as the value of a Boolean control.
            var layoutConfigRow4 = DynamicLayoutRow.FromControls(
                new DynamicLayoutControl(nameof(Use32BitRuntime), Use32BitRuntime.ToString()) { Description = "Use 32Bit Runtime", ControlType = DesignerControlType.Boolean, Span = DesignerLayoutSpanEnum.Span6 }
            );

            //Painful but needed to make sure we render with the correct range of Row Span
            var layoutParameterRow = DynamicLayoutRow.FromControls(
                new DynamicLayoutControl(nameof(SqlSsisV2InputParameter.Type), (string)null) { ControlType = DesignerControlType.DropDown, Description = "Type", Span = DesignerLayoutSpanEnum.Span1, ListValues = parameterTypeList },
                new DynamicLayoutControl(nameof(SqlSsisV2InputParameter.DataType), (string)null) { ControlType = DesignerControlType.DropDown, Description = "Data Type", Span = DesignerLayoutSpanEnum.Span1, ListValues = parameterDataTypeList },
                new DynamicLayoutControl(nameof(SqlSsisV2InputParameter.Name), (string)null) { Description = "Name", RequiredField = false, Span = DesignerLayoutSpanEnum.Span3, ShowStringBuilder = false },
                new DynamicLayoutControl(nameof(SqlSsisV2InputParameter.Value), (string)null) { Description = "Value", RequiredField = false, Span = DesignerLayoutSpanEnum.Span3 }
            );

            // The table group receives the Parameters list itself, including any blank rows added
            // above.
            return new DynamicLayoutGroupList(new[] {
                new DynamicLayoutGroup(layoutConfigRow1, layoutConfigRow2, layoutConfigRow3, layoutConfigRow4) { Title = "Configuration", Description = "Executes a SSIS Project on a SQL SSIS Server." },
                new DynamicLayoutTableGroup("Parameters", layoutParameterRow, Parameters) { Title = "Parameters", Description = "List of Input Parameters" }
            });
        }

        #endregion
    }


    /// <summary>
    /// One input parameter row. Type and DataType are enums and Value is always text, whatever the
    /// data type.
    /// </summary>
    public class SqlSsisV2InputParameter
    {
        public string Name { get; set; }
        public SqlSsisV2InputParameterType Type { get; set; }
        public SqlSsisV2InputParameterDataType DataType { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// A blank row defaults to a String-typed Parameter; the LOGGING_LEVEL default sets both
        /// properties explicitly instead.
        /// </summary>
        public SqlSsisV2InputParameter()
        {
            this.Type = SqlSsisV2InputParameterType.Parameter;
            this.DataType = SqlSsisV2InputParameterDataType.String;
        }
    }

    static class SqlSsisV2ConversionNumberStyles
    {
        /// <summary>
        /// Allows surrounding whitespace, a leading sign, a decimal point and thousands separators,
        /// so a parse with this style accepts text such as " -1,234 " or "5.0".
        /// </summary>
        public static NumberStyles Integer => NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands;
        /// <summary>
        /// NumberStyles.Number adds a trailing sign to the flags that Integer allows.
        /// </summary>
        public static NumberStyles Number => NumberStyles.Number;
    }

}
