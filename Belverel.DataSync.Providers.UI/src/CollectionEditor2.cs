using System;
using System.ComponentModel.Design;

namespace Belverel.DataSync.Providers.UI
{
    /// <summary>
    /// Base of the providers' collection editors: they override CreateInstance to make a new item
    /// and GetDisplayText to name it in the list. The property grid of the item is shown with
    /// its help text.
    /// </summary>
    public class CollectionEditor2 : CollectionEditor
    {
        public CollectionEditor2(Type type) : base(type)
        {
        }

        protected override CollectionForm CreateCollectionForm()
        {
            var form = base.CreateCollectionForm();
            form.Width = Math.Max(form.Width, 640);
            form.Height = Math.Max(form.Height, 480);
            return form;
        }
    }
}
