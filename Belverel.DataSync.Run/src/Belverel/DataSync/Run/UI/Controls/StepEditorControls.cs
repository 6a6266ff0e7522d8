using Belverel.DataSync.Run.Handlers;

namespace Belverel.DataSync.Run.UI.Controls
{
    // Configuration panels the step handlers open (GetConfigurationUI). The designer-built panels of
    // these names read their labels through the hidden ResourceStrings table (or are held by no
    // part), so these edit the same [HandlerProperty] settings in a property grid.

    public class DelayStepControl : HandlerPropertyGridControl
    {
        public DelayStepControl(DelayStepHandler handler) : base(handler)
        {
        }
    }

    public class DirectoryDeleteStepControl : HandlerPropertyGridControl
    {
        public DirectoryDeleteStepControl(DirectoryDeleteStepHandler handler) : base(handler)
        {
        }
    }

    public class EnvironmentVariableStepControl : HandlerPropertyGridControl
    {
        public EnvironmentVariableStepControl(EnvironmentVariableStepHandler handler) : base(handler)
        {
        }
    }

    public class EmailStepControl : HandlerPropertyGridControl
    {
        public EmailStepControl(EmailStepHandler handler) : base(handler)
        {
        }
    }

    public class ExecuteSqlControl : HandlerPropertyGridControl
    {
        public ExecuteSqlControl(ExecuteSQLStepHandler handler) : base(handler)
        {
        }
    }
}
