/*
 * Turns an uploaded project export in XML into a list of import view models. Parse moves one
 * forward-only XmlReader through the document. It takes an optional version from the Projects
 * element, then reads each Project element through a subtree reader that fills in the project
 * fields, the steps and the triggers. Dashboard and trigger names are looked up in dictionaries
 * the caller passes in, and names that are not found are silently dropped. IsOPR checks only the
 * file extension and never the content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Xml;
using Belverel.Console.Library.Entities;
using Belverel.Console.Web.Library.ViewModels;

namespace Belverel.Console.Web.Library
{
	public class ImportHelper
	{
		/// <summary>
		/// Return true it this is an OPR File
		/// </summary>
		/// <param name="file">The Uploaded File</param>
		/// <returns></returns>
		public static bool IsOPR(HttpPostedFileBase file)
		{
			// The comparison ignores case, so "plan.OPR" passes. A name with no extension gives an
			// empty string and returns false.
			return (Path.GetExtension(file.FileName).Equals(".opr", System.StringComparison.OrdinalIgnoreCase));
		}

		public static List<ProjectImportViewModel> Parse(byte[] data, IDictionary<string, Dashboard> dashboards, IDictionary<string, Trigger> triggers)
		{
			var results = new List<ProjectImportViewModel>();

			// When the Projects element has no version attribute, this stays 1, which selects the
			// plain-text reading of ConfigurationData further down.
			double formatVersion = 1; 

			using (var memStream = new MemoryStream(data))
			using (var xml = XmlReader.Create(memStream))
			{
				while (xml.Read())
				{
					if (xml.NodeType == XmlNodeType.Element)
					{
						if (xml.Name == "Projects" && xml["version"] != null)
							formatVersion = Convert.ToDouble(xml["version"]);

						if (xml.Name == "Project")
						{
							var projectImportViewModel = new ProjectImportViewModel();

							using (var xmlProject = xml.ReadSubtree())
							{
								var project = new Project { Enabled = true };
								
								// A fresh subtree reader is in its initial state. The first Read
								// places it on the Project element itself, which falls to the
								// default case and is stepped past.
								xmlProject.Read();
								while (!xmlProject.EOF)
								{
									// Each ReadElementContentAs* call consumes the whole element
									// and moves past it, so Read is called here only for
									// whitespace, end tags and other nodes that nothing consumed.
									if (xmlProject.NodeType != XmlNodeType.Element) { xmlProject.Read(); continue; }
									// The subtree reader moves the outer reader along with it, so
									// xml.Name is the name of the current element inside the
									// subtree.
									switch (xml.Name)
									{
										case "Group": project.Group = xmlProject.ReadElementContentAsString(); break;
										case "Name": project.Name = xmlProject.ReadElementContentAsString(); break;
										case "Content1": project.Content1 = xmlProject.ReadElementContentAsString(); break;
										case "Content2": project.Content2 = xmlProject.ReadElementContentAsString(); break;
										case "Status": project.Status = (ProjectStatus)xmlProject.ReadElementContentAsInt(); break;
										case "StartMode": project.StartMode = (ProjectStartMode)xmlProject.ReadElementContentAsInt(); break;
										case "Created": project.Created = DateTime.Parse(xmlProject.ReadElementContentAsString()); break;
										case "CreatedBy": project.CreatedBy = xmlProject.ReadElementContentAsString(); break;
										// An empty Updated element leaves the date unset instead
										// of throwing in DateTime.Parse.
										case "Updated": var ts = xmlProject.ReadElementContentAsString(); if (!string.IsNullOrEmpty(ts)) project.Updated = DateTime.Parse(ts); break;
										case "UpdatedBy": project.UpdatedBy = xmlProject.ReadElementContentAsString(); break;
										// Enabled starts as true. Only a value that parses, such
										// as "false" or "True", replaces it, and anything else
										// keeps true.
										case "Enabled": if (bool.TryParse(xmlProject.ReadElementContentAsString(), out var e)) project.Enabled = e; break;
										case "Dashboard":
											// A dashboard name missing from the dictionary leaves
											// Project.Dashboard unset. The break ends the case
											// whichever way the test goes.
											if (dashboards.TryGetValue(xmlProject.ReadElementContentAsString(), out var dashboard))
												project.Dashboard = dashboard.ID; break;
										case "Steps":
											{
												using (var xmlSteps = xmlProject.ReadSubtree())
												{
													while (xmlSteps.Read())
													{
														if (xmlSteps.NodeType == XmlNodeType.Element && xmlSteps.Name == "Step")
														{
															var step = new ProjectStep();

															// Each Step gets its own subtree reader, so reading
															// one step cannot run past its end tag into the next
															// step.
															using (var xmlStep = xmlSteps.ReadSubtree())
															{
																xmlStep.Read();
																while (!xmlStep.EOF)
																{
																	if (xmlStep.NodeType != XmlNodeType.Element) { xmlStep.Read(); continue; }
																	switch (xmlStep.Name)
																	{

																		case "Index": step.Index = xmlStep.ReadElementContentAsInt(); break;
																		case "Name": step.Name = xmlStep.ReadElementContentAsString(); break;
																		case "Content1": step.Content1 = xmlStep.ReadElementContentAsString(); break;
																		case "Content2": step.Content2 = xmlStep.ReadElementContentAsString(); break;
																		case "Status": step.Status = (StepStatus)xmlStep.ReadElementContentAsInt(); break;
																		case "Type": step.Type = xmlStep.ReadElementContentAsString(); break;
																		case "RunCondition": step.RunCondition = (RunCondition)xmlStep.ReadElementContentAsInt(); break;
																		case "ConfigurationData":
																			// From version 4 on, ReadInnerXml keeps child
																			// markup. For example,
																			// <ConfigurationData><a/></ConfigurationData> gives
																			// "<a/>". ReadElementContentAsString would throw on
																			// that child element, so older files must hold plain
																			// text.
																			if (formatVersion >= 4)
																				step.ConfigurationData = xmlStep.ReadInnerXml()?.Trim();
																			else
																				step.ConfigurationData = xmlStep.ReadElementContentAsString();
																			break;
																		case "DependencyName": step.DependencyName = xmlStep.ReadElementContentAsString(); break;
																		case "RetryCount": step.RetryCount = xmlStep.ReadElementContentAsInt(); break;
																		// bool.Parse throws on anything other than "true" or
																		// "false" in any case, which ends the whole Parse
																		// call. The project-level Enabled instead ignores
																		// bad values.
																		case "SaveQueueFailure": step.SaveQueueFailure = bool.Parse(xmlStep.ReadElementContentAsString()); break;
																		case "Enabled": step.Enabled = bool.Parse(xmlStep.ReadElementContentAsString()); break;
																		case "Created": step.Created = DateTime.Parse(xmlStep.ReadElementContentAsString()); break;
																		case "CreatedBy": step.CreatedBy = xmlStep.ReadElementContentAsString(); break;
																		case "Updated": var stepTs = xmlStep.ReadElementContentAsString(); if(!string.IsNullOrEmpty(stepTs)) step.Updated = DateTime.Parse(stepTs); break;
																		case "UpdatedBy": step.UpdatedBy = xmlStep.ReadElementContentAsString(); break;
																		// An unknown element is entered, not skipped, so its
																		// child elements are then visited and matched by
																		// name as well.
																		default: xmlStep.Read(); break;
																	}
																}
															}

															projectImportViewModel.Steps.Add(step);
														}
													}
												}
											}
											// After the Steps subtree reader is disposed, the
											// outer reader sits on the Steps end tag, or on the
											// element itself if it was empty. This Read moves past
											// it.
											xmlProject.Read();
											break;
										case "Triggers":
											{
												using (var xmlTriggers = xmlProject.ReadSubtree())
												{
													xmlTriggers.Read();
													while (!xmlTriggers.EOF)
													{
														if (xmlTriggers.NodeType == XmlNodeType.Element && xmlTriggers.Name == "Trigger")
														{
															// Each Trigger's text is looked up as a key. Unknown
															// names are ignored, and a name that appears twice
															// adds the same trigger twice.
															if (triggers.TryGetValue(xmlTriggers.ReadElementContentAsString(), out var checkTrigger))
															{
																projectImportViewModel.Triggers.Add(checkTrigger);
															}
														}
														else xmlTriggers.Read();
													}
												}
											}
											xmlProject.Read();
											break;
										default: xmlProject.Read(); break;
									}
								}

								projectImportViewModel.Project = project;
							}

							// The ID is the zero-based position in the result list, so the third
							// project read gets ID 2.
							projectImportViewModel.ID = results.Count;
							results.Add(projectImportViewModel);
						}
					}
				}
			}
			return results;
		}
	}
}
