/*
 * Renders a RuleDefinition as text. A header carries the qualified rule name, then one line per
 * condition column is assembled from type, nullability, enabled and source fragments. After that,
 * FormatItemSection adds one section per action constraint. All literal text comes from
 * StringLookup, and a rule without conditions produces an empty string.
 */
using System;
using System.Text;
using System.Linq;

internal sealed class SummaryTextFormatter : INameFormatter
{
    public SummaryTextFormatter()
    {
    }

    public string Format(RuleDefinition rule)
    {
        StringBuilder builder = new StringBuilder();
        // Actions are written only inside this branch, so a rule with actions but no conditions
        // still yields an empty string.
        if (rule.GetConditions().Count > 0)
        {
            builder.AppendLine(StringLookup.o(-85511500) + SummaryTextFormatter.QualifyName(rule.GetName(), rule.GetDescription()));
            builder.AppendLine(StringLookup.o(-85502141));
            for (int index = 0; index < rule.GetConditions().Count; index++)
            {
                ColumnDefinition column = rule.GetConditions()[index];
                // AppendLine puts the separator after the previous column and then breaks the
                // line. Three columns therefore get two separators, and the last column is ended
                // by the AppendLine below.
                if (index > 0)
                {
                    builder.AppendLine(StringLookup.o(-85469022));
                }
                // Trim strips whitespace only at the ends. An empty enabled or source fragment
                // still keeps the spacer around it.
                string line = (StringLookup.o(-85480340) + column.Name() + StringLookup.o(-85511891) + this.FormatType(column) + StringLookup.o(-85511552) + this.FormatNullability(column) + StringLookup.o(-85511552) + this.FormatEnabled(column) + StringLookup.o(-85511552) + this.FormatSource(column)).Trim();
                builder.Append(StringLookup.o(-85477442) + line);
            }
            builder.AppendLine();
            builder.AppendLine(StringLookup.o(-85479297));
            // The rule's name is passed as the owner and its description as the name.
            if (rule.GetActions().Count > 0)
            {
                foreach (ConstraintDefinition constraint in rule.GetActions())
                {
                    builder.AppendLine(this.FormatItemSection(rule.GetName(), rule.GetDescription(), constraint));
                }
            }
        }
        return builder.ToString();
    }

    /// <summary>
    /// Both column lists wrap each entry in the same delimiters QualifyName uses and join the
    /// entries with the separator. For example, columns A and B give prefix A suffix, separator,
    /// prefix B suffix.
    /// </summary>
    public string FormatItemSection(string owner, string name, ConstraintDefinition constraint)
    {
        StringBuilder builder = new StringBuilder();
        string columnList = string.Join(StringLookup.o(-85469022), from x in constraint.ami()
                                                                   select StringLookup.o(-85480340) + x + StringLookup.o(-85486323));
        string secondaryList = string.Join(StringLookup.o(-85469022), from x in constraint.r()
                                                                      select StringLookup.o(-85480340) + x + StringLookup.o(-85486323));
        // Kind c uses the first layout, built around the qualified name. Any other kind uses the
        // second layout, which can also carry the secondary list.
        if (constraint.amk() == ColumnKind.c)
        {
            builder.Append(StringLookup.o(-85511618) + SummaryTextFormatter.QualifyName(owner, name) + StringLookup.o(-85511900) + constraint.o() + StringLookup.o(-85511891));
            // amj is tested before y, so when both are true only the first fragment is written.
            if (constraint.amj())
            {
                builder.Append(StringLookup.o(-85511446));
            }
            else if (constraint.y())
            {
                builder.Append(StringLookup.o(-85511433));
            }
            // aml picks one of the same two fragments in either layout.
            builder.Append(constraint.aml() ? StringLookup.o(-85511912) : StringLookup.o(-85511924));
            builder.Append(StringLookup.o(-85502141) + columnList + StringLookup.o(-85479297));
        }
        else
        {
            builder.Append(StringLookup.o(-85511460));
            if (constraint.y())
            {
                builder.Append(StringLookup.o(-85511433));
            }
            builder.Append(constraint.aml() ? StringLookup.o(-85511912) : StringLookup.o(-85511924));
            builder.Append(StringLookup.o(-85511701) + constraint.o() + StringLookup.o(-85511687) + SummaryTextFormatter.QualifyName(owner, name) + StringLookup.o(-85479324) + columnList + StringLookup.o(-85512189));
            // The secondary list from r() appears only in the non-c layout, and only when it has
            // entries.
            if (constraint.r().Any<string>())
            {
                builder.Append(StringLookup.o(-85511731) + secondaryList + StringLookup.o(-85479297));
            }
        }
        return builder.ToString();
    }

    /// <summary>
    /// Kinds h and k fill in Order and Size or Index. Any value not listed here throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private string FormatType(ColumnDefinition column)
    {
        switch (column.Kind())
        {
            case ColumnType.f:
                return StringLookup.o(-85511528);
            case ColumnType.e:
                return StringLookup.o(-85461691);
            case ColumnType.d:
                return StringLookup.o(-85511715);
            case ColumnType.g:
                return StringLookup.o(-85461655);
            case ColumnType.h:
                return string.Format(StringLookup.o(-85511313), column.Order(), column.Size());
            case ColumnType.i:
                return StringLookup.o(-85511305);
            case ColumnType.j:
                return StringLookup.o(-85461665);
            case ColumnType.m:
                return StringLookup.o(-85511725);
            case ColumnType.k:
                return string.Format(StringLookup.o(-85511752), column.Index());
            case ColumnType.l:
                return StringLookup.o(-85511804);
            case ColumnType.n:
                return StringLookup.o(-85511792);
        }
        throw new ArgumentOutOfRangeException(StringLookup.o(-85512577), string.Format(StringLookup.o(-85511394), column));
    }

    /// <summary>
    /// Unlike FormatType, a source value not listed here gives an empty string instead of throwing.
    /// </summary>
    private string FormatSource(ColumnDefinition column)
    {
        switch (column.Source())
        {
            case ColumnOption.f:
                return StringLookup.o(-85512592);
            case ColumnOption.e:
                return StringLookup.o(-85512620);
            case ColumnOption.g:
                return StringLookup.o(-85512033);
            case ColumnOption.h:
                return StringLookup.o(-85511826);
            case ColumnOption.i:
                return StringLookup.o(-85511815);
            case ColumnOption.j:
                return StringLookup.o(-85511864);
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Picks one of two fragments based on IsPrimary alone.
    /// </summary>
    private string FormatNullability(ColumnDefinition column)
    {
        if (!column.IsPrimary())
        {
            return StringLookup.o(-85477622);
        }
        return StringLookup.o(-85477579);
    }

    /// <summary>
    /// Disabled columns add nothing and enabled ones add one fragment.
    /// </summary>
    private string FormatEnabled(ColumnDefinition column)
    {
        if (!column.IsEnabled())
        {
            return string.Empty;
        }
        return StringLookup.o(-85512643);
    }

    /// <summary>
    /// Without an owner only the name is wrapped. Otherwise owner and name are wrapped together
    /// around a middle separator, so owner X and name Y give prefix X middle Y suffix.
    /// </summary>
    private static string QualifyName(string owner, string name)
    {
        if (string.IsNullOrEmpty(owner))
        {
            return StringLookup.o(-85480340) + name + StringLookup.o(-85486323);
        }
        return StringLookup.o(-85480340) + owner + StringLookup.o(-85512696) + name + StringLookup.o(-85486323);
    }
}
