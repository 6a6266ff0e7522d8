/*
 * Display rules for one provider type: its display name plus the parameters to hide and the
 * parameters to transform for display.
 */
using System.Collections.Generic;

namespace Belverel.Console.Library
{
    public class DataSyncProjectProviderInfo
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public List<DataSyncProjectProviderParameterInfo> HideParameters { get; set; }
        public List<DataSyncProjectProviderTransformParameterInfo> TransformParameters { get; set; }
    }
}
