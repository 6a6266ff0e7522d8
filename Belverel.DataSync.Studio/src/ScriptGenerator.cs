/*
 * Builds definition text from a rule's column conditions and its constraints. Every keyword and
 * punctuation piece comes from StringLookup. Format writes a header line, then one line per
 * condition column with separator lines between them, then a closing line. After that it appends
 * the FormatDefinition output for each constraint in the rule's actions. The private helpers
 * supply the fragments for each column, and QualifyName wraps names in a delimiter fragment. The
 * class keeps no state between calls.
 */
using System;
using System.Linq;
using System.Text;

internal sealed class ScriptGenerator : INameFormatter
{
    public ScriptGenerator()
    {
    }

    /// <summary>
    /// There are two layouts. For ColumnKind.Constraint, the qualified name and the constraint name
    /// come first, then a primary-key or unique fragment, then the column list. When both flags
    /// hold, the primary-key fragment wins. For any other kind, an optional unique fragment leads,
    /// then the constraint name, the qualified name and the column list.
    /// </summary>
    public string FormatDefinition(string schema, string name, ConstraintDefinition constraint)
    {
        StringBuilder stringBuilder = new StringBuilder();

        // Each column is wrapped in the delimiter fragment that QualifyName uses, and the columns
        // are joined by the separator fragment. For example, columns a and b become
        // delimiter+a+delimiter, separator, delimiter+b+delimiter. No columns give an empty
        // string.
        var columns = string.Join(StringLookup.Get(-85469022), constraint.GetColumns()
            .Select(s => StringLookup.Get(-85470048) + s + StringLookup.Get(-85470048)));

        if (constraint.GetKind() == ColumnKind.Constraint)
        {
            stringBuilder.Append(StringLookup.Get(-85511618) + QualifyName(schema, name) + StringLookup.Get(-85511669) + constraint.GetName() + StringLookup.Get(-85511661));

            if (constraint.IsPrimaryKey())
            {
                stringBuilder.Append(StringLookup.Get(-85511446));
            }
            else if (constraint.IsUnique())
            {
                stringBuilder.Append(StringLookup.Get(-85511433));
            }

            stringBuilder.Append(StringLookup.Get(-85502141) + columns + StringLookup.Get(-85511483));
        }
        else
        {
            stringBuilder.Append(StringLookup.Get(-85511460));

            if (constraint.IsUnique())
            {
                stringBuilder.Append(StringLookup.Get(-85511433));
            }

            stringBuilder.Append(StringLookup.Get(-85511470) + constraint.GetName() + StringLookup.Get(-85511520) + QualifyName(schema, name) + StringLookup.Get(-85479324) + columns + StringLookup.Get(-85511483));
        }

        return stringBuilder.ToString();
    }

