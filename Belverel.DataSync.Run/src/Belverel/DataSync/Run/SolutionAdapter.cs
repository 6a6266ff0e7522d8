/*
 * Loads a solution from an XML file and builds one step handler per Step element. The handler's
 * type comes from the Type attribute and is constructed through its parameterless constructor,
 * public or not. It receives the element's attributes and the solution's folder and file name, and
 * takes the element's inner XML as its configuration.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using Belverel.DataSync.Run.Interfaces;

namespace Belverel.DataSync.Run {

	public static class SolutionAdapter {

		public static Solution GetSolution(string fileName) {

			FileInfo fi = new FileInfo(fileName);

			Solution solution = new Solution {
			            		FileName = fi.FullName,
			            	};

			// A file that does not exist yields an empty solution that still carries the full
			// path.
			if (File.Exists(fileName)) {

				XmlReader xmlReader = new XmlTextReader(fileName) { XmlResolver = null };

				bool advanced = false;
				// ReadInnerXml leaves the reader on the node after the element, so the advanced
				// flag skips the next Read once; without it, a Step that directly follows another
				// would be missed.
				while (advanced || xmlReader.Read()) {
					advanced = false;
					if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.Equals("Step")) {
						string type = xmlReader.GetAttribute("Type");
						string name = xmlReader.GetAttribute("Name");
						string key = xmlReader.GetAttribute("Key");
						RunCondition runCondition = (RunCondition) Enum.Parse(typeof(RunCondition), xmlReader.GetAttribute("RunCondition"), true);

						Type stepType = Type.GetType(type);

						// Steps whose type cannot be resolved are skipped and do not stop the
						// load.
						if (stepType != null) {

							object instance = stepType.InvokeMember(stepType.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance,
																	null, null, null, CultureInfo.CurrentCulture);

							var stephandler = instance as IStepHandler;

							stephandler.RunCondition = runCondition;
						    stephandler.Name = name;
						    stephandler.Key = key;
						    stephandler.SolutionPath = Path.GetDirectoryName(fileName);
						    stephandler.SolutionName = Path.GetFileName(fileName);

                            stephandler.PutConfig(xmlReader.ReadInnerXml());
                            advanced = true;

						    solution.Steps.Add(stephandler);
						}
					}
				}

				xmlReader.Close();
			}

			return solution;
		}
	}
}
