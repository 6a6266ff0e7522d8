/*
 * Callbacks for a file handler's lifecycle: before opening, with a name and a control; after open,
 * save and close; on load or save failure, with the reader, schema and exception; plus dirty and
 * revert notifications.
 */
using System;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

internal interface IProjectEventListener
{
    #region Methods

    void OnBeforeOpen(ImportedFileHandler handler, string name, Control control);

    void OnOpened(ImportedFileHandler handler);

    void OnSaved(ImportedFileHandler handler);

    void OnClosed(ImportedFileHandler handler);

    void OnLoadFailed(ImportedFileHandler handler, IDataSourceReader reader, DataSchema schema, Exception exception);

    void OnSaveFailed(ImportedFileHandler handler, IDataSourceReader reader, DataSchema schema, Exception exception);

    void OnDirty(ImportedFileHandler handler);

    void OnRevert(ImportedFileHandler handler);
    #endregion
}
