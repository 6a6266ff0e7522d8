using System;
using System.Data;
using Belverel.DataSync;

/// <summary>
/// Data Table Header
/// </summary>
internal sealed class SettingsDataTable : DataTable
{
    public SettingsDataTable()
    {
        Columns.Add("IsNameColumn", typeof(bool));
        Columns.Add("EnableColumn", typeof(bool));
        Columns.Add("TargetColumn", typeof(string));
        Columns.Add("Type", typeof(string));
        Columns.Add("Size", typeof(int));
        Columns.Add("IsExternal", typeof(bool));
    }

    protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
    {
        var Row = base.NewRowFromBuilder(builder);

        // Rows added without values get false rather than DBNull, so readers can cast these flags
        // directly.
        if (Row["IsNameColumn"] == DBNull.Value)
            Row["IsNameColumn"] = false; // Assign to false if the value was null

        if (Row["EnableColumn"] == DBNull.Value)
            Row["EnableColumn"] = false; // Assign to false if the value was null

        if (Row["Type"] == DBNull.Value)
            Row["Type"] = typeof(string).FullName;

        // This runs after IsNameColumn has been defaulted, so IsExternal is never read from a
        // null. A row with no explicit values ends up external.
        if (Row["IsExternal"] == DBNull.Value)
            Row["IsExternal"] = !DataSchemaTypeConverter.ConvertTo<bool>(Row["IsNameColumn"]);

        return Row;
    }
}
