using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OracleClient;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.UI.Navigator;
using Belverel.DataSync.Providers.UI.TypeEditors;
using DatabaseSchema.SqlSchemaNavigator;

namespace Belverel.DataSync.Providers.Oracle
{
    /// <summary>
    /// Reads an Oracle table or SQL command through System.Data.OracleClient; the Oracle writer
    /// applies the changes to SourceTable. Built as its OLE DB and ODBC siblings are.
    /// </summary>
    public class OracleDataSourceReader : DataReaderProviderBase, IDataSourceSetup
    {
        private OracleServerConnectionView _connectionIf;

        private bool IsSqlMode => !string.IsNullOrWhiteSpace(Command);

        [Category("SQL")]
        [Description("The SQL Statement to use against the Database.")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string Command { get; set; }

        [Category("SQL")]
        [Description("The WHERE clause to append to the Query to filter records. (Cannot be used with SQL Command)")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string CommandWhere { get; set; }

        [Category("Connection")]
        [Description("The Command Timeout.")]
        public int CommandTimeout { get; set; } = 90;

        [Category("Connection")]
        [Description("The Object in the Database to use.")]
        public string SourceTable { get; set; }

        [Category("Connection")]
        [Description("The connection string used to connect to the database.")]
        public string ConnectionString { get; set; }

        public override DataSchema GetDefaultDataSchema()
        {
            if (string.IsNullOrEmpty(SourceTable) && string.IsNullOrEmpty(Command))
            {
                return new DataSchema();
            }

            using (var cn = new OracleConnection(ConnectionString))
            using (var cmd = new OracleCommand(IsSqlMode ? Command : $"SELECT * FROM {SourceTable}", cn))
            using (var da = new OracleDataAdapter(cmd))
            {
                var dt = new DataTable { TableName = CleanTableName(SourceTable) };
                da.FillSchema(dt, SchemaType.Source);
                return new DataSchema(dt);
            }
        }

        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            var map = new DataSchemaMapping(SchemaMap, Side);
            var includedColumns = SchemaMap.GetIncludedColumns();
            var select = new StringBuilder();

            if (IsSqlMode)
            {
                select.Append(Command);
            }
            else
            {
                select.Append("SELECT ");
                var first = true;
                foreach (var item in includedColumns)
                {
                    if (!first) select.Append(", ");
                    select.AppendFormat("\"{0}\"", GetMappedSourceColumn(item.ColumnName));
                    first = false;
                }

                select.AppendFormat(" FROM {0}", SourceTable);

                if (!string.IsNullOrWhiteSpace(CommandWhere))
                {
                    select.AppendFormat(" WHERE {0}", CommandWhere);
                }
            }

            using (var cn = new OracleConnection(ConnectionString))
            {
                cn.Open();
                using (var cmd = new OracleCommand(select.ToString(), cn))
                using (var data = cmd.ExecuteReader())
                {
                    while (data.Read())
                    {
                        var row = dt.NewRow();
                        foreach (var column in includedColumns)
                        {
                            row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(data[map.MapColumnToDestination(column)], column.DataType);
                        }

                        if (dt.Rows.Add(row) == DataTableStore.ABORT)
                        {
                            break;
                        }
                    }
                }
            }

            return dt;
        }

        public override IDataSourceWriter GetWriter()
        {
            return IsSqlMode ? new NullWriterDataSourceProvider { SchemaMap = SchemaMap } : (IDataSourceWriter)new OracleDataSourceWriter(SourceTable) { SchemaMap = SchemaMap };
        }

        public override List<ProviderParameter> GetInitializationParameters()
        {
            return new List<ProviderParameter>
            {
                new ProviderParameter("ConnectionString", ConnectionString, GetConfigKey("ConnectionString")),
                new ProviderParameter("SourceTable", SourceTable, GetConfigKey("SourceTable")),
                new ProviderParameter("Command", Command, GetConfigKey("Command")),
                new ProviderParameter("CommandWhere", CommandWhere, GetConfigKey("CommandWhere")),
                new ProviderParameter("CommandTimeout", CommandTimeout.ToString(CultureInfo.InvariantCulture), GetConfigKey("CommandTimeout")),
            };
        }

        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (var p in parameters)
            {
                AddConfigKey(p.Name, p.ConfigKey);

                switch (p.Name)
                {
                    case "ConnectionString":
                        ConnectionString = p.Value;
                        break;
                    case "SourceTable":
                        SourceTable = p.Value;
                        break;
                    case "Command":
                        Command = p.Value;
                        break;
                    case "CommandWhere":
                        CommandWhere = p.Value;
                        break;
                    case "CommandTimeout":
                        if (int.TryParse(p.Value, out var timeout))
                        {
                            CommandTimeout = timeout;
                        }
                        break;
                }
            }
        }

        public void DisplayConfigurationUI(IntPtr parent)
        {
            var parentControl = Control.FromHandle(parent);

            if (_connectionIf == null)
            {
                _connectionIf = new OracleServerConnectionView();
            }

            _connectionIf.Font = parentControl.Font;
            _connectionIf.Size = new Size(parentControl.Width, parentControl.Height);
            _connectionIf.Location = new Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;
            parentControl.Controls.Add(_connectionIf);
        }

        public bool Validate()
        {
            try
            {
                new SqlSchemaOracleDbProvider(_connectionIf.GetConnectionString(), null).LoadDatabases();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Oracle Provider", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            return false;
        }

        public IDataSourceReader GetReader()
        {
            using (var form = new FConnectBrowse(new SqlSchemaNavigatorControl(new SqlSchemaOracleDbProvider(_connectionIf.GetConnectionString(), null))))
            {
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return null;
                }

                ConnectionString = _connectionIf.GetConnectionString();

                if (form.SelectedSqlObject == null)
                {
                    Command = form.SelectedSqlStatement;
                }
                else
                {
                    SourceTable = form.SelectedSqlObject.ToQualifiedName();
                }

                return this;
            }
        }
    }
}
