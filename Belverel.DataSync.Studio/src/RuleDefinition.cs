/*
 * Plain holder for a rule's name, description, conditions (ColumnDefinition items) and actions
 * (ConstraintDefinition items), exposed through get and set method pairs with no validation.
 */
using System.Collections.Generic;

public sealed class RuleDefinition
{
    private string _name;
    private string _description;
    /// <summary>
    /// Both lists start empty rather than null. The setters replace the list reference with any
    /// value, including null, so callers still holding the old list no longer see changes.
    /// </summary>
    private IList<ColumnDefinition> _conditions = new List<ColumnDefinition>();
    private IList<ConstraintDefinition> _actions = new List<ConstraintDefinition>();

    public string GetName()
    {
        return _name;
    }

    public void SetName(string value)
    {
        _name = value;
    }

    public string GetDescription()
    {
        return _description;
    }

    public void SetDescription(string value)
    {
        _description = value;
    }

    public IList<ColumnDefinition> GetConditions()
    {
        return _conditions;
    }

    public void SetConditions(IList<ColumnDefinition> value)
    {
        _conditions = value;
    }

    public IList<ConstraintDefinition> GetActions()
    {
        return _actions;
    }

    public void SetActions(IList<ConstraintDefinition> value)
    {
        _actions = value;
    }
}
