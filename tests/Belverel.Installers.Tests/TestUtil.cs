using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Belverel.Installers.Tests
{
    /// <summary>
    /// Reaches the programs' private controls and answers their dialogs while a click runs.
    /// </summary>
    internal static class TestUtil
    {
        public static string DataFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        public static string NewTempFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "bi-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static object Field(object target, string name)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return field.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        public static void SetText(object target, string field, string text)
        {
            ((Control)Field(target, field)).Text = text;
        }

        public static object Call(object target, string method, params object[] args)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (m != null)
                {
                    try { return m.Invoke(target, args); }
                    catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
                }
            }
            throw new MissingMethodException(target.GetType().Name, method);
        }

        public static void SetProperty(object target, string name, object value)
        {
            target.GetType().GetProperty(name).SetValue(target, value);
        }

        /// <summary>
        /// Runs action while a timer hands every open dialog (other than the main form) to answer.
        /// </summary>
        public static void WithDialogs(Form main, Action action, Action<Form> answer)
        {
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (form != main && form.Visible && form.Modal)
                            answer(form);
                    }
                };
                timer.Start();
                action();
            }
        }

        public static void CopyFolder(string from, string to)
        {
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }
    }
}
