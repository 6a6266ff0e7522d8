/*
 * Base for generators that write a model of entities and associations to a text stream. Every
 * RenderTemplate overload ends in the protected WriteTemplate. That method copies its arguments
 * into the public fields and then calls the parameterless WriteTemplate, which a subclass
 * overrides to emit output through Response and the other fields. The file overload writes to a
 * newly created file, and the string overload writes into memory and returns the text decoded as
 * UTF-8. The fields are shared instance state, so one instance cannot render two templates at the
 * same time without one overwriting the other's inputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using DatabaseSchema.SqlSchemaNavigator;

namespace Belverel.BDC.Common
{
    public abstract class StreamWriterTemplateBase
    {
        /// <summary>
        /// Set from the writer argument on each render; the subclass writes its output here.
        /// </summary>
        public StreamWriter Response;
        public List<Entity> Entities;
        public List<Association> Associations;
        /// <summary>
        /// QualifyParameter reads the provider from this field, so it works only after a render
        /// that was given a connection.
        /// </summary>
        public SqlDatabase Connection;
        public Assembly Proxy;
        public string DatasourceName;
        public string DefaultNamespace;
        public string WsdlUrl;
        public SystemProperties SystemProperties;
        public LobConnection LobConnection;

        protected StreamWriterTemplateBase()
        {
        }


        /// <summary>
        /// Render the template to a file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="connection"></param>
        /// <param name="proxy"></param>
        /// <param name="defaultNamespce"></param>
        /// <param name="wsdlUrl"></param>
        /// <param name="datasourceName"></param>
        /// <param name="systemProperties"></param>
        public void RenderTemplate(string fileName, SqlDatabase connection, Assembly proxy, string datasourceName,
                                   string defaultNamespce, string wsdlUrl, LobConnection lobConnection,
                                   SystemProperties systemProperties, List<Entity> entities,
                                   List<Association> associations)
        {
            // File.CreateText replaces any existing file. The using block disposes the writer,
            // flushing and closing the file, even when rendering throws.
            using (StreamWriter sw = File.CreateText(fileName))
            {
                RenderTemplate(sw, connection, proxy, datasourceName, defaultNamespce, wsdlUrl, lobConnection,
                               systemProperties, entities, associations);
            }
        }

        /// <summary>
        /// Render a template to a string buffer
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="proxy"></param>
        /// <param name="defaultNamespce"></param>
        /// <param name="wsdlUrl"></param>
        /// <param name="datasourceName"></param>
        /// <returns></returns>
        /// <param name="systemProperties"></param>
        /// <param name="entities"></param>
        /// <param name="associations"></param>
        public string RenderTemplate(SqlDatabase connection, Assembly proxy, string datasourceName,
                                     string defaultNamespce, string wsdlUrl, LobConnection lobConnection,
                                     SystemProperties systemProperties, List<Entity> entities,
                                     List<Association> associations)
        {
            // Returned as empty only if the read step produces no text. If rendering throws, the
            // exception propagates and nothing is returned.
            string output = String.Empty;
            using (MemoryStream stream = new MemoryStream())
            {
                // new UTF8Encoding() writes no byte order mark, so the stream holds only the
                // generated text.
                using (StreamWriter sw = new StreamWriter(stream, new UTF8Encoding()))
                {
                    try
                    {
                        RenderTemplate(sw, connection, proxy, datasourceName, defaultNamespce, wsdlUrl, lobConnection,
                                       systemProperties, entities, associations);
                        // The flush moves buffered text into the MemoryStream before it is
                        // rewound. Without it, the reader could see only part of the output.
                        sw.Flush();

                        // Rewinds the stream so ReadToEnd starts from the first byte written.
                        stream.Position = 0;

                        using (StreamReader sr = new StreamReader(stream, new UTF8Encoding()))
                        {
                            output = sr.ReadToEnd();
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    finally
                    {
                        if (sw != null)
                            sw.Close();

                        if (stream != null)
                            stream.Close();
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Render the template using the specified StreamWriter writer.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="connection"></param>
        /// <param name="proxy"></param>
        /// <param name="defaultNamespce"></param>
        /// <param name="wsdlUrl"></param>
        /// <param name="datasourceName"></param>
        /// <param name="systemProperties"></param>
        /// <param name="entities"></param>
        /// <param name="associations"></param>
        public void RenderTemplate(StreamWriter writer, SqlDatabase connection, Assembly proxy, string datasourceName,
                                   string defaultNamespce, string wsdlUrl, LobConnection lobConnection,
                                   SystemProperties systemProperties, List<Entity> entities,
                                   List<Association> associations)
        {
            // Does not flush or close the writer; the caller owns it, as the two overloads above
            // show by disposing or flushing it themselves.
            WriteTemplate(writer, connection, proxy, datasourceName, defaultNamespce, wsdlUrl, lobConnection,
                          systemProperties, entities, associations);
        }

        /// <summary>
        /// Provide the implementation for the template in the inheriting class.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="connection"></param>
        /// <param name="proxy"></param>
        /// <param name="defaultNamespce"></param>
        /// <param name="wsdlUrl"></param>
        /// <param name="datasourceName"></param>
        /// <param name="systemProperties"></param>
        /// <param name="entities"></param>
        /// <param name="associations"></param>
        protected void WriteTemplate(StreamWriter writer, SqlDatabase connection, Assembly proxy, string datasourceName,
                                     string defaultNamespce, string wsdlUrl, LobConnection lobConnection,
                                     SystemProperties systemProperties, List<Entity> entities,
                                     List<Association> associations)
        {
            // The inputs are stored by reference, so the subclass works on the caller's lists, not
            // copies. The values also remain set after rendering returns.
            Response = writer;
            Entities = entities;
            Connection = connection;
            Proxy = proxy;
            DatasourceName = datasourceName;
            DefaultNamespace = defaultNamespce;
            WsdlUrl = wsdlUrl;
            LobConnection = lobConnection;
            SystemProperties = systemProperties;
            Associations = associations;

            // The subclass override runs only after every field has been assigned.
            WriteTemplate();
        }

        /// <summary>
        /// Inheriting classes must override this method.
        /// </summary>
        protected virtual void WriteTemplate()
        {
        }

        public string QualifyParameter(string name)
        {
            if (Connection.Provider.ParameterMarker.Length == 1)
            {
                return string.Format("@{0}", name);
            }

            return string.Format(Connection.Provider.ParameterMarker, name);
        }
    }
}
