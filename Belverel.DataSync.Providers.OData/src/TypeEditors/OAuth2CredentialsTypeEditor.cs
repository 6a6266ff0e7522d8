/*
 * Shows a modal dialog in a property grid to gather OAuth2 settings, then replaces the edited
 * value with the result of an access-token request. The edited object's ServiceUrl is read by
 * reflection to seed defaults, and its GetSecurityService method is called dynamically for both
 * the dialog and the token request.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.OData.TypeEditors
{
	internal class OAuth2CredentialsTypeEditor : UITypeEditor
	{
		#region Overrides of UITypeEditor

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{

			try
			{
				string serviceUrl = context.Instance.GetType().GetProperty("ServiceUrl").GetValue(context.Instance) as string;

				// An existing OAuth2ConnectionProperties value wins; without one, a missing
				// ServiceUrl gives empty properties, otherwise discovered defaults for that URL.
				var properties = (value as OAuth2ConnectionProperties) ?? (string.IsNullOrEmpty(serviceUrl) ? new OAuth2ConnectionProperties() : OAuth2ConnectionPropertiesDiscovery.GetDefault(serviceUrl));

				using (var editor = new OAuth2Connection(((dynamic) context.Instance).GetSecurityService(), properties))
				{
				    if (editor.ShowDialog() == DialogResult.OK)
				    {
				        // Dialog fields are copied into the same object, so an existing value is
				        // updated in place before the token request.
				        properties.AuthoriseUrl = editor.AuthoriseUrl;
				        properties.TokenUrl = editor.TokenUrl;
				        properties.ClientId = editor.ClientId;
				        properties.ClientSecret = editor.ClientSecret;
				        properties.Resource = editor.Resource;
				        properties.Scope = editor.Scope;
				        properties.RedirectUrl = editor.RedirectUrl;
				        properties.Code = editor.Code;
				        properties.GrantType = editor.GrantType;
				        properties.Code = editor.Code;

				        return OAuth2ConnectionPropertiesDiscovery.AccessToken(((dynamic) context.Instance).GetSecurityService(), properties);
				    }
				}

                // Cancelling the dialog leaves the property unchanged.
                return value;
			}
			catch (WebException ex)
			{
				// A response of unknown length (-1) or with an empty body falls through to a plain
				// rethrow.
				if (ex.Response != null && ex.Response.ContentLength > 0)
				{
					using (StreamReader sr = new StreamReader(ex.Response.GetResponseStream()))
					{
						string response = sr.ReadToEnd();
						Trace.WriteLine(ex.Message);
						Trace.WriteLine(response);
						// The server's body is appended after a blank line so the user sees its
						// error text.
						throw new ApplicationException(ex.Message + Environment.NewLine + Environment.NewLine + response);
					}
				}
				throw;
			}
		}


		#endregion
	}
}
