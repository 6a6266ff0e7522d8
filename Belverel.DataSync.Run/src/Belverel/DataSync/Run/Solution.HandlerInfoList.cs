/*
 * Lists the step handler types that a solution offers, each as a HandlerInfo whose name, display
 * name and description come from resource strings and whose type name comes from TypeToStr on the
 * handler class. TransformHelper adds an extension that filters a type's public properties down to
 * those marked with HandlerPropertyAttribute. Both methods are iterators, so no work happens until
 * the result is enumerated, and each new enumeration repeats all lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection;
using Belverel.DataSync.Providers;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Handlers;

namespace Belverel.DataSync.Run
{
    /// <summary>
    /// Holds an extension method; its namespace must be imported for GetPropertyInfos to be
    /// callable as if it were a member of Type.
    /// </summary>
    public static class TransformHelper
    {
        /// <summary>
        /// Yields each public property of the type that carries at least one
        /// HandlerPropertyAttribute, in the order GetProperties returns them; a type with no marked
        /// properties gives an empty sequence, not null.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetPropertyInfos(this Type type)
        {
            foreach (var info in type.GetProperties())
            {
                // Any() stops at the first attribute found, so a property with several of these
                // attributes is still yielded only once.
                if (info.GetCustomAttributes<HandlerPropertyAttribute>().Any() == false)
                {
                    continue;
                }

                // Because this is a yield return, the properties are read only when enumeration
                // starts.
                yield return info;
            }
        }
    }
}

namespace Belverel.DataSync.Run.Models
{
    public partial class Solution
    {
        /// <summary>
        /// Returns a fixed catalogue of nineteen handlers in this order, and adding a handler to
        /// the list means adding a yield line here. Each enumeration builds new HandlerInfo
        /// objects, so a caller that needs a stable list must store the results.
        /// </summary>
        public static IEnumerable<HandlerInfo> GetHandlerInfoList()
        {
            // Each entry makes three separate resource lookups. When a line is copied for a new
            // handler, all three IDs must be changed, or the new entry shows another handler's
            // texts.
            yield return new HandlerInfo() { Name = ResourceStrings.GetString(-1051504462), DisplayName = ResourceStrings.GetString(-1051505087), TypeName = TypeToStr(typeof(DataSyncStepHandler)), Description = ResourceStrings.GetString(-1051505047) };
            yield return new HandlerInfo() { Name = ResourceStrings.GetString(-1051503471), DisplayName = ResourceStrings.GetString(-1051505015), TypeName = TypeToStr(typeof(CmdStepHandler)), Description = ResourceStrings.GetString(-1051504974) };
            yield return new HandlerInfo() { Name = ResourceStrings.GetString(-1051502527), DisplayName = ResourceStrings.GetString(-1051504942), TypeName = TypeToStr(typeof(FileCopyStepHandler)), Description = ResourceStrings.GetString(-1051504958) };
            yield return new HandlerInfo() { Name = ResourceStrings.GetString(-1051502224), DisplayName = ResourceStrings.GetString(-1051504879), TypeName = TypeToStr(typeof(FileDeleteStepHandler)), Description = ResourceStrings.GetString(-1051504893) };
            yield return new HandlerInfo() { Name = ResourceStrings.GetString(-1051504855), DisplayName = ResourceStrings.GetString(-1051504823), TypeName = TypeToStr(typeof(CreateTextFileStepHandler)), Description = ResourceStrings.GetString(-1051504779) };
            yield return new HandlerInfo() { Name = ResourceStrings.GetString(-1051504738), DisplayName = ResourceStrings.GetString(-1051504719), TypeName = TypeToStr(typeof(DirectoryDeleteStepHandler)), Description = ResourceStrings.GetString(-1051504731) };
            yield return new HandlerInfo() { Name = ResourceStrings.GetString(-1051502913), DisplayName = ResourceStrings.GetString(-1051504696), TypeName = TypeToStr(typeof(CommandLineParameterStepHandler)), Description = ResourceStrings.GetString(-1051504660) };
            yield return new HandlerInfo() { Name = ResourceStrings.GetString(-1051503679), DisplayName = ResourceStrings.GetString(-1051506655), TypeName = TypeToStr(typeof(EnvironmentVariableStepHandler)), Description = ResourceStrings.GetString(-1051506621) };
            yield return new HandlerInfo() { Name = ResourceStrings.GetString(-1051508195), DisplayName = ResourceStrings.GetString(-1051506499), TypeName = TypeToStr(typeof(SetEnvironmentVariableStepHandler)), Description = ResourceStrings.GetString(-1051506478) };
            yield return new HandlerInfo() { Name = ResourceStrings.GetString(-1051506412), DisplayName = ResourceStrings.GetString(-1051506371), TypeName = TypeToStr(typeof(EmailStepHandler)), Description = ResourceStrings.GetString(-1051506396) };
            yield return new HandlerInfo() { Name = ResourceStrings.GetString(-1051501040), DisplayName = ResourceStrings.GetString(-1051506363), TypeName = TypeToStr(typeof(ExecuteSQLStepHandler)), Description = ResourceStrings.GetString(-1051506313) };
            yield return new HandlerInfo() { Name = ResourceStrings.GetString(-1051506288), DisplayName = ResourceStrings.GetString(-1051506254), TypeName = TypeToStr(typeof(HttpFileDownloadStepHandler)), Description = ResourceStrings.GetString(-1051506210) };
            yield return new HandlerInfo() { Name = ResourceStrings.GetString(-1051506189), DisplayName = ResourceStrings.GetString(-1051506157), TypeName = TypeToStr(typeof(HttpFileUploadStepHandler)), Description = ResourceStrings.GetString(-1051506115) };
            yield return new HandlerInfo() { Name = ResourceStrings.GetString(-1051506084), DisplayName = ResourceStrings.GetString(-1051506061), TypeName = TypeToStr(typeof(ProjectStatusReportStepHandler)), Description = ResourceStrings.GetString(-1051506027) };
            yield return new HandlerInfo() { Name = ResourceStrings.GetString(-1051506009), DisplayName = ResourceStrings.GetString(-1051507880), TypeName = TypeToStr(typeof(TraceStepHandler)), Description = ResourceStrings.GetString(-1051505972) };
            yield return new HandlerInfo() { Name = ResourceStrings.GetString(-1051507656), DisplayName = ResourceStrings.GetString(-1051505940), TypeName = TypeToStr(typeof(OuvviStepHandler)), Description = ResourceStrings.GetString(-1051505911) };
            yield return new HandlerInfo() { Name = ResourceStrings.GetString(-1051504299), DisplayName = ResourceStrings.GetString(-1051504231), TypeName = TypeToStr(typeof(DelayStepHandler)), Description = ResourceStrings.GetString(-1051505837) };
            yield return new HandlerInfo() { Name = ResourceStrings.GetString(-1051507801), DisplayName = ResourceStrings.GetString(-1051505642), TypeName = TypeToStr(typeof(VersionNumberIncrementStepHandler)), Description = ResourceStrings.GetString(-1051505764) };
            // Enumeration ends after this entry; a caller that stops early never runs the lookups
            // for entries it did not reach.
            yield return new HandlerInfo() { Name = ResourceStrings.GetString(-1051508324), DisplayName = ResourceStrings.GetString(-1051505738), TypeName = TypeToStr(typeof(SaveSolutionStepHandler)), Description = ResourceStrings.GetString(-1051505710) };
        }
    }
}
