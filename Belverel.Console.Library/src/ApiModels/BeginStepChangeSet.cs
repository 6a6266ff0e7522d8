/*
 * Messages that send a change set for one step of a project instance as raw bytes. The response
 * returns an integer ID.
 */
using Belverel.DataSync.Serializers;
using System;

namespace Belverel.Console.Library.ApiModels
{
    [SupportsXsDynamicSerializer("BeginStepChangeSetRequest", "")]
    public class BeginStepChangeSetRequest
    {
        public long InstanceID { get; set; }

        public int ProjectID { get; set; }

        public int StepID { get; set; }

        public byte[] Data { get; set; }
    }

    [SupportsXsDynamicSerializer("EndStepChangeSetResponse", "")]
    public class EndStepChangeSetResponse
    {
        public int ID { get; set; }
    }
}
