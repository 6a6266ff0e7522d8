/*
 * Receives settings through five setters: path, file name, filter and table name as strings, plus
 * an enabled flag.
 */
using System.Windows.Forms;
using Belverel.DataSync.Compiler;

internal interface ISettingsWriter
{
    void SetPath(string value);

    void SetFileName(string value);

    void SetFilter(string value);

    void SetTableName(string value);

    void SetEnabled(bool value);
}
