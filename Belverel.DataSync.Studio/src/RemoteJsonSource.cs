/*
 * Runs an import action around a selection dialog that calls back into this class to sign in to a
 * remote service, fill itself from JSON queries and create new entries by POST. Execute holds the
 * UI context and the dialog in fields only while the dialog is open, so SetBaseAddress,
 * ResolveResource and ResolveIndex work only during that call. On OK the chosen resource is
 * downloaded into the known folder and the file is passed to an ImportedFileHandler. The
 * isSignedIn flag, set from IsUserNew, picks between alternative field names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Newtonsoft.Json.Linq;
using Belverel.DataSync;
using Belverel.DataSync.Studio.Actions;

internal sealed partial class RemoteJsonSource : ActionBase, IResourceResolver
{
    private FileSelectionForm importDialog;
    private IUIContext uiContext;
    private Uri serviceUri;
    private bool isSignedIn;
    /// <summary>
    /// Sends default credentials; after a successful sign-in it also carries cookies imported from
    /// the browser.
    /// </summary>
    private HttpWebRequestHelper webRequestHelper = new HttpWebRequestHelper { UseDefaultCredentials = true };

    private string GetServiceAuthority()
    {
        return serviceUri.GetLeftPart(UriPartial.Authority);
    }

    private string GetIdFieldName()
    {
        if (!isSignedIn)
        {
            return StringLookup.o(-85466225);
        }

        return StringLookup.o(-85466237);
    }

    private string GetNameFieldName()
    {
        if (!isSignedIn)
        {
            return StringLookup.o(-85466221);
        }

        return StringLookup.o(-85467033);
    }

    public override ActionResult2 Execute(IUIContext context)
    {
        uiContext = context;

        try
        {
            // The field holds the dialog so its callbacks into this class can reach it; the dialog
            // is disposed when this block ends.
            using (importDialog = new FileSelectionForm(this))
            {
                importDialog.o(global::AppContext.o().amz().aou());
                importDialog.o(CollectionHelpers.FirstListElementOrDefault(global::AppContext.o().amz().aou()));

                if (importDialog.ShowDialog(context.MainForm) == DialogResult.OK)
                {
                    // File.Create overwrites any existing file of that name, and
                    // GetKnownFolderPath throws on Windows below version 6.
                    string path = Path.Combine(KnownFolderPaths.GetKnownFolderPath(), string.Concat(importDialog.r(), StringLookup.o(-85466332)));

                    using (FileStream file = File.Create(path))
                    using (Stream stream = webRequestHelper.OpenReadStream(importDialog.amp().ToString()))
                    {
                        stream.CopyTo(file);
                    }

                    // The download streams are already closed here, so the handler sees the
                    // complete file.
                    ImportedFileHandler handler = new ImportedFileHandler((IProjectEventListener)context.MainForm, context.MainForm);
                    handler.q(path);

                    // The authority is recorded only after a successful import; a cancelled dialog
                    // returns Continue and records nothing.
                    global::AppContext.o().amz().aou().Insert(0, GetServiceAuthority());

                    return ActionResult2.Complete;
                }

                return ActionResult2.Continue;
            }
        }
        finally
        {
            // Both fields are cleared even when an exception escapes, so nothing keeps the
            // disposed dialog.
            uiContext = null;
            importDialog = null;
        }
    }

    public void SetBaseAddress(Uri address)
    {
        serviceUri = address;

        bool success = false;

        // The dialog's state picks sign-out or sign-in; either way a successful result reloads the
        // dialog below.
        if (importDialog.amn())
        {
            success = uiContext.DoOuvviSignOut(GetServiceAuthority(), uiContext.MainForm);
        }
        else
        {
            success = uiContext.DoOuvviSignIn(GetServiceAuthority(), uiContext.MainForm);
        }

        if (success)
        {
            // Copies browser cookies for serviceUri into the helper, so the queries and posts
            // below send them.
            webRequestHelper.ImportWebBrowserCookies(serviceUri);
            // This must follow the cookie import because IsUserNew queries the service; its result
            // selects field names for the next queries.
            isSignedIn = IsUserNew();

            importDialog.y(GetServiceAuthority());

            // Three queries fill the dialog in turn; the second query's filter embeds the field
            // name chosen by isSignedIn.
            foreach (JToken item in QueryItems(serviceUri, StringLookup.o(-85467017), StringLookup.o(-85467062), null, "Name"))
            {
                importDialog.o(item[StringLookup.o(-85467091)].ToObject<int>(), item["Name"].ToObject<string>());
            }

            foreach (JToken item in QueryItems(serviceUri, StringLookup.o(-85467100), StringLookup.o(-85467083) + GetIdFieldName() + StringLookup.o(-85467121), null, "Name"))
            {
                importDialog.o(item[GetIdFieldName()].ToObject<string>(), item[StringLookup.o(-85467091)].ToObject<int>(), item["Name"].ToObject<string>());
            }

            foreach (JToken item in QueryItems(serviceUri, StringLookup.o(-85467133), StringLookup.o(-85467113), null, GetNameFieldName()))
            {
                int id = item[StringLookup.o(-85467091)].ToObject<int>();
                int parentId = item[StringLookup.o(-85466886)].ToObject<int>();
                string name = item["Name"].ToObject<string>();
                // An entry is enabled only when its flag field equals one constant. Only enabled
                // entries get a link, built by formatting the id into a relative path resolved
                // against serviceUri.
                bool enabled = item[StringLookup.o(-85466934)].ToObject<string>() == StringLookup.o(-85466913);
                Uri link = enabled ? new Uri(serviceUri, string.Format(StringLookup.o(-85466992), id)) : null;

                importDialog.o(parentId, id, name, enabled, link);
            }

            importDialog.ams();
        }
    }

    public bool IsUserNew()
    {
        // Returns false at the first element that equals the constant ignoring case, and true when
        // none matches, including for an empty array.
        foreach (JToken item in webRequestHelper.GetRequestAsJson(new Uri(serviceUri, StringLookup.o(-85466757)).ToString()))
        {
            if (string.Equals(item.ToObject<string>(), StringLookup.o(-85466805), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
        }

        return true;
    }

    public ProjectItem ResolveResource(string label)
    {
        using (NewItemForm dialog = new NewItemForm())
        {
            if (dialog.ShowDialog(uiContext.MainForm) == DialogResult.OK)
            {
                // The posted counter value is the value read here plus one; for example 7 becomes
                // 8.
                JToken counter = webRequestHelper.GetRequestAsJson(new Uri(serviceUri, StringLookup.o(-85466790)).ToString());

                Dictionary<string, object> values = new Dictionary<string, object>
                {
                    { GetNameFieldName(), counter[StringLookup.o(-85466866)].ToObject<int>() + 1 },
                    { GetIdFieldName(), label },
                    { "Name", dialog.o() },
                    { StringLookup.o(-85466878), DateTime.UtcNow },
                    { StringLookup.o(-85466864), Environment.UserName }
                };

                JToken result = PostRequest(serviceUri, StringLookup.o(-85467100), new IDictionary<string, object>[] { values });

                ProjectItem item = new ProjectItem();
                // One record is posted, and the new item's index is the id from the first element
                // of the result list.
                item.SetIndex(result[StringLookup.o(-85466656)][0][StringLookup.o(-85467091)].ToObject<int>());
                item.SetLabel(label);
                item.SetDescription(dialog.o());

                return item;
            }
        }

        // Returns null when the user cancels the dialog.
        return null;
    }

    public ConnectionDetails ResolveIndex(int parentId)
    {
        using (ExecutionSettingsDialog dialog = new ExecutionSettingsDialog())
        {
            if (dialog.ShowDialog(uiContext.MainForm) == DialogResult.OK)
            {
                // Unlike ResolveResource, this counter query embeds a URI-escaped filter built
                // from parentId.
                JToken counter = webRequestHelper.GetRequestAsJson(new Uri(serviceUri, StringLookup.o(-85466636) + Uri.EscapeDataString(string.Format(StringLookup.o(-85466670), parentId)) + StringLookup.o(-85466693)).ToString());

                Dictionary<string, object> values = new Dictionary<string, object>
                {
                    { GetNameFieldName(), counter[StringLookup.o(-85466866)].ToObject<int>() + 1 },
                    { StringLookup.o(-85466886), parentId },
                    { "Name", dialog.GetName() },
                    { StringLookup.o(-85466934), StringLookup.o(-85466913) },
                    { StringLookup.o(-85466747), dialog.GetRunCondition() },
                    { StringLookup.o(-85466730), dialog.GetCount() },
                    { StringLookup.o(-85467551), StringLookup.o(-85467575) + XmlConvert.EncodeName(dialog.GetName()) + StringLookup.o(-85467561) },
                    { StringLookup.o(-85466878), DateTime.UtcNow },
                    { StringLookup.o(-85466864), Environment.UserName }
                };

                // The returned details carry this new id, the parent id, the name and the same
                // link form that SetBaseAddress builds.
                int id = PostRequest(serviceUri, StringLookup.o(-85467133), new IDictionary<string, object>[] { values })[StringLookup.o(-85466656)][0][StringLookup.o(-85467091)].ToObject<int>();

                ConnectionDetails details = new ConnectionDetails();
                details.MajorVersion(id);
                details.MinorVersion(parentId);
                details.DisplayName(dialog.GetName());
                details.Endpoint(new Uri(serviceUri, string.Format(StringLookup.o(-85466992), id)));

                return details;
            }
        }

        return null;
    }

    private JToken PostRequest(Uri baseUri, string path, IDictionary<string, object>[] items)
    {
        // A null path or null items throws ArgumentNullException before any request is made.
        path = path ?? throw new ArgumentNullException(StringLookup.o(-85467608));
        items = items ?? throw new ArgumentNullException(StringLookup.o(-85467587));

        return webRequestHelper.PostRequestAsJson(new Pair<bool, IDictionary<string, object>[]>(true, items), new Uri(baseUri, StringLookup.o(-85467594) + path).ToString());
    }
}
