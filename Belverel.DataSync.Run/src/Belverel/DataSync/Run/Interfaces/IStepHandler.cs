/*
 * Contract for one step of a solution. A step can run either against a passed IExecutionContext or
 * with none, saves and restores its settings through GetConfig and PutConfig, supplies its own
 * configuration control, and raises Changed and StatusChanged. ExecutionContext, Image, Key, Name,
 * RunCondition and Result can be set from outside.
 */
using System;
using System.Data.SqlTypes;
using Belverel.DataSync.Providers;
using Belverel.DataSync.Run.Models;
using Belverel.DataSync.Run.Handlers;

namespace Belverel.DataSync.Run.Interfaces
{
    public interface IStepHandler
    {
        IExecutionContext ExecutionContext { get; set; }

        StepExecuteResult Execute(IExecutionContext context);
        StepExecuteResult Execute();

        string GetConfig();
        void PutConfig(Solution solution, string data);

        ImageIndex Image { get; set; }
        bool IsDataSyncHandler { get;  }

        string Key { get; set; }
        string Name { get; set; }

        string ConfigurationData { get;  }
        bool IsParentHandler { get; }
        DateTime LastSuccessfulRun { get; }
        ProjectPropertyView PropertyView { get; }

        StepHandlerControl GetConfigurationUI();

        event EventHandler Changed;
        event EventHandler StatusChanged;

        RunCondition RunCondition { get; set; }
        StepExecuteResult Result { get; set; }
    }
}
