/*
 * Messages that append more bytes to an existing change set, which is identified by ID. The
 * response echoes an ID.
 */
using Belverel.DataSync.Serializers;
using System;

namespace Belverel.Console.Library.ApiModels
{
    [SupportsXsDynamicSerializer("BeginStepChangeSetAppendRequest", "")]
    public class BeginStepChangeSetAppendRequest
    {
        public int ID { get; set; }

        public byte[] Data { get; set; }
    }

    [SupportsXsDynamicSerializer("EndStepChangeSetAppendResponse", "")]
    public class EndStepChangeSetAppendResponse
    {
        public int ID { get; set; }
    }
}
