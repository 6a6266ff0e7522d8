/*
 * Enumerations for synchronisation direction and the process that runs a project.
 */
using System.Xml.Serialization;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync
{
    public enum SynchronisationOption
    {
        SyncAtoB,
        SyncAtoBIncremental,
        SyncBtoA,
        SyncBtoAIncremental,
        SyncAandB
    }

    public enum SynchronisationProjectExecutionMode
    {
        /// <summary>
        /// InProc is 0, so it is the default value of an unset field of this type.
        /// </summary>
        InProc = 0,
        x86 = 1,
        x64 = 2
    }
}