    public string Format(RuleDefinition rule)
    {
        StringBuilder stringBuilder = new StringBuilder();

        // With no conditions the method returns an empty string, and the rule's actions are not
        // formatted.
        if (rule.GetConditions().Count > 0)
        {
            // The rule's name is passed as the schema part and its description as the name part.
            // An empty rule name therefore yields a single delimited part.
            stringBuilder.AppendLine(StringLookup.Get(-85511500) + QualifyName(rule.GetName(), rule.GetDescription()));
            stringBuilder.AppendLine(StringLookup.Get(-85502141));

            for (int i = 0; i < rule.GetConditions().Count; i++)
            {
                ColumnDefinition column = rule.GetConditions()[i];

                // The separator line goes before every column except the first, so three columns
                // get two separator lines.
                if (i > 0)
                {
                    stringBuilder.AppendLine(StringLookup.Get(-85469022));
                }

                // Trim strips any surrounding white space from the joined line. For example, the
                // parts that GetIdentity and GetDefault return as empty can leave white space at
                // the end.
                var line = (StringLookup.Get(-85470048) + column.Name + StringLookup.Get(-85511661) + GetTypeName(column) + StringLookup.Get(-85511552) + GetNullability(column) + StringLookup.Get(-85511552) + GetIdentity(column) + StringLookup.Get(-85511552) + GetDefault(column)).Trim();

                stringBuilder.Append(StringLookup.Get(-85477442) + line);
            }

            stringBuilder.AppendLine();
            stringBuilder.AppendLine(StringLookup.Get(-85511483));

            // Constraints are written after the closing line, each on its own line, using the same
            // schema and name arguments as the header.
            if (rule.GetActions().Count > 0)
            {
                foreach (ConstraintDefinition constraint in rule.GetActions())
                {
                    // A primary-key constraint is skipped only when at least one condition column
                    // has IsEnabled set. IsEnabled is the same flag that makes GetIdentity emit
                    // its fragment. Every other constraint is written.
                    if (!rule.GetConditions().Any(c => c.IsEnabled) || !constraint.IsPrimaryKey())
                    {
                        stringBuilder.AppendLine(FormatDefinition(rule.GetName(), rule.GetDescription(), constraint));
                    }
                }
            }
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Maps Kind to a type fragment. Decimal fills a two-slot template with Order and then Size,
    /// and String fills a one-slot template with Index. Any other Kind throws
    /// ArgumentOutOfRangeException, which leaves Format without returning.
    /// </summary>
    private string GetTypeName(ColumnDefinition column)
    {
        switch (column.Kind)
        {
            case ColumnType.Boolean:
                return StringLookup.Get(-85511528);
            case ColumnType.Integer:
                return StringLookup.Get(-85461691);
            case ColumnType.BigInteger:
                return StringLookup.Get(-85461655);
            case ColumnType.Decimal:
                return string.Format(StringLookup.Get(-85511313), column.Order, column.Size);
            case ColumnType.Double:
                return StringLookup.Get(-85511305);
            case ColumnType.DateTime:
                return StringLookup.Get(-85461665);
            case ColumnType.Guid:
                return StringLookup.Get(-85511351);
            case ColumnType.String:
                return string.Format(StringLookup.Get(-85511330), column.Index);
            case ColumnType.Text:
                return StringLookup.Get(-85511381);
            case ColumnType.Binary:
                return StringLookup.Get(-85511366);
            default:
                throw new ArgumentOutOfRangeException(StringLookup.Get(-85511419), string.Format(StringLookup.Get(-85511394), column));
        }
    }

    /// <summary>
    /// Any Source value not listed gives an empty string, so no default fragment appears for that
    /// column.
    /// </summary>
    private string GetDefault(ColumnDefinition column)
    {
        switch (column.Source)
        {
            case ColumnOption.NewGuid:
                return StringLookup.Get(-85511198);
            case ColumnOption.CurrentDateTime:
                return StringLookup.Get(-85511204);
            case ColumnOption.UtcDateTime:
                return StringLookup.Get(-85511259);
            case ColumnOption.Zero:
                return StringLookup.Get(-85511243);
            case ColumnOption.One:
                return StringLookup.Get(-85511291);
            case ColumnOption.EmptyString:
                return StringLookup.Get(-85511275);
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// The choice depends on IsPrimary alone: primary columns get one fragment and every other
    /// column gets the other.
    /// </summary>
    private string GetNullability(ColumnDefinition column)
    {
        if (!column.IsPrimary)
        {
            return StringLookup.Get(-85477622);
        }

        return StringLookup.Get(-85477579);
    }

    /// <summary>
    /// Columns without IsEnabled contribute an empty part to the line.
    /// </summary>
    private string GetIdentity(ColumnDefinition column)
    {
        if (!column.IsEnabled)
        {
            return string.Empty;
        }

        return StringLookup.Get(-85512091);
    }

    /// <summary>
    /// A null or empty schema gives the name alone inside delimiters. Otherwise the result is
    /// delimiter, schema, separator fragment, name, delimiter.
    /// </summary>
    private static string QualifyName(string schema, string name)
    {
        if (string.IsNullOrEmpty(schema))
        {
            return StringLookup.Get(-85470048) + name + StringLookup.Get(-85470048);
        }

        return StringLookup.Get(-85470048) + schema + StringLookup.Get(-85512124) + name + StringLookup.Get(-85470048);
    }
}
