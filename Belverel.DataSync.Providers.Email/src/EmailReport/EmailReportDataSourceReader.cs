using System;
using System.Collections.Generic;
using System.ComponentModel;
using Belverel.DataSync.Interfaces;
using Independentsoft.Exchange;

namespace Belverel.DataSync.Providers.Email.EmailReport
{
    /// <summary>
    /// A report target over an Exchange connection: its schema is the Column list, it holds no
    /// rows, and its writer sends the rows it is given as one email.
    /// </summary>
    public class EmailReportDataSourceReader : EmailDataSourceReader, IDataSourceRegistry
    {
        /// <summary>
        /// Key Name of the Item in the Connection Library
        /// </summary>
        [Category("Connection.Library"), Description("Key Name of the Item in the Connection Library"), DisplayName("Key")]
        public string RegistryKey { get; set; }

        public string ToAddress { get; set; }

        public string Subject { get; set; }

        public string HeaderText { get; set; }

        public string Body { get; set; }

        public string FooterText { get; set; }

        /// <summary>
        /// When set the rows are also attached as a CSV file named AttachmentName.
        /// </summary>
        public bool Attachment { get; set; }

        public string AttachmentName { get; set; }

        public List<EmailReportColumn> Columns { get; set; }

        public string DateTimeFormat { get; set; }

        public EmailReportDataSourceReader()
        {
            Columns = new List<EmailReportColumn>();
            EnableAdd = true;
        }

        public override void Initialize(List<ProviderParameter> parameters)
        {
            base.Initialize(parameters);

            // Columns are rebuilt only from the given parameters.
            Columns = new List<EmailReportColumn>();

            foreach (var p in parameters)
            {
                switch (p.Name)
                {
                    case "RegistryKey":
                        RegistryKey = p.Value;
                        break;
                    case "ToAddress":
                        ToAddress = p.Value;
                        break;
                    case "Subject":
                        Subject = p.Value;
                        break;
                    case "HeaderText":
                        HeaderText = p.Value;
                        break;
                    case "Body":
                        Body = p.Value;
                        break;
                    case "FooterText":
                        FooterText = p.Value;
                        break;
                    case "Attachment":
                        Attachment = bool.TryParse(p.Value, out var attach) && attach;
                        break;
                    case "AttachmentName":
                        AttachmentName = p.Value;
                        break;
                    case "DateTimeFormat":
                        DateTimeFormat = p.Value;
                        break;
                    case "Column":
                        {
                            // "display name;full type name"
                            if (string.IsNullOrEmpty(p.Value))
                                continue;

                            var tokens = p.Value.Split(';');
                            Columns.Add(new EmailReportColumn { Name = tokens[0], DataType = tokens.Length > 1 ? tokens[1] : typeof(string).FullName });
                        }
                        break;
                }
            }
        }

        public override List<ProviderParameter> GetInitializationParameters()
        {
            var parameters = base.GetInitializationParameters();

            parameters.Add(new ProviderParameter("RegistryKey", RegistryKey));
            parameters.Add(new ProviderParameter("ToAddress", ToAddress, GetConfigKey("ToAddress")));
            parameters.Add(new ProviderParameter("Subject", Subject, GetConfigKey("Subject")));
            parameters.Add(new ProviderParameter("HeaderText", HeaderText, GetConfigKey("HeaderText")));
            parameters.Add(new ProviderParameter("Body", Body, GetConfigKey("Body")));
            parameters.Add(new ProviderParameter("FooterText", FooterText, GetConfigKey("FooterText")));
            parameters.Add(new ProviderParameter("Attachment", Attachment.ToString(), GetConfigKey("Attachment")));
            parameters.Add(new ProviderParameter("AttachmentName", AttachmentName, GetConfigKey("AttachmentName")));
            parameters.Add(new ProviderParameter("DateTimeFormat", DateTimeFormat, GetConfigKey("DateTimeFormat")));

            foreach (var column in Columns)
            {
                parameters.Add(new ProviderParameter("Column", $"{column.Name};{column.DataType}"));
            }

            return parameters;
        }

        public override DataSchema GetDefaultDataSchema()
        {
            var schema = new DataSchema();

            foreach (var column in Columns)
            {
                schema.Map.Add(new DataSchemaItem(column.Name, Type.GetType(column.DataType), false, false, true, -1));
            }

            return schema;
        }

        /// <summary>
        /// A report holds no rows, so every source row reaches the writer as an add.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            return dt;
        }

        public override IDataSourceWriter GetWriter()
        {
            return new EmailReportDataSourceWriter
            {
                SchemaMap = SchemaMap
            };
        }

        internal Service GetService()
        {
            return GetSerivce();
        }

        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            // The library entry holds the Exchange connection (server, credentials or OAuth); the
            // report settings stay on this reader.
            var connection = provider.Get(RegistryKey);
            if (connection != null)
            {
                base.Initialize(connection.Parameters);
            }
        }

        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            return base.GetInitializationParameters();
        }

        public object GetRegistryInterface()
        {
            // With a library key the connection is edited in the library, so only the columns
            // are shown here.
            if (string.IsNullOrEmpty(RegistryKey))
            {
                return GetConfigurationInterface();
            }

            return new ConnectionPropertiesColumns(this);
        }
    }
}
