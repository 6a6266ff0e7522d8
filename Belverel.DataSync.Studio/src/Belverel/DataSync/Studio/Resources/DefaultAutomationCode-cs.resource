using System;
using System.Collections.Generic;
using System.Linq;
using Belverel.DataSync;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Automation
{
    public class ProjectAutomationOverride : ProjectAutomationShared
    {
        // Override the project events here, for example Start() or End(ProjectAutomationResult result).
    }
}
