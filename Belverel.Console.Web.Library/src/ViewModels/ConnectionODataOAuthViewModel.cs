/*
 * Edits an OData connection authorized with the OAuth authorization-code flow. The constructor
 * loads the service URL and the client settings, but never any tokens. GetOAuthUrl builds the
 * authorize link the user is sent to. GetOAuthToken exchanges the returned code at the token
 * endpoint and keeps the tokens on this object. GetConnectionParameters must be called after that
 * to persist them, because tokens are written only when they are present. The secret and the
 * tokens are encrypted through the security service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using Newtonsoft.Json.Linq;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Web.Library.ViewModels
{
	public class ConnectionODataOAuthViewModel : ConnectionGenericViewModel
	{
		/// <summary>
		/// The mask shown in place of a stored secret. GetPasswordValue returns it for any
		/// non-empty value.
		/// </summary>
		private static string DEFAULT_PASSWORD_VALUE = "********";

		public ConnectionODataOAuthViewModel()
		{
		}

		public ConnectionODataOAuthViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
		{
			this.RegistryItem = model;

			foreach (var p in connection.Parameters)
			{
				switch (p.Name)
				{
					case "ServiceUrl": ServiceUrl = p.Value; break;
					case "OAuth_AuthoriseUrl": AuthoriseUrl = p.Value; break;
					case "OAuth_TokenUrl": TokenUrl = p.Value; break;
					case "OAuth_Resource": Resource = p.Value; break;
					case "OAuth_Scope": Scope = p.Value; break;
					case "OAuth_State": State = p.Value; break;
					case "OAuth_ClientId": ClientID = p.Value; break;
					case "OAuth_ClientSecret": ClientSecret = p.Value; break;
				}
			}
		}

		public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
		{
			parameters["ServiceUrl"] = ServiceUrl;
			
			parameters["OAuth_AuthoriseUrl"] = this.AuthoriseUrl;
			parameters["OAuth_TokenUrl"] = this.TokenUrl;
			parameters["OAuth_Resource"] = this.Resource;
			parameters["OAuth_Scope"] = this.Scope;
			parameters["OAuth_State"] = this.State;
			parameters["OAuth_ClientId"] = this.ClientID;
			// When the submitted secret still equals the mask, nothing is written, so the stored
			// secret entry stays in the dictionary.
			if(!DEFAULT_PASSWORD_VALUE.Equals(ClientSecret))
				parameters["OAuth_ClientSecret"] = securityService.EncryptString(this.ClientSecret);
			
			if (!string.IsNullOrEmpty(AccessToken))
				parameters["OAuth_AccessToken"] = securityService.EncryptString(this.AccessToken);

			if (!string.IsNullOrEmpty(RefreshToken))
				parameters["OAuth_RefreshToken"] = securityService.EncryptString(this.RefreshToken);

			// The expiry is saved as formatted local time from GetOAuthToken, not encrypted.
			if (!string.IsNullOrEmpty(TokenExpires))
				parameters["OAuth_TokenExpires"] = this.TokenExpires;

			if (!string.IsNullOrEmpty(TokenType))
				parameters["OAuth_TokenType"] = this.TokenType;

			return parameters;
		}

		public string ServiceUrl { get; set; }
		
		public string AuthoriseUrl { get; set; }

		public string TokenUrl { get; set; }

		public string Resource { get; set; }

		public string Scope { get; set; }

		public string State { get; set; }

		public string ClientID { get; set; }

		public string ClientSecret { get; set; }

		public string TokenType { get; set; }

		public string AccessToken { get; set; }

		public string RefreshToken { get; set; }

		public string TokenExpires { get; set; }

		public override bool IsValid(ModelStateDictionary state)
		{
			base.IsValid(state);

			if (string.IsNullOrEmpty(ServiceUrl))
				state.AddModelError("ServiceUrl", "Service URL is required.");

			if (string.IsNullOrEmpty(AuthoriseUrl))
				state.AddModelError("AuthoriseUrl", "Authorise URL is required.");

			if (string.IsNullOrEmpty(TokenUrl))
				state.AddModelError("TokenUrl", "Token URL is required.");

			if (string.IsNullOrEmpty(ClientID))
				state.AddModelError("ClientID", "Client ID is required.");

			if (string.IsNullOrEmpty(ClientSecret))
				state.AddModelError("ClientSecret", "Client Secret is required.");

			return state.IsValid;
		}
		public string GetPasswordValue(string value)
		{
			if (!string.IsNullOrEmpty(value))
				return DEFAULT_PASSWORD_VALUE;
			return null;
		}

		public override bool IsOAuth => true;

		public override string GetOAuthUrl(string redirecturl)
		{
			var b = new StringBuilder();
			b.Append(AuthoriseUrl);
			// Uri.EscapeDataString throws ArgumentNullException when ClientID or redirecturl is
			// null.
			b.AppendFormat("?client_id={0}", Uri.EscapeDataString(ClientID));
			// These request an authorization code returned in the query string and force a fresh
			// sign-in.
			b.Append("&response_type=code");
			b.AppendFormat("&redirect_uri={0}", Uri.EscapeDataString(redirecturl));
			b.Append("&response_mode=query");
			b.Append("&prompt=login");
			
			// Resource, scope and state are appended only when set, each URL-escaped.
			if (!string.IsNullOrEmpty(Resource))
				b.AppendFormat("&resource={0}", Uri.EscapeDataString(Resource));

			if (!string.IsNullOrEmpty(Scope))
				b.AppendFormat("&scope={0}", Uri.EscapeDataString(Scope));

			if (!string.IsNullOrEmpty(State))
				b.AppendFormat("&state={0}", Uri.EscapeDataString(State));

			return b.ToString();
		}
		public override bool GetOAuthToken(string redirectUri, string code, ISecurityService securityService)
		{
			var postdata = new Dictionary<string, string>
			{
				{"grant_type", "authorization_code"},
				{"redirect_uri", redirectUri},
				{"client_id", ClientID},
				{"client_secret", securityService.GetEncryptedString(ClientSecret)},
				{"code", code},
				{"resource", Resource}
			};

			// The code exchange is posted form-encoded, and the reply is parsed as JSON.
			var result = JToken.Parse(new HttpWebRequestHelper().PostRequestAsString(postdata, "application/x-www-form-urlencoded", TokenUrl));

			// access_token, token_type and expires_in must all be present, because a missing key
			// leaves the indexer returning null and the call throws. refresh_token is optional.
			AccessToken = result["access_token"].ToObject<string>();
			RefreshToken = result["refresh_token"]?.ToObject<string>();
			TokenType = result["token_type"].ToObject<string>();
			var expireDate = DateTime.Now;
			// For example, expires_in 3600 received at 10:00:00 local time gives an expiry string
			// ending in "11:00:00", in 24-hour format.
			expireDate = expireDate.AddSeconds(result["expires_in"].ToObject<int>());
			TokenExpires = expireDate.ToString("yyyy-MM-dd HH:mm:ss");

			// The method returns true whenever nothing above has thrown. Failures surface only as
			// exceptions.
			return true;
		}

	}
}
