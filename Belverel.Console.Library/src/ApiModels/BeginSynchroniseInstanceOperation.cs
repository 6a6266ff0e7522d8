/*
 * Messages that request synchronisation of one project instance on a named branch. The response
 * reports a result type code, a message and a trace.
 */
using Belverel.DataSync.Serializers;

namespace Belverel.Console.Library.ApiModels
{
    [SupportsXsDynamicSerializer("BeginSynchroniseInstanceOperationRequest", "")]
    public class BeginSynchroniseInstanceOperationRequest
    {
        public long InstanceID { get; set; }

        public int ProjectID { get; set; }

        public string BranchName { get; set; }
    }

    [SupportsXsDynamicSerializer("BeginSynchroniseInstanceOperationResponse", "")]
    public class BeginSynchroniseInstanceOperationResponse
    { 
        public int Type { get; set; }
        public string Message { get; set; }
        public string Trace { get; set; }
    }
}
