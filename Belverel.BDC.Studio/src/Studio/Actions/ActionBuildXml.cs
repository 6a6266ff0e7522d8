using System;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Xml;

using Belverel.SQLTools.Compiler;
using Belverel.BDC.Common;

namespace Belverel.BDC.Studio.Actions
{
    class ActionBuildXml : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            state.MainForm.Cursor = Cursors.WaitCursor;

            try
            {
                // Path.Combine returns SchemaTemplate unchanged when it is already an absolute
                // path.
                String templatePath = Path.Combine(Path.GetDirectoryName(this.GetType().Assembly.Location), Project.Current.SystemProperties.SchemaTemplate);

                // When the template is missing, nothing is shown, but the state still moves to
                // Build below.
                if (File.Exists(templatePath) == true)
                {
                    CodeCompiler compiler = new CodeCompiler();
                    string resolvedTemplate = compiler.GenerateClass(templatePath);

                    StringBuilder sb = new StringBuilder();
                    // sb collects the compiler messages, and a null assembly means compilation
                    // failed, which sends those messages to the editor.
                    Assembly assembly = compiler.CompileClass(resolvedTemplate, sb);

                    String outPut = String.Empty;

                    if (assembly != null)
                    {
                        // If the created object is not a StreamWriterTemplateBase, no output is
                        // produced and the tab does not switch.
                        StreamWriterTemplateBase template = compiler.CreateInstance(assembly) as StreamWriterTemplateBase;

                        if (template != null)
                        {
                            try
                            {
								// Ends up holding the last entity's datasource name, or stays
								// empty when the project has no entities.
								string datasourceName = String.Empty;

                                foreach (Entity entity in Project.Current.Entities)	
                                {
									// Identifiers and properties are recalculated for each entity
									// before rendering, so the template sees current values.
									entity.RecalculateIdentifiers();
									entity.RecalculateProperties();
									datasourceName = entity.DatasourceName;
                                }


                                outPut = template.RenderTemplate(Project.Current.Connection.TheSqlServerConnection,
									Project.Current.Connection.TheAssembly,
									datasourceName,
                                    Project.Current.Connection.DefaultNamespace,
                                    Project.Current.Connection.WsdlUrl,
                                    Project.Current.LobConnection,
                                    Project.Current.SystemProperties,
                                    Project.Current.GetEntityListSortedByAssociation(),
                                    Project.Current.Associations);

                                //Try and Prettify output

                                XmlDocument xmlDoc = new XmlDocument();
                                // With no resolver, loading does not fetch external DTDs or
                                // entities referenced by the output.
                                xmlDoc.XmlResolver = null;
                                xmlDoc.LoadXml(outPut);

                                using (MemoryStream ms = new MemoryStream())
                                {
                                    xmlDoc.Save(ms);
                                    ms.Flush();
                                    // Rewinds the stream after Save so that ReadToEnd reads the
                                    // whole document instead of returning an empty string.
                                    ms.Position = 0;

                                    //Default encoding for SharePoint is UTF-8
                                    using (StreamReader sr = new StreamReader(ms, new System.Text.UTF8Encoding()))
                                    {
                                        state.Editor.Text = sr.ReadToEnd();
                                    }
                                }
                            }
                            catch (XmlException xmlExc)
                            {
                                // Rendering succeeded but the output is not well-formed XML, so
                                // the raw text is shown for inspection.
                                state.Editor.Text = outPut;
                                MessageBox.Show(xmlExc.ToString());
                            }
                            catch (Exception exc)
                            {
                                // Any other failure, from recalculation or rendering, shows the
                                // generated C# source instead.
                                state.Editor.Text = resolvedTemplate;
                                MessageBox.Show(exc.ToString());
                            }

                            state.SetTab(1);
                        }
                    }
                    else
                    {
                        state.Editor.Text = sb.ToString();
                        state.SetTab(1);
                    }
                }

                // Set whenever no exception escapes, including when the template file does not
                // exist.
                state.CurrentState = APP_STATE.Build;
            }
            finally
            {
                state.MainForm.Cursor = Cursors.Default;
            }

            // Runs after the cursor is restored, so the status reflects the new Build state.
            state.UpdateApplicationStatus();

            return UIActionResult.Success;
        }
    }
}
