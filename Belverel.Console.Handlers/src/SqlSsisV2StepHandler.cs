/*
 * Runs a package from the SQL Server Integration Services catalog and reports its outcome as a
 * step result. Execute expands tokens in the step data and opens one SqlConnection that every
 * catalog call shares. It creates an execution, sets each named parameter on it, starts it, and
 * then polls its status, relaying new event messages to the step log until a terminal status
 * appears. The two TransformMessage overloads turn the step data into XML and read it back, using
 * the Command and Parameter layout that each expects from the other.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.Data.SqlClient;

namespace Belverel.Console.Handlers
{
    /// <summary>
    /// Registers the handler for the designer under the display name shown, with
    /// SqlSsisV2StepHandlerData as its editable settings.
    /// </summary>
    [DesignerAttribute(DisplayName = "SQL SSIS Project", Description = "Executes a SSIS Project on a SQL SSIS Server.")]
    public class SqlSsisV2StepHandler : StepHandler<SqlSsisV2StepHandlerData>
    {
        /// <summary>
        /// Returns Success only when the execution ends as succeeded or completed with warnings.
        /// Failed, canceled and unexpected endings return Failure, and SQL or conversion errors
        /// propagate as exceptions.
        /// </summary>
        public override StepExecuteResult Execute(SqlSsisV2StepHandlerData data)
        {
            // The expanded connection string is resolved through SecureSqlConnectionString and
            // written back into data. The other fields are also overwritten in place, so the
            // caller's instance holds expanded values afterwards.
            data.SQLConnectionString = new SecureSqlConnectionString(SecurityServiceForDataSync,  Tokeniser.Expand(data.SQLConnectionString, Tokens)).GetConnectionString();
            data.FolderName = Tokeniser.Expand(data.FolderName, Tokens);
            data.ProjectName = Tokeniser.Expand(data.ProjectName, Tokens);
            data.PackageName = Tokeniser.Expand(data.PackageName, Tokens);
            data.EnvironmentID = Tokeniser.Expand(data.EnvironmentID, Tokens);

            // Both the name and the value are expanded, so a token can produce a parameter name. A
            // name that expands to empty is skipped when parameters are sent.
            foreach (SqlSsisV2InputParameter p in data.Parameters)
            {
                p.Name = Tokeniser.Expand(p.Name, Tokens);
                p.Value = Tokeniser.Expand(p.Value, Tokens);
            }

            // status keeps the polling loop running, and result records whether the terminal
            // status counts as success. Both change only in the switch below.
            var status = true;
            var result = false;

            long lastMessageId = 0;

            using (var connection = new SqlConnection(data.SQLConnectionString))
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                // The catalog requires this order: create the execution, set its parameter values,
                // then start it. Values set after start_execution would not reach the running
                // package.
                var operationid = CreateOperation(connection, data);

                LogInformationMessage("SqlSsisV2StepHandler.CreateOperation", operationid.ToString());

                // Parameters with an empty name are dropped here, the same filter TransformMessage
                // uses when writing XML.
                foreach (SqlSsisV2InputParameter parameter in data.Parameters.Where(p => !string.IsNullOrEmpty(p.Name)))
                {
                    AddOperationParameter(connection, operationid, parameter);
                    LogInformationMessage("SqlSsisV2StepHandler.AddOperationParameter", parameter.Name);
                }

                StartOperation(connection, operationid);
                LogInformationMessage("SqlSsisV2StepHandler.StartOperation", operationid.ToString());

                // Polls roughly every 200 ms. Event messages are fetched only while the status is
                // non-terminal, and the final flush after the loop picks up whatever was logged in
                // between.
                do
                {
                    try
                    {
                        // Cancellation is checked before each poll, inside the try, so a cancel
                        // request stops the server-side operation before the exception leaves this
                        // method.
                        ThrowIfCancellationRequested();
                        var operationstatus = GetOperationStatus(connection, operationid);

                        switch (operationstatus)
                        {
                            // Ending statuses that count as failure: the loop stops but result
                            // stays false.
                            case SqlSsisV2.OperationStatus.Failed:
                            case SqlSsisV2.OperationStatus.Canceled:
                            case SqlSsisV2.OperationStatus.Unexpected:
                                status = false;
                                break;
                            // Warnings are treated like success, so a package that completes with
                            // warnings still makes the step succeed.
                            case SqlSsisV2.OperationStatus.Succeeded:
                            case SqlSsisV2.OperationStatus.CompletedWithWarnings:
                                status = false;
                                result = true;
                                break;

                            // Any other status, including the 0 that GetOperationStatus returns
                            // for a missing value, is treated as still running.
                            default:
                                lastMessageId = LogEventMessages(connection, lastMessageId, operationid);
                                Thread.Sleep(TimeSpan.FromMilliseconds(200));
                                break;
                        }
                    }
                    catch(OperationCanceledException)
                    {
                        // StopOperation swallows SqlException, so the rethrown
                        // OperationCanceledException is what the caller sees even if the stop call
                        // fails.
                        StopOperation(connection, operationid);
                        LogInformationMessage("SqlSsisV2StepHandler.StopOperation", operationid.ToString());
                        throw;
                    }
                    
                }
                while (status);

                // Fetches messages written after the last poll, so the log also holds the events
                // from the execution's final moments.
                lastMessageId = LogEventMessages(connection, lastMessageId, operationid);
            }

            if (!result)
            {
                return StepExecuteResult.Failure;
            }

            return StepExecuteResult.Success;
        }

        /// <summary>
        /// Writes a single Command element with the step settings as attributes and a nested
        /// Parameters element. Each parameter with a non-empty name becomes a Parameter element
        /// whose text is the value.
        /// </summary>
        public override string TransformMessage(SqlSsisV2StepHandlerData message)
        {
            using (var msx = new MemoryStream())
            {
                // UTF8Encoding's parameterless constructor emits no byte-order mark, so the string
                // read back below starts directly with the Command element.
                var xmlWriter = new XmlTextWriter(msx, new UTF8Encoding())
                {
                    Formatting = Formatting.Indented
                };
                xmlWriter.WriteStartElement("Command");
                xmlWriter.WriteAttributeString("SQLConnectionString", message.SQLConnectionString);
                xmlWriter.WriteAttributeString("FolderName", message.FolderName);
                xmlWriter.WriteAttributeString("ProjectName", message.ProjectName);
                xmlWriter.WriteAttributeString("PackageName", message.PackageName);
                xmlWriter.WriteAttributeString("Use32BitRuntime", message.Use32BitRuntime.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteAttributeString("EnvironmentID", message.EnvironmentID);
                xmlWriter.WriteStartElement("Parameters");

                foreach (SqlSsisV2InputParameter parameter in message.Parameters)
                {
                    if (!string.IsNullOrEmpty(parameter.Name))
                    {
                        xmlWriter.WriteStartElement("Parameter");
                        xmlWriter.WriteAttributeString("Name", parameter.Name);
                        xmlWriter.WriteAttributeString("Type", parameter.Type.ToString());
                        xmlWriter.WriteAttributeString("DataType", parameter.DataType.ToString());
                        xmlWriter.WriteString(parameter.Value);
                        xmlWriter.WriteEndElement();
                    }
                }

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();

                // Flush pushes the buffered XML into the stream, and Seek rewinds to the start.
                // Without both steps the reader would return an empty or partial string.
                xmlWriter.Flush();
                msx.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(msx, new UTF8Encoding()))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Rebuilds step data from the XML that the other overload writes. Element names match
        /// case-insensitively, and a null or empty message yields a fresh default instance.
        /// </summary>
        public override SqlSsisV2StepHandlerData TransformMessage(string message)
        {
            var data = new SqlSsisV2StepHandlerData();

            if (!string.IsNullOrEmpty(message))
            {
                // Cleared so that the result holds only the parameters read from the XML.
                data.Parameters.Clear();

                using (var sr = new StringReader(message))
                {
                    // DTDs are ignored and no external resources are resolved while the message is
                    // parsed.
                    var reader = new XmlTextReader(sr)
                    {
                        DtdProcessing = DtdProcessing.Ignore,
                        XmlResolver = null
                    };
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name.Equals("Command", StringComparison.OrdinalIgnoreCase))
                            {
                                data.SQLConnectionString = XmlHelper.GetAttributeVal<string>(reader, "SQLConnectionString");
                                data.FolderName = XmlHelper.GetAttributeVal<string>(reader, "FolderName");
                                data.ProjectName = XmlHelper.GetAttributeVal<string>(reader, "ProjectName");
                                data.PackageName = XmlHelper.GetAttributeVal<string>(reader, "PackageName");
                                data.Use32BitRuntime = XmlHelper.GetAttributeVal<string>(reader, "Use32BitRuntime");
                                data.EnvironmentID = XmlHelper.GetAttributeVal<string>(reader, "EnvironmentID");
                            }

                            if (reader.Name.Equals("Parameter", StringComparison.OrdinalIgnoreCase))
                            {
                                // Initializer assignments run in order, so the Name, Type and
                                // DataType attributes are read before ReadElementContentAsString
                                // moves the reader off the element. Enum.Parse ignores case, but
                                // it throws if the attribute is missing or names no member.
                                data.Parameters.Add(
                                    new SqlSsisV2InputParameter
                                    {
                                        Name = XmlHelper.GetAttributeVal<string>(reader, "Name"),
                                        Type = (SqlSsisV2InputParameterType)Enum.Parse(typeof(SqlSsisV2InputParameterType), XmlHelper.GetAttributeVal<string>(reader, "Type"), true),
                                        DataType = (SqlSsisV2InputParameterDataType)Enum.Parse(typeof(SqlSsisV2InputParameterDataType), XmlHelper.GetAttributeVal<string>(reader, "DataType"), true),
                                        Value = reader.ReadElementContentAsString()
                                    });
                            }
                        }
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Logs every event message of the operation with an id above messageid and returns the
        /// highest id it saw. It returns the input unchanged if no rows come back, so each poll
        /// asks only for newer messages.
        /// </summary>
        private long LogEventMessages(SqlConnection connection, long messageid, long operationid)
        {
            using (var cmd = connection.CreateCommand())
            {
                // Rows are ordered by id, so the last row read holds the largest id, and that id
                // becomes the return value.
                cmd.CommandText = "SELECT * FROM [catalog].[event_messages] WHERE [event_message_id] > @p0 AND [operation_id] = @p1 ORDER BY [event_message_id]";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@p0", messageid);
                cmd.Parameters.AddWithValue("@p1", operationid);

                using (SqlDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        messageid = DbHelper.GetVal<long>(r, "event_message_id");

                        var message_type = DbHelper.GetVal<int>(r, "message_type");
                        var event_name = DbHelper.GetVal<string>(r, "event_name");
                        var message_source_name = DbHelper.GetVal<string>(r, "message_source_name");
                        var subcomponent_name = DbHelper.GetVal<string>(r, "subcomponent_name");
                        var message = DbHelper.GetVal<string>(r, "message");
                        var message_code = DbHelper.GetVal<string>(r, "message_code");
                        string result = null;

                        // For example, source "Load", event "OnError" and subcomponent "Sink" give
                        // "Load-OnError-Sink". An empty subcomponent leaves "Load-OnError".
                        var source_name = message_source_name + "-" + event_name;
                        if (!String.IsNullOrEmpty(subcomponent_name))
                        {
                            source_name = source_name + "-" + subcomponent_name;
                        }

                        if (!String.IsNullOrEmpty(message_code))
                        {
                            message = message + " [" + message_code + "]";
                        }

                        // Text longer than 300 characters moves whole into the log's third
                        // argument. The short message becomes the message code, or the source name
                        // when there is no code.
                        if (message.Length > 300)
                        {
                            result = message;
                            message = message_code;

                            if (string.IsNullOrEmpty(message))
                            {
                                message = source_name;
                            }
                        }

                        // Source names are cut to 255 characters, for example a 300-character name
                        // keeps only its first 255.
                        if (source_name.Length > 255)
                        {
                            source_name = source_name.Substring(0, 255);
                        }

                        switch (message_type)
                        {
                            case SqlSsisV2.EventMessage.Warning: //-- 110
                                LogWarningMessage(source_name, message, result);
                                break;
                            case SqlSsisV2.EventMessage.Error: //-- 120
                                LogErrorMessage(source_name, message, result);
                                break;
                            default:
                                LogInformationMessage(source_name, message, result);
                                break;
                        }
                    }
                }
            }

            return messageid;
        }

        /// <summary>
        /// Reads the status column of the execution row. It returns 0 when the value is NULL, and
        /// also when no row matches, because Convert.ToInt32 turns null into 0.
        /// </summary>
        private int GetOperationStatus(SqlConnection connection, long operationid)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT [Status] FROM [catalog].[executions] WHERE [execution_id] = @p0";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@p0", operationid);

                var data = cmd.ExecuteScalar();

                if (data != DBNull.Value)
                {
                    return Convert.ToInt32(data);
                }
            }

            return 0;
        }

        /// <summary>
        /// start_execution begins the run and does not wait for the package to finish. Completion
        /// is detected by the polling loop in Execute.
        /// </summary>
        private void StartOperation(SqlConnection connection, long operationid)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "[catalog].[start_execution]";
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@execution_id", operationid);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Asks the catalog to stop the operation. Any SqlException is swallowed so that this
        /// cleanup never replaces the cancellation the caller rethrows.
        /// </summary>
        private void StopOperation(SqlConnection connection, long operationid)
        {
            try
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "[catalog].[stop_operation]";
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@operation_id", operationid);

                    cmd.ExecuteNonQuery();
                }
            }
            catch (SqlException)
            {
                //  Failed to Stop Operation...
            }
        }

        /// <summary>
        /// Sends one parameter value to the created execution, converted to the CLR type that
        /// matches its declared data type so the catalog receives a typed value.
        /// </summary>
        private static void AddOperationParameter(SqlConnection connection, long operationid, SqlSsisV2InputParameter parameter)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "[catalog].[set_execution_parameter_value]";
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@execution_id", operationid);
                // In the SSIS catalog, object type 50 marks a system (execution) parameter and 30
                // a package parameter. Every non-System parameter is sent as a package parameter.
                cmd.Parameters.AddWithValue("@object_type", parameter.Type == SqlSsisV2InputParameterType.System ? 50 : 30);
                cmd.Parameters.AddWithValue("@parameter_name", parameter.Name);

                // The float and DateTime parses and the Convert calls use the current culture, so
                // a value such as "1,5" reads differently depending on the host's regional
                // settings. Out-of-range integers throw OverflowException before start_execution
                // runs.
                switch (parameter.DataType)
                {
                    case SqlSsisV2InputParameterDataType.Decimal:
                        cmd.Parameters.AddWithValue("@parameter_value", Decimal.Parse(parameter.Value, SqlSsisV2ConversionNumberStyles.Number, CultureInfo.CurrentCulture));
                        break;
                    case SqlSsisV2InputParameterDataType.Single:
                        cmd.Parameters.AddWithValue("@parameter_value", float.Parse(parameter.Value, SqlSsisV2ConversionNumberStyles.Number, CultureInfo.CurrentCulture));
                        break;
                    case SqlSsisV2InputParameterDataType.Double:
                        cmd.Parameters.AddWithValue("@parameter_value", double.Parse(parameter.Value, SqlSsisV2ConversionNumberStyles.Number, CultureInfo.CurrentCulture));
                        break;
                    case SqlSsisV2InputParameterDataType.DateTime:
                        cmd.Parameters.AddWithValue("@parameter_value", DateTime.Parse(parameter.Value, CultureInfo.CurrentCulture));
                        break;
                    case SqlSsisV2InputParameterDataType.Boolean:
                        cmd.Parameters.AddWithValue("@parameter_value", BooleanHelper.GetBoolValue(parameter.Value));
                        break;
                    case SqlSsisV2InputParameterDataType.Byte:
                        cmd.Parameters.AddWithValue("@parameter_value",   Convert.ToByte(parameter.Value));
                        break;
                    case SqlSsisV2InputParameterDataType.SByte:
                        cmd.Parameters.AddWithValue("@parameter_value", Convert.ToSByte(parameter.Value));
                        break;
                    case SqlSsisV2InputParameterDataType.Int8:
                        cmd.Parameters.AddWithValue("@parameter_value", Convert.ToByte(parameter.Value));
                        break;
                    case SqlSsisV2InputParameterDataType.Int16:
                        cmd.Parameters.AddWithValue("@parameter_value", Convert.ToInt16(parameter.Value));
                        break;
                    case SqlSsisV2InputParameterDataType.Int32:
                        cmd.Parameters.AddWithValue("@parameter_value", Convert.ToInt32(parameter.Value));
                        break;
                    case SqlSsisV2InputParameterDataType.Int64:
                        cmd.Parameters.AddWithValue("@parameter_value", Convert.ToInt64(parameter.Value));
                        break;
                    case SqlSsisV2InputParameterDataType.UInt32:
                        cmd.Parameters.AddWithValue("@parameter_value", Convert.ToUInt32(parameter.Value));
                        break;
                    case SqlSsisV2InputParameterDataType.UInt64:
                        cmd.Parameters.AddWithValue("@parameter_value", Convert.ToUInt64(parameter.Value));
                        break;
                    // Data types without a case here, such as strings, are passed on as the raw
                    // text value.
                    default:
                        cmd.Parameters.AddWithValue("@parameter_value", parameter.Value);
                        break;
                }

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates the execution and returns the id that the catalog writes to the output
        /// parameter. That id is then used for every later parameter, start, status, message and
        /// stop call.
        /// </summary>
        private static long CreateOperation(SqlConnection connection, SqlSsisV2StepHandlerData data)
        {
            // The output parameter must be declared as BigInt with direction Output so that its
            // Value is filled in once ExecuteNonQuery returns.
            var parameter = new SqlParameter("@execution_id", SqlDbType.BigInt)
            {
                Direction = ParameterDirection.Output
            };

            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "[catalog].[create_execution]";
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@package_name", data.PackageName);
                cmd.Parameters.Add(parameter);
                cmd.Parameters.AddWithValue("@folder_name", DbHelper.OrDBNull(data.FolderName));
                cmd.Parameters.AddWithValue("@project_name", DbHelper.OrDBNull(data.ProjectName));
                cmd.Parameters.AddWithValue("@use32bitruntime", BooleanHelper.GetBoolValue(data.Use32BitRuntime));
                // An empty EnvironmentID sends NULL, meaning no environment reference. Any other
                // value must parse as a 64-bit integer, otherwise Convert.ToInt64 throws before
                // the execution is created.
                cmd.Parameters.AddWithValue("@reference_id", String.IsNullOrEmpty(data.EnvironmentID) ? (object)DBNull.Value : Convert.ToInt64(data.EnvironmentID));

                cmd.ExecuteNonQuery();
            }

            return Convert.ToInt64(parameter.Value);
        }
    }
}
