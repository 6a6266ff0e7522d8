using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Belverel.DataSync.Interfaces;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Belverel.DataSync
{
    /// <summary>
    /// Compiles a project's automation code at run time. The code is a C# file holding a class derived from
    /// <see cref="ProjectAutomationBase"/>, usually from the generated <c>ProjectAutomationShared</c> class
    /// (namespace Belverel.DataSync.Automation) whose DataSourceA/DataSourceB are typed as the project's readers.
    /// </summary>
    public static class ProjectAutomationGenerator
    {
        private const string NAMESPACE_NAME = "Belverel.DataSync.Automation";
        private const string BASE_CLASS_NAME = "ProjectAutomationShared";
        private const string BUILD_FAIL_MESSAGE = "({0},{1}) : error {2} {3}";
        private const string BUILD_FAIL = "========== Automation Build: failed, ({0}) error(s) ==========";

        private static readonly object lockObject = new object();
        private static readonly Dictionary<string, Assembly> _cache = new Dictionary<string, Assembly>();

        public static string GetAutomationBaseClass(IDataSourceReader readerA, IDataSourceReader readerB)
        {
            var typeA = readerA != null ? readerA.GetType().FullName : typeof(IDataSourceReader).FullName;
            var typeB = readerB != null ? readerB.GetType().FullName : typeof(IDataSourceReader).FullName;

            return "using System;\r\n" +
                   "using System.Collections.Generic;\r\n" +
                   "using System.Linq;\r\n" +
                   "using Belverel.DataSync;\r\n" +
                   "using Belverel.DataSync.Engine;\r\n" +
                   "using Belverel.DataSync.Interfaces;\r\n\r\n" +
                   $"namespace {NAMESPACE_NAME}\r\n" +
                   "{\r\n" +
                   $"\tpublic class {BASE_CLASS_NAME} : Belverel.DataSync.ProjectAutomation<{typeA.Replace('+', '.')}, {typeB.Replace('+', '.')}>\r\n" +
                   "\t{\r\n" +
                   "\t}\r\n" +
                   "}\r\n";
        }

        public static ProjectAutomationCompileResult ValidateAutomationCode(IDataSourceReader readerA, IDataSourceReader readerB, string code)
        {
            var result = new ProjectAutomationCompileResult { SourceCode = code };
            Compile(readerA, readerB, code, result);
            return result;
        }

        public static ProjectAutomationBase AutomationInstance(IDataSourceReader readerA, IDataSourceReader readerB, string code)
        {
            return AutomationInstance(readerA, readerB, code, null);
        }

        /// <summary>
        /// Returns an instance of the automation class, or null when there is no code or it does not compile
        /// (each compile message is passed to <paramref name="message"/>).
        /// </summary>
        public static ProjectAutomationBase AutomationInstance(IDataSourceReader readerA, IDataSourceReader readerB, string code, Action<string> message)
        {
            if (string.IsNullOrWhiteSpace(code))
                return null;

            var result = new ProjectAutomationCompileResult { SourceCode = code };
            var assembly = Compile(readerA, readerB, code, result);
            if (assembly == null)
            {
                foreach (var m in result.Messages)
                    message?.Invoke(m);
                return null;
            }

            var type = assembly.GetTypes()
                .Where(t => !t.IsAbstract && typeof(ProjectAutomationBase).IsAssignableFrom(t) && t.Name != BASE_CLASS_NAME)
                .FirstOrDefault();

            if (type == null)
            {
                message?.Invoke("Project Automation: no class derived from ProjectAutomationBase was found.");
                return null;
            }

            return (ProjectAutomationBase)Activator.CreateInstance(type);
        }

        private static Assembly Compile(IDataSourceReader readerA, IDataSourceReader readerB, string code, ProjectAutomationCompileResult result)
        {
            var baseClass = GetAutomationBaseClass(readerA, readerB);
            var cacheKey = baseClass + "\0" + code;

            lock (lockObject)
            {
                if (_cache.TryGetValue(cacheKey, out var cached))
                {
                    result.Valid = true;
                    return cached;
                }
            }

            var compilation = CSharpCompilation.Create(
                Path.GetRandomFileName(),
                new[] { CSharpSyntaxTree.ParseText(baseClass), CSharpSyntaxTree.ParseText(code ?? string.Empty) },
                GetReferences(readerA, readerB),
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, optimizationLevel: OptimizationLevel.Release));

            using (var ms = new MemoryStream())
            {
                var emit = compilation.Emit(ms);
                if (!emit.Success)
                {
                    var errors = emit.Diagnostics.Where(d => d.IsWarningAsError || d.Severity == DiagnosticSeverity.Error).ToList();
                    foreach (var error in errors)
                    {
                        var pos = error.Location.GetLineSpan().StartLinePosition;
                        result.Messages.Add(string.Format(BUILD_FAIL_MESSAGE, pos.Line + 1, pos.Character + 1, error.Id, error.GetMessage()));
                        result.Errors.Add(new CompileExceptionErrorItem { ErrorText = error.GetMessage(), LineNo = pos.Line, ColumnNo = pos.Character });
                    }
                    result.Messages.Add(string.Format(BUILD_FAIL, errors.Count));
                    result.Valid = false;
                    return null;
                }

                var assembly = Assembly.Load(ms.ToArray());
                lock (lockObject)
                {
                    _cache[cacheKey] = assembly;
                }
                result.Valid = true;
                return assembly;
            }
        }

        private static MetadataReference[] GetReferences(IDataSourceReader readerA, IDataSourceReader readerB)
        {
            var assemblies = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()
                .Concat(new[] { typeof(ProjectAutomationBase).Assembly, readerA?.GetType().Assembly, readerB?.GetType().Assembly }))
            {
                if (assembly == null || assembly.IsDynamic || string.IsNullOrEmpty(assembly.Location) || !File.Exists(assembly.Location))
                    continue;
                var name = assembly.GetName().Name;
                if (!assemblies.ContainsKey(name))
                    assemblies.Add(name, assembly);
            }
            return assemblies.Values.Select(a => (MetadataReference)MetadataReference.CreateFromFile(a.Location)).ToArray();
        }
    }
}
