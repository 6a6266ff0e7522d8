/*
 * Has the same fields as the instance-synchronisation messages but is serialized under its own
 * message names for thread synchronisation.
 */
using Belverel.DataSync.Serializers;

namespace Belverel.Console.Library.ApiModels
{
    [SupportsXsDynamicSerializer("BeginSynchroniseThreadsOperationRequest", "")]
    public class BeginSynchroniseThreadsOperationRequest
    {
        public long InstanceID { get; set; }

        public int ProjectID { get; set; }

        public string BranchName { get; set; }
    }

    [SupportsXsDynamicSerializer("BeginSynchroniseThreadsOperationResponse", "")]
    public class BeginSynchroniseThreadsOperationResponse
    { 
        public int Type { get; set; }
        public string Message { get; set; }
        public string Trace { get; set; }
    }
}
