/*
 * Holds one row per mapped field and keeps per-row column errors that mark repeated source or
 * destination field names. Each add, change or delete runs CheckForDuplicateNames, which clears
 * and recomputes errors on the other live rows, checks the affected row against them, and then
 * marks rows whose DataType is still the placeholder "-na-". NewRowFromBuilder fills unset columns
 * of a new row with defaults, using "-na-" for names and for unknown data types, so the duplicate
 * check skips names that were never entered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Belverel.DataSync;

/// <summary>
/// A schema map table that flags duplicate field names.
/// </summary>
internal sealed class ItemTable : DataTable
{
    public ItemTable()
    {
        Columns.Add("FieldName", typeof(string));
        Columns.Add("IdentifierField", typeof(bool));
        Columns.Add("DataType", typeof(string));
        Columns.Add("StringFixedLength", typeof(int));
        Columns.Add("AutoSequence", typeof(bool));
        Columns.Add("DestinationFieldName", typeof(string));
        Columns.Add("SaveChanges", typeof(bool));
        Columns.Add("IsKeyField", typeof(bool));
        Columns.Add("IsUpdateLastModified", typeof(bool));
        Columns.Add("IsUpdateLastModifiedBy", typeof(bool));
        Columns.Add("CompareMode", typeof(string));
        Columns.Add("TranslationType", typeof(string));
        Columns.Add("Expression", typeof(string));
        Columns.Add("UseExpression", typeof(bool));
    }

    /// <summary>
    /// Re-checking after a deletion frees the names the row held, so a row that only duplicated it
    /// loses its error.
    /// </summary>
    protected override void OnRowDeleted(DataRowChangeEventArgs e)
    {
        CheckForDuplicateNames(e);
        base.OnRowDeleted(e);
    }

    protected override void OnRowChanged(DataRowChangeEventArgs e)
    {
        // Other actions, such as Commit or Rollback, leave the errors as they are.
        if (e.Action == DataRowAction.Add || e.Action == DataRowAction.Change || e.Action == DataRowAction.Delete)
        {
            CheckForDuplicateNames(e);
        }

        base.OnRowChanged(e);
    }

    private void CheckForDuplicateNames(DataRowChangeEventArgs args)
    {
        if (args.Row == null)
            return;

        var names = new HashSet<string>();
        var destinationFieldNames = new HashSet<string>();

        // Among the other rows the first holder of a name keeps it and later ones are flagged. For
        // example, with R1 and R2 both named "Id" and R3 changed to "Id", R1 is clean, R2 is
        // flagged here, and R3 is flagged after the loop.
        foreach (var row in Rows)
        {
            // Deleted rows are skipped because reading their current values throws; the affected
            // row is handled separately after this loop.
            if (row != args.Row && ((DataRow)row).RowState != DataRowState.Deleted)
            {
                ((DataRow)row).ClearErrors();

                // DBNull is treated like the "-na-" sentinel, so neither takes part in duplicate
                // detection.
                var field = ((DataRow)row)["FieldName"] == DBNull.Value ? "-na-" : ((DataRow)row)["FieldName"].ToString();

                if (field != "-na-")
                {
                    if (!names.Contains(field))
                    {
                        names.Add(field);
                    }
                    else
                    {
                        ((DataRow)row).SetColumnError("FieldName", "Field Name '" + field + "' is already in use.");
                    }
                }

                var destinationField = ((DataRow)row)["DestinationFieldName"] == DBNull.Value ? "-na-" : ((DataRow)row)["DestinationFieldName"].ToString();

                if (destinationField != "-na-")
                {
                    if (!destinationFieldNames.Contains(destinationField))
                    {
                        destinationFieldNames.Add(destinationField);
                    }
                    else
                    {
                        ((DataRow)row).SetColumnError("DestinationFieldName", "Field Name '" + destinationField + "' is already in use.");
                    }
                }
            }
        }
        
        // A deleted row's own values are not checked, since it no longer counts.
        if (args.Action != DataRowAction.Delete)
        {
            args.Row.ClearErrors();

            var thisField = args.Row["FieldName"] == DBNull.Value ? "-na-" : args.Row["FieldName"].ToString();
            var thisDestinationField = args.Row["DestinationFieldName"] == DBNull.Value ? "-na-" : args.Row["DestinationFieldName"].ToString();

            // names holds every other live row's name, so the affected row is flagged whenever any
            // of them uses it, even one that was itself left unflagged.
            if (thisField != "-na-" && names.Contains(thisField))
            {
                args.Row.SetColumnError("FieldName", "Field Name '" + thisField + "' is already in use.");
            }

            if (thisDestinationField != "-na-" && destinationFieldNames.Contains(thisDestinationField))
            {
                args.Row.SetColumnError("DestinationFieldName", "Field Name '" + thisDestinationField + "' is already in use.");
            }
        }

        foreach (var row in Rows)
        {
            // The type test keeps DBNull away from the string cast. This pass runs after the
            // ClearErrors calls above, so its DataType errors are not wiped in the same run.
            if (((DataRow)row).RowState != DataRowState.Deleted && ((DataRow)row)["DataType"].GetType() == typeof(String) && (String)((DataRow)row)["DataType"] == "-na-")
            {
                ((DataRow)row).SetColumnError("DataType", "Compare mode must not equal -na-");
            }
        }
    }

    /// <summary>
    /// Each column left as DBNull on a new row gets a default here.
    /// </summary>
    protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
    {
        DataRow row = base.NewRowFromBuilder(builder);

        if (row["FieldName"] == DBNull.Value)
        { 
            row["FieldName"] = "-na-";
        }

        if (row["DestinationFieldName"] == DBNull.Value)
        {
            row["DestinationFieldName"] = "-na-";
        }

        // A DataType that is absent from DataTypeList is also reset to "-na-", which the check
        // above then flags.
        if (row["DataType"] == DBNull.Value || !DataTypeList.GetDataTypeList().Contains((string)row["DataType"]))
        {
            row["DataType"] = "-na-";
        }

        if (row["StringFixedLength"] == DBNull.Value)
        {
            // -1 is the default fixed length.
            row["StringFixedLength"] = -1;
        }

        if (row["AutoSequence"] == DBNull.Value)
        {
            row["AutoSequence"] = false;
        }

        if (row["IdentifierField"] == DBNull.Value)
        {
            row["IdentifierField"] = false;
        }

        if (row["SaveChanges"] == DBNull.Value)
        {
            row["SaveChanges"] = false;
        }

        if (row["IsKeyField"] == DBNull.Value)
        {
            row["IsKeyField"] = false;
        }

        if (row["IsUpdateLastModified"] == DBNull.Value)
        {
            row["IsUpdateLastModified"] = false;
        }

        if (row["IsUpdateLastModifiedBy"] == DBNull.Value)
        {
            row["IsUpdateLastModifiedBy"] = false;
        }

        if(row["Expression"] == DBNull.Value)
        {
            // Expression starts as the enum member's name text; CompareMode and TranslationType
            // get no default and stay DBNull.
            row["Expression"] = Belverel.DataSync.DataSchemaCompareMode.Default.ToString();
        }

        if (row["UseExpression"] == DBNull.Value)
        {
            row["UseExpression"] = true;
        }

        return row;
    }
}
