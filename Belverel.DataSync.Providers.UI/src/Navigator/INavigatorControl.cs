/*
 * Describes a database browser control: its selection events, an Initialize step, and the selected
 * object, statement and database that callers read once the user has chosen.
 */
using System;
using DatabaseSchema.SqlSchemaNavigator;

namespace Belverel.DataSync.Providers.UI.Navigator
{
    public interface INavigatorControl
    {
        event EventHandler SelectionChanged;
        event EventHandler SelectionDoubleClick;
        void Initialize();

        bool SelectedObjectValid { get; }

        SqlObject SelectedSqlObject { get; }

        string SelectedSqlStatement { get; }

        string SelectedSqlDatabase { get; }
    }
}
