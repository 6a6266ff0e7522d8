/*
 * Collection editor whose editing form has no help button, opens centred on its parent, and uses
 * the menu font sized for the form's own DPI.
 */
using System.Windows.Forms;
using System.ComponentModel.Design;

public class DpiAwareCollectionEditor : CollectionEditor
{
    public DpiAwareCollectionEditor(System.Type type) : base(type)
    {
    }

    protected override CollectionForm CreateCollectionForm()
    {
        CollectionForm collectionForm = base.CreateCollectionForm();
        collectionForm.HelpButton = false;
        collectionForm.StartPosition = FormStartPosition.CenterParent;
        collectionForm.Font = SystemInformation.GetMenuFontForDpi(collectionForm.DeviceDpi);
        return collectionForm;
    }
}
