using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.UI;

namespace Belverel.DataSync.Run
{
    // Configuration panels the step handlers open (GetConfigurationUI). The designer-built panels of
    // these names read their labels through the hidden ResourceStrings table (or are held by no
    // part), so these edit the same [HandlerProperty] settings in a property grid.

    public class CmdStepEditorControl : HandlerPropertyGridControl
    {
        public CmdStepEditorControl(CmdStepHandler handler) : base(handler)
        {
        }
    }

    public class CommandLineParameterControl : HandlerPropertyGridControl
    {
        public CommandLineParameterControl(CommandLineParameterStepHandler handler) : base(handler)
        {
        }
    }

    public class CreateTextFileStepEditor : HandlerPropertyGridControl
    {
        public CreateTextFileStepEditor(CreateTextFileStepHandler handler) : base(handler)
        {
        }
    }

    public class FileCopyStepControl : HandlerPropertyGridControl
    {
        public FileCopyStepControl(FileCopyStepHandler handler) : base(handler)
        {
        }
    }

    public class SaveSolutionControl : HandlerPropertyGridControl
    {
        public SaveSolutionControl(SaveSolutionStepHandler handler) : base(handler)
        {
        }
    }

    public class SetEnvironmentVariableControl : HandlerPropertyGridControl
    {
        public SetEnvironmentVariableControl(SetEnvironmentVariableStepHandler handler) : base(handler)
        {
        }
    }

    public class TraceStepControl : HandlerPropertyGridControl
    {
        public TraceStepControl(TraceStepHandler handler) : base(handler)
        {
        }
    }

    public class VersionNumberIncrementControl : HandlerPropertyGridControl
    {
        public VersionNumberIncrementControl(VersionNumberIncrementStepHandler handler) : base(handler)
        {
        }
    }
}
