using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Belverel.DataSync.Run.Actions;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;
using Xunit;

namespace Belverel.DataSync.Run.Tests
{
    public class RunJobTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "dsrun-" + Guid.NewGuid().ToString("N"));

        public RunJobTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        private TestHost NewHost()
        {
            var host = new TestHost();
            host.Solution.SolutionFileName = Path.Combine(dir, "test.dsrun");
            return host;
        }

        private static T Insert<T>(TestHost host, string command) where T : IStepHandler
        {
            Assert.Equal(UIActionResult.Success, ActionFactory.GetAction(command).ExecuteAppAction(host));
            return (T)host.Solution.Steps.Last();
        }

        [Fact]
        public void LicenceCheckRefusesWithoutKey()
        {
            Assert.False(Program.Activation_ValidateLicense());
        }

        [Fact]
        public void LicenceRefusalAtStart_ShowsItsBox()
        {
            var boxes = new List<string>();
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f => f.Modal).ToList())
                    {
                        boxes.Add(form.Text);
                        form.Close();
                    }
                };
                timer.Start();

                Assert.Equal(0, typeof(Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new string[0] }));
            }

            Assert.Equal(new[] { Global.Instance.ApplicationName }, boxes);
        }

        [Fact]
        public void SaveAndOpenSolutionRoundTrip()
        {
            var host = NewHost();
            var copy = Insert<FileCopyStepHandler>(host, "Insert.CopyFile");
            copy.FromFileName = "a.txt";
            copy.ToFileName = "out/b.txt";
            var delete = Insert<FileDeleteStepHandler>(host, "Insert.DeleteFile");
            delete.FileName = "b.txt";
            delete.RunCondition = RunCondition.Failure;

            Assert.Equal(UIActionResult.Success, ActionFactory.GetAction("File.Save").ExecuteAppAction(host));
            Assert.False(host.Dirty);

            Assert.Equal(UIActionResult.Success, ActionFactory.GetAction("File.New").ExecuteAppAction(host));
            Assert.Empty(host.Solution.Steps);

            new ActionFileOpen().OpenFile(host, Path.Combine(dir, "test.dsrun"));

            Assert.Equal(2, host.Solution.Steps.Count);
            var copy2 = Assert.IsType<FileCopyStepHandler>(host.Solution.Steps[0]);
            Assert.Equal("Copy File", copy2.Name);
            Assert.Equal("out/b.txt", copy2.ToFileName);
            Assert.Equal(copy.Key, copy2.Key);
            var delete2 = Assert.IsType<FileDeleteStepHandler>(host.Solution.Steps[1]);
            Assert.Equal(RunCondition.Failure, delete2.RunCondition);
            Assert.Equal("b.txt", delete2.FileName);
        }

        [Fact]
        public void OpenSolutionWithoutWhitespaceBetweenStepsKeepsEveryStep()
        {
            var host = NewHost();
            Insert<FileCopyStepHandler>(host, "Insert.CopyFile");
            Insert<FileDeleteStepHandler>(host, "Insert.DeleteFile");
            Assert.Equal(UIActionResult.Success, ActionFactory.GetAction("File.Save").ExecuteAppAction(host));
            var file = Path.Combine(dir, "test.dsrun");
            File.WriteAllText(file, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(file), @">\s+<", "><"));

            new ActionFileOpen().OpenFile(host, file);
            Assert.Equal(2, host.Solution.Steps.Count);
        }

        [Fact]
        public void SaveBeforeAnyRunEncryptsTheUploadPasswordAndKeepsEveryStep()
        {
            var host = NewHost();
            var upload = Insert<HttpFileUploadStepHandler>(host, "Insert.UploadFile");
            upload.DestinationUrl = "http://127.0.0.1/files/";
            upload.Username = "user";
            upload.Password = "s3cret";
            Insert<FileDeleteStepHandler>(host, "Insert.DeleteFile").FileName = "b.txt";

            Assert.Equal(UIActionResult.Success, ActionFactory.GetAction("File.Save").ExecuteAppAction(host));
            Assert.DoesNotContain("s3cret", File.ReadAllText(Path.Combine(dir, "test.dsrun")));

            new ActionFileOpen().OpenFile(host, Path.Combine(dir, "test.dsrun"));
            Assert.Equal(2, host.Solution.Steps.Count);
            Assert.Equal("s3cret", Assert.IsType<HttpFileUploadStepHandler>(host.Solution.Steps[0]).Password);
        }

        [Fact]
        public void SavedSettingsKeepTheMailPasswordEncrypted()
        {
            var files = new[] { Global.Instance.AppSettingsFileName, Global.Instance.UserSettingsFileName };
            var before = files.Select(f => File.Exists(f) ? File.ReadAllBytes(f) : null).ToArray();
            try
            {
                new ApplicationSettings { SMTPUsername = "mailer", SMTPPassword = "m4il-secret" }.Save();
                Assert.DoesNotContain("m4il-secret", File.ReadAllText(files[0]));
                Assert.Equal("m4il-secret", new ApplicationSettings().SMTPPassword);

                // A password saved in clear text before still loads.
                File.WriteAllText(files[0], "<ApplicaitonSettings><SMTPPassword>old-secret</SMTPPassword></ApplicaitonSettings>");
                Assert.Equal("old-secret", new ApplicationSettings().SMTPPassword);
            }
            finally
            {
                for (int i = 0; i < files.Length; i++)
                    if (before[i] != null) File.WriteAllBytes(files[i], before[i]); else File.Delete(files[i]);
            }
        }

        [Fact]
        public void SavedMailSettingsKeepThePasswordEncrypted()
        {
            var folder = Path.Combine(ProductInfo.CommonApplicationDirectory, "Silverlight Live");
            var made = !Directory.Exists(folder);
            Directory.CreateDirectory(folder);
            var files = new[] { AppEnvironment.Current().GetLicenseFilePath(), AppEnvironment.Current().GetUserSettingsPath() };
            var before = files.Select(f => File.Exists(f) ? File.ReadAllBytes(f) : null).ToArray();
            try
            {
                var settings = new ApplicationSettings2();
                settings.SetSmtpPassword("m4il-secret");
                settings.SaveSettings();
                Assert.DoesNotContain("m4il-secret", File.ReadAllText(files[0]));
                Assert.Equal("m4il-secret", new ApplicationSettings2().SMTPPassword);
            }
            finally
            {
                for (int i = 0; i < files.Length; i++)
                    if (before[i] != null) File.WriteAllBytes(files[i], before[i]); else File.Delete(files[i]);
                if (made) Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void DeleteSelectedSteps()
        {
            var host = NewHost();
            Insert<FileCopyStepHandler>(host, "Insert.CopyFile");
            var second = Insert<FileDeleteStepHandler>(host, "Insert.DeleteFile");
            host.SelectedSteps.Add(second);

            Assert.Equal(UIActionResult.Success, ActionFactory.GetAction("Project.Delete").ExecuteAppAction(host));

            Assert.Single(host.Solution.Steps);
            Assert.IsType<FileCopyStepHandler>(host.Solution.Steps[0]);
        }

        [Fact]
        public void RunConditionsDecideWhichStepsRun()
        {
            var host = NewHost();
            host.Solution.AddStep(new DelayStepHandler { Name = "bad delay", Interval = "not a time", RunCondition = RunCondition.Any });
            host.Solution.AddStep(new TraceStepHandler { Name = "on success", Message = "s", RunCondition = RunCondition.Success });
            host.Solution.AddStep(new TraceStepHandler { Name = "on failure", Message = "f", RunCondition = RunCondition.Failure });
            host.Solution.AddStep(new TraceStepHandler { Name = "disabled", Message = "d", RunCondition = RunCondition.Disabled });
            host.Solution.AddStep(new TraceStepHandler { Name = "always", Message = "a", RunCondition = RunCondition.Any });

            Assert.Equal(RunCondition.Failure, host.Run());

            var results = host.Solution.Steps.Select(s => s.Result.Type).ToArray();
            Assert.Equal(new[] { StepTaskResult.Failure, StepTaskResult.Skipped, StepTaskResult.Success, StepTaskResult.Skipped, StepTaskResult.Success }, results);
            Assert.Contains(host.Log, l => l.EndsWith("|f"));
            Assert.DoesNotContain(host.Log, l => l.EndsWith("|s"));
            // the run writes the latest log beside the solution
            Assert.True(File.Exists(host.Solution.LogLatestFileName));
        }

        [Fact]
        public void StopAbortsTheRunningDelay()
        {
            var host = NewHost();
            host.Solution.AddStep(new DelayStepHandler { Name = "wait", Interval = "00:00:30" });
            host.Solution.AddStep(new TraceStepHandler { Name = "after", Message = "x", RunCondition = RunCondition.Any });

            var timer = new Timer(_ => host.Stop = true, null, 500, Timeout.Infinite);
            var started = DateTime.Now;
            Assert.Equal(RunCondition.Failure, host.Run());

            Assert.True(DateTime.Now - started < TimeSpan.FromSeconds(10));
            Assert.Equal(StepTaskResult.UserAbort, host.Solution.Steps[0].Result.Type);
            Assert.Equal(StepTaskResult.UserAbort, host.Solution.Steps[1].Result.Type);
            timer.Dispose();
        }

        [Fact]
        public void FileStepsCopyCreateAndDelete()
        {
            var host = NewHost();
            File.WriteAllText(Path.Combine(dir, "a.txt"), "hello");
            host.Solution.AddStep(new CreateTextFileStepHandler { Name = "create", FileName = Path.Combine(dir, "made.txt"), Text = "made on #{Machine}#" });
            host.Solution.AddStep(new FileCopyStepHandler { Name = "copy", FromFileName = Path.Combine(dir, "a.txt"), ToFileName = Path.Combine(dir, "sub", "b.txt") });
            host.Solution.AddStep(new FileDeleteStepHandler { Name = "delete", FileName = Path.Combine(dir, "a.txt") });
            host.Solution.AddStep(new DirectoryDeleteStepHandler { Name = "rmdir", Path = Path.Combine(dir, "gone") });
            Directory.CreateDirectory(Path.Combine(dir, "gone"));

            Assert.Equal(RunCondition.Success, host.Run());

            Assert.Equal("made on " + Environment.MachineName, File.ReadAllText(Path.Combine(dir, "made.txt")));
            Assert.Equal("hello", File.ReadAllText(Path.Combine(dir, "sub", "b.txt")));
            Assert.False(File.Exists(Path.Combine(dir, "a.txt")));
            Assert.False(Directory.Exists(Path.Combine(dir, "gone")));
        }

        [Fact]
        public void CopyStepToABareFileNameWritesBesideTheSolution()
        {
            var host = NewHost();
            File.WriteAllText(Path.Combine(dir, "a.txt"), "hello");
            host.Solution.AddStep(new FileCopyStepHandler { Name = "copy", FromFileName = "a.txt", ToFileName = "b.txt" });

            Assert.Equal(RunCondition.Success, host.Run());
            Assert.Equal("hello", File.ReadAllText(Path.Combine(dir, "b.txt")));
        }

        [Fact]
        public void WildcardCopyStepToABareFileNameWritesBesideTheSolution()
        {
            var host = NewHost();
            Directory.CreateDirectory(Path.Combine(dir, "in", "sub"));
            File.WriteAllText(Path.Combine(dir, "in", "a.txt"), "hello");
            File.WriteAllText(Path.Combine(dir, "in", "sub", "c.txt"), "deep");
            host.Solution.AddStep(new FileCopyStepHandler { Name = "copy", FromFileName = Path.Combine(dir, "in", "*.txt"), ToFileName = "*.txt", Recursive = true });

            Assert.Equal(RunCondition.Success, host.Run());
            Assert.Equal("hello", File.ReadAllText(Path.Combine(dir, "a.txt")));
            Assert.Equal("deep", File.ReadAllText(Path.Combine(dir, "sub", "c.txt")));
        }

        [Fact]
        public void EnvironmentVariableStepsSetAndReadTokens()
        {
            var host = NewHost();
            var name = "DSRUN_TEST_" + Guid.NewGuid().ToString("N");
            host.Solution.AddStep(new SetEnvironmentVariableStepHandler { Name = "set", VariableName = name, VariableValue = "v-#{Machine}#" });
            host.Solution.AddStep(new EnvironmentVariableStepHandler { Name = "get", VariableName = name });
            host.Solution.AddStep(new TraceStepHandler { Name = "show", Message = "value=#{" + name + "}#" });

            Assert.Equal(RunCondition.Success, host.Run());

            Assert.Equal("v-" + Environment.MachineName, Environment.GetEnvironmentVariable(name));
            Assert.Contains(host.Log, l => l.EndsWith("|value=v-" + Environment.MachineName));
        }
    
        [Fact]
        public void DataSyncStepComparesFoldersAndStopsAtTheEngineLicenceBeforeWriting()
        {
            var src = Directory.CreateDirectory(Path.Combine(dir, "src")).FullName;
            var dst = Directory.CreateDirectory(Path.Combine(dir, "dst")).FullName;
            File.WriteAllText(Path.Combine(src, "a.txt"), "hello");
            File.WriteAllText(Path.Combine(dst, "a.txt"), "hello");
            const string files = "Belverel.DataSync.Providers.FileSystem.FileSystemDataSourceReader, Belverel.DataSync.Providers";
            var project = Path.Combine(dir, "files.dsprj");
            File.WriteAllText(project,
                "<Project Name=\"Files\" Version=\"3.0\" SyncOption=\"SyncAtoB\">" +
                "<DataSource Direction=\"Source\" Type=\"" + files + "\"><Initialization><Parameter Name=\"Path\" Value=\"" + src + "\" /><Parameter Name=\"HashAlgorithm\" Value=\"MD5\" /></Initialization></DataSource>" +
                "<DataSource Direction=\"Destination\" Type=\"" + files + "\"><Initialization><Parameter Name=\"Path\" Value=\"" + dst + "\" /><Parameter Name=\"HashAlgorithm\" Value=\"MD5\" /></Initialization></DataSource>" +
                "<DataSourceMap>" +
                "<Map ColumnName=\"FullFileName\" ColumnNameA=\"FullFileName\" ColumnNameB=\"FullFileName\" DataType=\"System.String\" Unique=\"true\" AllowNull=\"false\" Length=\"-1\" />" +
                "<Map ColumnName=\"Checksum\" ColumnNameA=\"Checksum\" ColumnNameB=\"Checksum\" DataType=\"System.String\" Unique=\"false\" AllowNull=\"true\" Length=\"-1\" />" +
                "</DataSourceMap><Configuration><Parameters /></Configuration></Project>");
            var host = NewHost();
            host.OpenProject(project);

            // Folders already in sync: both sides are read and compared, nothing is written.
            Assert.True(RunCondition.Success == host.Run(), string.Join("\n", host.Log));
            Assert.False(host.Solution.Steps[0].Result.HasDataChanges);

            // A change to write reaches the engine's licence check, which refuses before writing.
            File.WriteAllText(Path.Combine(src, "a.txt"), "changed");
            Assert.Equal(RunCondition.Failure, host.Run());
            Assert.Contains(host.Log, l => l.Contains("Synchronisation Terminated"));
            Assert.Equal("hello", File.ReadAllText(Path.Combine(dst, "a.txt")));
        }
    
        [Fact]
        public void CmdStepRunsProgramAndFailsOnNonZeroExit()
        {
            var host = NewHost();
            host.Solution.AddStep(new CmdStepHandler { Name = "echo", Program = "sh", Arguments = "-c \"echo ran > cmd.txt\"", WorkDir = dir });
            host.Solution.AddStep(new CmdStepHandler { Name = "fail", Program = "sh", Arguments = "-c \"exit 3\"", WorkDir = dir });

            Assert.Equal(RunCondition.Failure, host.Run());

            Assert.Equal("ran", File.ReadAllText(Path.Combine(dir, "cmd.txt")).Trim());
            Assert.Equal(StepTaskResult.Success, host.Solution.Steps[0].Result.Type);
            Assert.Contains("(3)", host.Solution.Steps[1].Result.Message);
        }

        [Fact]
        public void VersionIncrementThenSaveSolutionStep()
        {
            var host = NewHost();
            host.Solution.Settings.Add(new UserSetting { Name = "Version", Value = "1.2.3" });
            host.Solution.AddStep(new VersionNumberIncrementStepHandler { Name = "bump", SettingName = "Version", Minor = "1" });
            host.Solution.AddStep(new SaveSolutionStepHandler { Name = "save" });

            Assert.Equal(RunCondition.Success, host.Run());

            Assert.Equal("1.3.3", host.Solution.Settings[0].Value);
            var saved = File.ReadAllText(host.Solution.SolutionFileName);
            Assert.Contains("value=\"1.3.3\"", saved);
            Assert.Contains("VersionNumberIncrementStepHandler", saved);
        }

        [Fact]
        public void SettingThatNamesItselfExpandsOnce()
        {
            var host = NewHost();
            host.Solution.Settings.Add(new UserSetting { Name = "Out", Value = Path.Combine(dir, "#{Label}#.txt") });
            host.Solution.Settings.Add(new UserSetting { Name = "Label", Value = "v#{Label}#" });
            host.Solution.AddStep(new CreateTextFileStepHandler { Name = "create", FileName = "#{Out}#", Text = "x-#{Label}#" });

            Assert.Equal(RunCondition.Success, host.Run(10));
            Assert.Equal("x-v", File.ReadAllText(Path.Combine(dir, "v.txt")));
        }

        [Fact]
        public void CommandLineParameterStepFailsWhenParameterMissingUnlessAllowed()
        {
            var host = NewHost();
            host.Solution.AddStep(new CommandLineParameterStepHandler { Name = "required", ParameterName = "NoSuchParameter" });
            host.Solution.AddStep(new CommandLineParameterStepHandler { Name = "optional", ParameterName = "NoSuchParameter", ThrowErrorIfNull = false, RunCondition = RunCondition.Any });

            Assert.Equal(RunCondition.Failure, host.Run());

            Assert.Equal(StepTaskResult.Failure, host.Solution.Steps[0].Result.Type);
            Assert.Equal(StepTaskResult.Success, host.Solution.Steps[1].Result.Type);
        }
    }
}
