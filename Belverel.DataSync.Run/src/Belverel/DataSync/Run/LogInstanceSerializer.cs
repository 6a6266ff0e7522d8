/*
 * Writes the outcome of an execution as an indented UTF-8 XML log and reads the last successful
 * run time back from such a file. WriteLogFile emits an Execution root with run attributes, then a
 * Steps section built from each step's result and a Log section built from each log item.
 * GetLastSuccessfulRun later looks for the LastSuccessfulRunTime attribute on that root. A trace
 * that looks like XML is embedded as nodes when it parses, and is otherwise written as escaped
 * text.
 */
namespace Belverel.DataSync.Run
{
    using Interfaces;
    using Models;
    using Belverel.DataSync.Run.Interfaces;
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;

    internal class LogInstanceSerializer
    {
        public LogInstanceSerializer()
        {
        }

        public static DateTime GetLastSuccessfulRun(string logFileName)
        {
            // This fixed early value stands for "no recorded success" and is returned when the
            // file is missing, is not valid XML, or has no such attribute.
            var dt = DateTime.Parse("1900-01-01 00:00:00.0");

            if (File.Exists(logFileName))
            {
                // Only XmlException is caught; an I/O error or a FormatException from
                // DateTime.Parse goes up to the caller.
                try
                {
                    using (var fs = new FileStream(logFileName, FileMode.Open, FileAccess.Read))
                    {
                        XmlHelpers.ForEachElementWhile(fs, (o, r) =>
                        {
                            if (o == "Execution")
                            {
                                var lastSuccessfulRunTime = XmlHelpers.GetAttributeOrDefault<string>(r, "LastSuccessfulRunTime");
                                if (!String.IsNullOrEmpty(lastSuccessfulRunTime))
                                {
                                    // Times are written in the "u" format, which ends in Z; Parse
                                    // turns this into local time, and ToUniversalTime converts it
                                    // back to UTC.
                                    dt = DateTime.Parse(lastSuccessfulRunTime).ToUniversalTime();
                                    // Returning false once the first value is captured lets the
                                    // scan stop there; every other element returns true so
                                    // scanning continues.
                                    return false;
                                }
                            }
                            return true;
                        });
                    }
                }
                catch (XmlException)
                {
                }
            }

            return dt;
        }

        /// <summary>
        /// File.Create overwrites any existing file of that name, so the previous
        /// LastSuccessfulRunTime can only be read before this call.
        /// </summary>
        public static void WriteLogFile(IExecutionContext context, string logFileName)
        {
            using (var fs = File.Create(logFileName))
            {
                WriteLogFile(context, fs);
            }
        }

