/*
 * Holds one process-wide registry of mapping rules in two collections, main and extra, both empty
 * at start. The single instance is built with the type and returned by GetInstance. Setters
 * replace a whole collection instead of copying into it, so references obtained earlier keep
 * pointing at the old one.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Belverel.DataSync;

internal sealed class MappingRuleRegistry
{
    private ICollection<MappingRule> _mappingRules;
    private ICollection<MappingRule> _extraRules;

    private MappingRuleRegistry()
    {
        SetMappingRules(new Collection<MappingRule>());
        SetExtraRules(new Collection<MappingRule>());
    }

    private static readonly MappingRuleRegistry Instance = new MappingRuleRegistry();

    public static MappingRuleRegistry GetInstance()
    {
        return Instance;
    }

    public ICollection<MappingRule> GetMappingRules()
    {
        return _mappingRules;
    }

    public void SetMappingRules(ICollection<MappingRule> value)
    {
        _mappingRules = value;
    }

    public ICollection<MappingRule> GetExtraRules()
    {
        return _extraRules;
    }

    public void SetExtraRules(ICollection<MappingRule> value)
    {
        _extraRules = value;
    }
}
