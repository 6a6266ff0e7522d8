/*
 * Messages that start a project. The classes are serialized under the names StartProjectRequest
 * and StartProjectResponse, not under their class names. InstanceID is nullable on both sides.
 */
using Belverel.DataSync.Serializers;
using System;

namespace Belverel.Console.Library.ApiModels
{
    [SupportsXsDynamicSerializer("StartProjectRequest", "")]
    public class BeginStartProjectRequest
    {
        public int ProjectID { get; set; }

        public string Context { get; set; }

        public long? InstanceID { get; set; }

        public string Branch { get; set; }

        public string DependencyName { get; set; }

        public bool Wake { get; set; }
    }

    [SupportsXsDynamicSerializer("StartProjectResponse", "")]
    public class EndStartProjectResponse
    {
        public long? InstanceID { get; set; }
    }
}