        /// <summary>
        /// Disposing the XmlTextWriter at the end also closes the stream passed in, because that
        /// writer closes its underlying stream.
        /// </summary>
        public static void WriteLogFile(IExecutionContext context, Stream fs)
        {
            // new UTF8Encoding() writes no byte-order mark, while WriteStartDocument still
            // declares UTF-8.
            using (var xmlDocument = new XmlTextWriter(fs, new UTF8Encoding()))
            {
                xmlDocument.Formatting = Formatting.Indented;
                xmlDocument.WriteStartDocument();
                xmlDocument.WriteStartElement("Execution");
                xmlDocument.WriteAttributeString("ID", context.InstanceID);
                xmlDocument.WriteAttributeString("Application", ProductInfo.ConnectionRegistryPath);
                xmlDocument.WriteAttributeString("StartTime", context.StartTime.ToString("u"));
                xmlDocument.WriteAttributeString("EndTime", context.EndTime.ToString("u"));
                xmlDocument.WriteAttributeString("LastSuccessfulRunTime", context.LastSuccessfulRun.ToString("u"));
                // A run that stopped processing is recorded as Aborted whatever its RunningStatus;
                // otherwise the status name is written.
                xmlDocument.WriteAttributeString("Result", context.ContinueProcessing ? context.RunningStatus.ToString() : "Aborted");
                xmlDocument.WriteStartElement("Steps");
                foreach (var step in context.Steps)
                {
                    xmlDocument.WriteStartElement("Step");
                    xmlDocument.WriteAttributeString("Name", step.Name);
                    if (step.Result != null)
                    {
                        xmlDocument.WriteAttributeString("Result", step.Result.Type.ToString());
                        xmlDocument.WriteAttributeString("Duration", step.Result.Duration.ToString());
                        // Row and change counts are written only for data sync steps, as decided
                        // by HandlerInfo.IsDataSyncHandler; other steps get only Result and
                        // Duration.
                        if (step.IsDataSyncHandler)
                        {
                            xmlDocument.WriteAttributeString("SourceRows", step.Result.SourceRowCount.ToString());
                            xmlDocument.WriteAttributeString("TargetRows", step.Result.TargetRowCount.ToString());
                            xmlDocument.WriteAttributeString("Adds", step.Result.AddCount.ToString());
                            xmlDocument.WriteAttributeString("Updates", step.Result.UpdateCount.ToString());
                            xmlDocument.WriteAttributeString("Deletes", step.Result.DeleteCount.ToString());
                        }

                        // Only failed steps get an Exception child, which holds the message and
                        // any trace.
                        if (step.Result.Type == StepTaskResult.Failure)
                        {
                            xmlDocument.WriteStartElement("Exception");
                            xmlDocument.WriteElementString("Message", step.Result.Message);
                            if (step.Result.HasTrace)
                            {
                                if (step.Result.HasXmlTrace)
                                {
                                    try
                                    {
                                        // With XmlResolver set to null, parsing a trace does not
                                        // fetch external resources such as DTDs.
                                        var xmlparse = new XmlDocument { XmlResolver = null };
                                        xmlparse.LoadXml(step.Result.Trace);
                                        // LoadXml finishes before anything is written, so a trace
                                        // that looks like XML but fails to parse leaves no partial
                                        // output, and the catch writes it as escaped text.
                                        xmlparse.WriteContentTo(xmlDocument);
                                    }
                                    catch (XmlException)
                                    {
                                        xmlDocument.WriteString(step.Result.Trace);
                                    }
                                }
                                else
                                {
                                    xmlDocument.WriteString(step.Result.Trace);
                                }
                            }
                            xmlDocument.WriteEndElement();
                        }
                    }
                    xmlDocument.WriteEndElement();
                }
                xmlDocument.WriteEndElement();
                xmlDocument.WriteStartElement("Log");

                foreach (var item in context.LogItems)
                {
                    xmlDocument.WriteStartElement("LogItem");
                    xmlDocument.WriteAttributeString("EventDateTime", item.EventDateTime.ToString("u"));
                    xmlDocument.WriteAttributeString("Severity", item.Severity.ToString());

                    // StepName is left out when empty, and Title is written only when it differs
                    // from StepName, so a missing Title means it matched StepName.
                    if (!string.IsNullOrEmpty(item.StepName))
                    {
                        xmlDocument.WriteAttributeString("StepName", item.StepName);
                    }
                    if (!string.Equals(item.StepName, item.Title))
                    {
                        xmlDocument.WriteAttributeString("Title", item.Title);
                    }

                    xmlDocument.WriteAttributeString("Message", item.Message);
                    // Item traces follow the same XML-or-text rule as step traces, but they go
                    // straight inside LogItem rather than inside an Exception element.
                    if (item.HasTrace)
                    {
                        if (item.HasXmlTrace)
                        {
                            try
                            {
                                var xmlparse = new XmlDocument { XmlResolver = null };
                                xmlparse.LoadXml(item.Trace);
                                xmlparse.WriteContentTo(xmlDocument);
                            }
                            catch (XmlException)
                            {
                                xmlDocument.WriteString(item.Trace);
                            }
                        }
                        else
                        {
                            xmlDocument.WriteString(item.Trace);
                        }
                    }
                    xmlDocument.WriteEndElement();
                }
                // These two closes end Log and then the Execution root, before the document is
                // finished and flushed.
                xmlDocument.WriteEndElement();
                xmlDocument.WriteEndElement();
                xmlDocument.WriteEndDocument();
                xmlDocument.Flush();
            }
        }
    }
}
