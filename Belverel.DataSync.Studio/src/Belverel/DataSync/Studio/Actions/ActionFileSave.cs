using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;

namespace Belverel.DataSync.Studio.Actions
{
    /// <summary>
    /// File > Save: writes the project to its file (Save As when it has none yet) in the /Project
    /// format ProjectLoader reads.
    /// </summary>
    internal class ActionFileSave : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            if (string.IsNullOrEmpty(Project.Current.FileName))
            {
                return new ActionFileSaveAs().ExecuteAppAction(state);
            }

            SaveProject(state, Project.Current.FileName);
            return UIActionResult.Success;
        }

        internal void SaveProject(IUIContext state, string fileName)
        {
            ProjectWriter.Write(fileName, state.GetDataSchema(false), state.SourceSchema, state.DestSchema, state.GetSourceTransformCode(), state.GetAutomationCode());
            state.SaveProject(fileName);
            state.Dirty(false);
            state.RecentManager.AddProjectFile(fileName);
        }
    }

    /// <summary>
    /// File > Save As: asks for a file name, then saves there.
    /// </summary>
    internal class ActionFileSaveAs : ActionFileSave
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            using (var dialog = new SaveFileDialog())
            {
                dialog.Filter = "Data Sync Project Files (*.dsprj)|*.dsprj|All Files (*.*)|*.*";
                dialog.CheckPathExists = true;
                dialog.Title = "Save Project As";
                dialog.FileName = Project.Current.FileName;

                if (dialog.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    SaveProject(state, dialog.FileName);
                    return UIActionResult.Success;
                }
            }

            return UIActionResult.Failure;
        }
    }

    /// <summary>
    /// Writes Project.Current as a .dsprj document: the element and attribute names are those
    /// ProjectLoader reads.
    /// </summary>
    internal static class ProjectWriter
    {
        public static void Write(string fileName, DataSchema map, DataSchema sourceColumns, DataSchema destColumns, string sourceTransform, string automationSource)
        {
            var p = Project.Current;
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };

            using (var xw = XmlWriter.Create(fileName, settings))
            {
                xw.WriteStartDocument();
                xw.WriteStartElement("Project");
                Attr(xw, "Name", p.ProjectName);
                Attr(xw, "Version", p.Version);
                Attr(xw, "ConnectionLibrary", p.ConnectionLibrary);
                Attr(xw, "Source", p.Source);
                xw.WriteAttributeString("ChangeSetMode", p.ChangeSetMode.ToString());
                xw.WriteAttributeString("SyncOption", p.SyncOption.ToString());
                xw.WriteAttributeString("ExecutionMode", p.ExecutionMode.ToString());
                xw.WriteAttributeString("SyncFailOnError", p.SyncFailOnError.ToString());
                xw.WriteAttributeString("IgnoreCase", p.IgnoreCase.ToString());
                xw.WriteAttributeString("IgnoreWhiteSpace", p.IgnoreWhiteSpace.ToString());
                xw.WriteAttributeString("IgnoreInvalidXmlChars", p.IgnoreInvalidXmlChars.ToString());
                xw.WriteAttributeString("OverrideSSLCheck", p.OverrideSSLCheck.ToString());
                xw.WriteAttributeString("EmptyStringAndNullAreEqual", p.EmptyStringAndNullAreEqual.ToString());
                xw.WriteAttributeString("DuplicateKeyMode", p.DuplicateKeyMode.ToString());

                if (p.Assembiles != null && p.Assembiles.Count > 0)
                {
                    xw.WriteStartElement("Assembiles");
                    foreach (var a in p.Assembiles)
                        xw.WriteElementString("Assembly", a);
                    xw.WriteEndElement();
                }

                if (p.Properties != null && p.Properties.Count > 0)
                {
                    xw.WriteStartElement("Properties");
                    foreach (var pp in p.Properties)
                    {
                        xw.WriteStartElement("Property");
                        Attr(xw, "Name", pp.Name);
                        Attr(xw, "Value", pp.Value);
                        xw.WriteEndElement();
                    }
                    xw.WriteEndElement();
                }

                if (!string.IsNullOrWhiteSpace(automationSource))
                {
                    xw.WriteStartElement("AutomationSource");
                    xw.WriteCData(automationSource);
                    xw.WriteEndElement();
                }

                if (p.SourceData != null)
                {
                    xw.WriteStartElement("DataSource");
                    xw.WriteAttributeString("Direction", "Source");
                    WriteReader(xw, p.SourceData, sourceColumns);

                    if (!string.IsNullOrWhiteSpace(sourceTransform))
                    {
                        xw.WriteStartElement("Transform");
                        xw.WriteCData(sourceTransform);
                        xw.WriteEndElement();
                    }

                    if (!string.IsNullOrWhiteSpace(p.SourceData.FilterExpression))
                        xw.WriteElementString("FilterExpression", p.SourceData.FilterExpression);

                    if (p.CalculatedColumns != null && p.CalculatedColumns.Count > 0)
                    {
                        xw.WriteStartElement("CalculatedColumns");
                        foreach (var cc in p.CalculatedColumns)
                        {
                            xw.WriteStartElement("CalculatedColumn");
                            Attr(xw, "Name", cc.Name);
                            Attr(xw, "DataType", cc.DataType);
                            xw.WriteString(cc.Expression ?? string.Empty);
                            xw.WriteEndElement();
                        }
                        xw.WriteEndElement();
                    }

                    if (p.Lookups != null && p.Lookups.Count > 0)
                    {
                        xw.WriteStartElement("Lookups");
                        foreach (var l in p.Lookups)
                        {
                            xw.WriteStartElement("Lookup");
                            Attr(xw, "Name", l.Name);
                            Attr(xw, "FromColumn", l.FromColumn);
                            Attr(xw, "FromColumnDisplayName", l.FromColumnDisplayName);
                            Attr(xw, "ToColumn", l.ToColumn);
                            Attr(xw, "ToColumnDisplayName", l.ToColumnDisplayName);
                            Attr(xw, "DataType", l.DataType?.FullName);
                            if (l.DataSource != null)
                            {
                                xw.WriteStartElement("DataSource");
                                WriteReader(xw, l.DataSource, null);
                                xw.WriteEndElement();
                            }
                            xw.WriteEndElement();
                        }
                        xw.WriteEndElement();
                    }

                    xw.WriteEndElement();
                }

                if (p.DestData != null)
                {
                    xw.WriteStartElement("DataSource");
                    xw.WriteAttributeString("Direction", "Destination");
                    WriteReader(xw, p.DestData, destColumns);
                    xw.WriteEndElement();
                }

                if (map != null)
                {
                    xw.WriteStartElement("DataSourceMap");
                    var props = typeof(DataSchemaItem).GetProperties(BindingFlags.Public | BindingFlags.Instance);
                    foreach (var item in map.Map)
                    {
                        xw.WriteStartElement("Map");
                        foreach (var prop in props)
                        {
                            if (!prop.CanRead || !prop.CanWrite || prop.GetIndexParameters().Length > 0)
                                continue;
                            var value = prop.GetValue(item, null);
                            if (value == null)
                                continue;
                            Attr(xw, prop.Name, value is Type t ? t.FullName : Convert.ToString(value, CultureInfo.InvariantCulture));
                        }
                        xw.WriteEndElement();
                    }
                    xw.WriteEndElement();
                }

                xw.WriteEndElement();
                xw.WriteEndDocument();
            }
        }

        private static void WriteReader(XmlWriter xw, IDataSourceReader reader, DataSchema columns)
        {
            var type = reader.GetType();
            // "Type,Assembly" with no space: ProjectLoader splits on the comma without trimming.
            xw.WriteAttributeString("Type", $"{type.FullName},{type.Assembly.GetName().Name}");
            xw.WriteAttributeString("EnableAdd", reader.EnableAdd.ToString());
            xw.WriteAttributeString("EnableUpdate", reader.EnableUpdate.ToString());
            xw.WriteAttributeString("EnableDelete", reader.EnableDelete.ToString());

            xw.WriteStartElement("Initialization");
            foreach (var parameter in reader.GetInitializationParameters() ?? new System.Collections.Generic.List<ProviderParameter>())
            {
                xw.WriteStartElement("Parameter");
                Attr(xw, "Name", parameter.Name);
                Attr(xw, "Value", parameter.Value);
                Attr(xw, "ConfigKey", parameter.ConfigKey);
                xw.WriteEndElement();
            }
            xw.WriteEndElement();

            var initXml = reader.GetInitializationXml();
            if (!string.IsNullOrEmpty(initXml))
            {
                xw.WriteStartElement("InitializationData");
                xw.WriteRaw(initXml);
                xw.WriteEndElement();
            }

            if (columns != null && columns.Map.Count > 0)
            {
                xw.WriteStartElement("Columns");
                foreach (var c in columns.Map)
                {
                    // Calculated (dynamic) columns are saved under CalculatedColumns, lookup columns under Lookups; both are added again on load.
                    if (c.Dynamic || c.Lookup) continue;
                    xw.WriteStartElement("Column");
                    Attr(xw, "Name", c.ColumnName ?? c.ColumnNameA);
                    Attr(xw, "DisplayName", c.ColumnDisplayNameA);
                    Attr(xw, "DataType", c.DataType?.FullName);
                    xw.WriteAttributeString("AllowNull", c.AllowNull.ToString());
                    xw.WriteAttributeString("Unique", c.Unique.ToString());
                    xw.WriteAttributeString("Length", c.Length.ToString(CultureInfo.InvariantCulture));
                    xw.WriteEndElement();
                }
                xw.WriteEndElement();
            }
        }

        private static void Attr(XmlWriter xw, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                xw.WriteAttributeString(name, value);
        }
    }
}
