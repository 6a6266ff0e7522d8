using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web.Services.Description;
using Microsoft.CSharp;

namespace Belverel.BDC.Core
{
    /// <summary>
    /// Builds a web service proxy assembly from a WSDL document: the WSDL is read from the url (or
    /// file), turned into proxy classes in the given namespace and compiled in memory. Importer
    /// warnings and compiler messages are written to the results.
    /// </summary>
    public class WebServiceCompiler2
    {
        public Assembly CompileService(string wsdlUrl, string defaultNamespace, StringBuilder results)
        {
            ServiceDescription description;
            using (Stream stream = OpenWsdl(wsdlUrl))
            {
                description = ServiceDescription.Read(stream);
            }

            ServiceDescriptionImporter importer = new ServiceDescriptionImporter();
            importer.ProtocolName = "Soap";
            importer.AddServiceDescription(description, null, null);
            importer.Style = ServiceDescriptionImportStyle.Client;
            importer.CodeGenerationOptions = System.Xml.Serialization.CodeGenerationOptions.GenerateProperties;

            CodeNamespace ns = new CodeNamespace(string.IsNullOrEmpty(defaultNamespace) ? "WebServiceProxy" : defaultNamespace);
            CodeCompileUnit unit = new CodeCompileUnit();
            unit.Namespaces.Add(ns);

            ServiceDescriptionImportWarnings warnings = importer.Import(ns, unit);
            if (warnings != 0)
            {
                results.AppendFormat("{0} \r\n", warnings);
            }

            CompilerParameters parameters = new CompilerParameters(new string[] { "System.dll", "System.Xml.dll", "System.Web.Services.dll", "System.Data.dll" });
            parameters.GenerateExecutable = false;
            parameters.GenerateInMemory = true;

            using (CodeDomProvider provider = new CSharpCodeProvider())
            {
                CompilerResults compilerResults = provider.CompileAssemblyFromDom(parameters, unit);

                foreach (CompilerError err in compilerResults.Errors)
                    results.AppendFormat("{0} \r\n", err.ErrorText);

                if (compilerResults.Errors.HasErrors)
                {
                    throw new ApplicationException(results.ToString());
                }

                return compilerResults.CompiledAssembly;
            }
        }

        private static Stream OpenWsdl(string wsdlUrl)
        {
            if (File.Exists(wsdlUrl))
                return File.OpenRead(wsdlUrl);

            using (WebClient client = new WebClient())
            {
                client.UseDefaultCredentials = true;
                return new MemoryStream(client.DownloadData(wsdlUrl));
            }
        }
    }
}
