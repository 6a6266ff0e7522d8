/*
 * A project node holding source-to-target name pairs. GetLabel returns the live list, not a copy,
 * and SetChildren replaces it with the list given.
 */
using System.Collections.Generic;

internal sealed class MappingSet : ProjectNode
{
    private List<MappingSet.Mapping> _mappings = new List<MappingSet.Mapping>();

    public MappingSet(string text)
        : base(text)
    {
    }

    public new List<MappingSet.Mapping> GetLabel()
    {
        return _mappings;
    }

    public void SetChildren(List<MappingSet.Mapping> value)
    {
        _mappings = value;
    }

    public sealed class Mapping
    {
        public string SourceName { get; set; }
        public string TargetName { get; set; }
    }
}
