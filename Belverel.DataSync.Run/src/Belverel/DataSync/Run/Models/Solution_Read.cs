/*
 * Publishes a fixed catalogue of the step handlers a Solution can run, as a lazily built sequence
 * of HandlerInfo records. Each record pairs a short Name with a DisplayName label, a TypeName
 * string made by TypeToStr from the handler's Type, and a help Description. Because the getter is
 * an iterator, nothing is built until the sequence is enumerated. Each new enumeration creates
 * fresh HandlerInfo objects in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Belverel.DataSync.Run.Handlers;

namespace Belverel.DataSync.Run.Models
{
    public partial class Solution
    {
      /// <summary>
      /// The property is static, so it is read without a Solution instance, and nothing is cached:
      /// every caller that enumerates twice gets two separate sets of objects.
      /// </summary>
      public static IEnumerable<HandlerInfo> HandlerInformation
      {
        get
        {
          // Entries come out in the order written here, so anything that lists or indexes them by
          // position sees this order. In every entry the Name string matches the class passed to
          // typeof, so a new handler is added as one more yield line following that pattern.
          yield return new HandlerInfo() { Name = "DataSyncStepHandler", DisplayName = "Data Sync Step", TypeName = TypeToStr((typeof(DataSyncStepHandler))), Description = @"Allows you to perform a Data Sync."};
          // HandlerInfo keeps only the string that TypeToStr returns for the handler type, not the
          // Type object itself.
          yield return new HandlerInfo() { Name = "CmdStepHandler", DisplayName = "CMD Step", TypeName = TypeToStr((typeof(CmdStepHandler))), Description = @"Allows you to run native commands via cmd.exe." };
          yield return new HandlerInfo() { Name = "FileCopyStepHandler", DisplayName = "File Copy Step", TypeName = TypeToStr((typeof(FileCopyStepHandler))), Description = @"Allows you copy files." };
          yield return new HandlerInfo() { Name = "FileDeleteStepHandler", DisplayName = "File Delete Step", TypeName = TypeToStr((typeof(FileDeleteStepHandler))), Description = @"Allows you to delete files." };
          yield return new HandlerInfo() { Name = "CreateTextFileStepHandler", DisplayName = "Create Text File Step", TypeName = TypeToStr((typeof(CreateTextFileStepHandler))), Description = @"Allows you to create a Text file, supports encoding up to UTF-8, supports token replacement against the content." };
          yield return new HandlerInfo() { Name = "DirectoryDeleteStepHandler", DisplayName = "Directory Delete Step", TypeName = TypeToStr((typeof(DirectoryDeleteStepHandler))), Description = @"Allows you to delete directories, supports wild card patterns using *." };
          // The label can differ from the class name: this handler shows as Set Parameter Step, so
          // code matching on DisplayName and code matching on Name compare different strings.
          yield return new HandlerInfo() { Name = "CommandLineParameterStepHandler", DisplayName = "Set Parameter Step", TypeName = TypeToStr((typeof(CommandLineParameterStepHandler))), Description = @"Allows you to add command line parameters that are used by a Data Sync." };
          // The display label omits the word Step, unlike most entries, so no code should rely on
          // a common suffix in DisplayName.
          yield return new HandlerInfo() { Name = "EnvironmentVariableStepHandler", DisplayName = "Get Environment Variable", TypeName = TypeToStr((typeof(EnvironmentVariableStepHandler))), Description = @"Gets an Environment Variable and adds it to the Parameters List. You can then reference the value in a Data Sync using the Parameter name." };
          yield return new HandlerInfo() { Name = "SetEnvironmentVariableStepHandler", DisplayName = "Set Environment Variable", TypeName = TypeToStr((typeof(SetEnvironmentVariableStepHandler))), Description = @"Sets the value of an existing Environment Variable or creates a new Environment Variable. You can use Parameters from the Parameters List as values, just use the Parameter name." };
          yield return new HandlerInfo() { Name = "EmailStepHandler", DisplayName = "Email Step", TypeName = TypeToStr((typeof(EmailStepHandler))), Description = @"Allows you to send an email notificiation." };
          yield return new HandlerInfo() { Name = "ExecuteSQLStepHandler", DisplayName = "Execute SQL", TypeName = TypeToStr((typeof(ExecuteSQLStepHandler))), Description = @"Allows you to run an SQL Script." };
          yield return new HandlerInfo() { Name = "HttpFileDownloadStepHandler", DisplayName = "HTTP File Download Step", TypeName = TypeToStr((typeof(HttpFileDownloadStepHandler))), Description = @"Allows you to download a file over HTTP." };
          yield return new HandlerInfo() { Name = "HttpFileUploadStepHandler", DisplayName = "HTTP File Upload Step", TypeName = TypeToStr((typeof(HttpFileUploadStepHandler))), Description = @"Allows you to upload a file over HTTP to a Data Sync Server." };
          yield return new HandlerInfo() { Name = "ProjectStatusReportStepHandler", DisplayName = "Project Status Report Step", TypeName = TypeToStr((typeof(ProjectStatusReportStepHandler))), Description = @"Allows you generate a Project Status Report (PSR), you must have a valid Data Sync license." };
          yield return new HandlerInfo() { Name = "TraceStepHandler", DisplayName = "Trace Step", TypeName = TypeToStr((typeof(TraceStepHandler))), Description = @"Adds an error or information trace message to the Trace Log. You can use Parameters from the Parameters List as messages, just use the Parameter name." };
          yield return new HandlerInfo() { Name = "OuvviStepHandler", DisplayName = "Ouvvi Step", TypeName = TypeToStr((typeof(OuvviStepHandler))), Description = @"Allows you to update Ouvvi Data Quality Dashboard." };
          yield return new HandlerInfo() { Name = "DelayStepHandler", DisplayName = "Delay Step", TypeName = TypeToStr((typeof(DelayStepHandler))), Description = @"Allows you to specify a wait period." };
          yield return new HandlerInfo() { Name = "VersionNumberIncrementStepHandler", DisplayName = "Version Number Increment Step", TypeName = TypeToStr((typeof(VersionNumberIncrementStepHandler))), Description = @"Increments a version number. You can use special numbering increments. Do not include the text _ or - as part of the token list. " };
          // The label says Task while both Name and the type say Solution, another case where
          // DisplayName does not follow the class name.
          yield return new HandlerInfo() { Name = "SaveSolutionStepHandler", DisplayName = "Save Task Step", TypeName = TypeToStr((typeof(SaveSolutionStepHandler))), Description = @"Will Save the configuration Task from which the step was executed." };
        }
      }
    }
}
