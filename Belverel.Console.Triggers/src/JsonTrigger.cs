/*
 * Polls a JSON service and takes a date and time from one value in the reply as the trigger value.
 * Pulse loads and token-expands the settings, requests the URL with an application/json Accept
 * header, and selects a token with the configured Expression. It returns that token's time as a
 * UTC file time, or 0 when nothing usable is found or the request fails with a WebException. The
 * TransformMessage overloads convert between JsonTriggerData and a single Trigger XML element,
 * encrypting the password on write.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml;
using Newtonsoft.Json.Linq;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Triggers
{
	[global::Belverel.Console.Library.Designer.DesignerAttribute(DisplayName = "Json Trigger", Description = "Trigger that runs by calling a remote Json Http Service.")]
	public class JsonTrigger : global::Belverel.Console.Library.Handlers.TriggerHandler, global::Belverel.Console.Library.Interfaces.ITriggerData<global::Belverel.Console.Triggers.JsonTriggerData>
	{
		protected override long Pulse(global::System.DateTime pTrigger, global::System.DateTime cTrigger)
		{
			global::Belverel.Console.Library.Tokeniser tokeniser = new global::Belverel.Console.Library.Tokeniser(base.Settings, base.SecurityService);
			global::Belverel.Console.Triggers.JsonTriggerData jsonTriggerData = TransformMessage(base.Trigger.ConfigurationData);
			jsonTriggerData.Url = tokeniser.Expand(jsonTriggerData.Url, base.Tokens);
			jsonTriggerData.Expression = tokeniser.Expand(jsonTriggerData.Expression, base.Tokens);
			jsonTriggerData.Method = tokeniser.Expand(jsonTriggerData.Method, base.Tokens);
			jsonTriggerData.Timeout = tokeniser.Expand(jsonTriggerData.Timeout, base.Tokens);
			jsonTriggerData.Username = tokeniser.Expand(jsonTriggerData.Username, base.Tokens);
			jsonTriggerData.Password = tokeniser.Expand(jsonTriggerData.Password, base.Tokens);
			jsonTriggerData.Domain = tokeniser.Expand(jsonTriggerData.Domain, base.Tokens);
			try
			{
				global::Belverel.Console.Library.HttpWebRequestHelper httpWebRequestHelper = new global::Belverel.Console.Library.HttpWebRequestHelper
				{
					// Timeout must parse as a TimeSpan such as "00:00:10"; a FormatException is
					// not caught by the WebException handler.
					Timeout = global::System.TimeSpan.Parse(jsonTriggerData.Timeout)
				};
				// Credentials are chosen as in HttpTrigger: default network credentials without a
				// username, otherwise username and password, with the domain added only when one
				// is set.
				if (string.IsNullOrEmpty(jsonTriggerData.Username))
				{
					httpWebRequestHelper.Credentials = global::System.Net.CredentialCache.DefaultNetworkCredentials;
				}
				else if (string.IsNullOrEmpty(jsonTriggerData.Domain))
				{
					httpWebRequestHelper.Credentials = new global::System.Net.NetworkCredential(jsonTriggerData.Username, jsonTriggerData.Password);
				}
				else
				{
					httpWebRequestHelper.Credentials = new global::System.Net.NetworkCredential(jsonTriggerData.Username, jsonTriggerData.Password, jsonTriggerData.Domain);
				}
				global::System.Net.HttpWebRequest httpWebRequest = httpWebRequestHelper.CreateRequest(jsonTriggerData.Method, jsonTriggerData.Url);
				httpWebRequest.Accept = "application/json";
				using (WebResponse webResponse = httpWebRequest.GetResponse())
				{
					using (global::System.IO.StreamReader streamReader = new global::System.IO.StreamReader(webResponse.GetResponseStream()))
					{
						// The body must be a JSON object. An array or non-JSON reply makes
						// JObject.Parse throw, and that exception is not a WebException.
						JObject jObject = JObject.Parse(streamReader.ReadToEnd());
						string text = string.Empty;
						// Expression is a Json.NET SelectToken path; for example "data.modified"
						// reads the modified member inside data. A path with no match returns
						// null, which leads to 0.
						JToken token = jObject.SelectToken(jsonTriggerData.Expression);
						if (token != null)
						{
							text = token.ToString();
							// When Json.NET has already parsed the value as a date (JObject.Parse
							// turns ISO 8601 strings into Date tokens by default), that DateTime
							// is used directly instead of reparsing its string form.
							global::System.DateTime? tokenDate = token.Type == JTokenType.Date ? token.ToObject<global::System.DateTime?>() : null;
							if (tokenDate.HasValue)
							{
								return tokenDate.Value.ToFileTimeUtc();
							}
						}
						// Otherwise the token's text is parsed with invariant culture; a string
						// token "10:30" gives today at 10:30. Unlike HttpTrigger there is no
						// LastRun fallback, so an unparseable or missing value ends at return 0.
						if (global::System.DateTime.TryParse(text, global::System.Globalization.CultureInfo.InvariantCulture, global::System.Globalization.DateTimeStyles.AllowWhiteSpaces, out var result))
						{
							return result.ToFileTimeUtc();
						}
					}
				}
			}
			catch (global::System.Net.WebException ex)
			{
				// The failure is logged with the URL and full exception text, and execution then
				// reaches return 0.
				base.LogService.LogEvent(global::Belverel.Console.Library.Entities.LogSeverity.Error, "JsonTrigger.Pulse", jsonTriggerData.Url, ex.ToString());
			}
			return 0L;
		}

		/// <summary>
		/// Writes one Trigger element with every value HTML-encoded except Password. Password is
		/// replaced by SecurityService.EncryptString output when non-empty and left empty
		/// otherwise.
		/// </summary>
		public string TransformMessage(global::Belverel.Console.Triggers.JsonTriggerData message)
		{
			return string.Format("<Trigger Url=\"{0}\" Expression=\"{1}\" Method=\"{2}\" Timeout=\"{3}\" Username=\"{4}\" Password=\"{5}\" Domain=\"{6}\" />", global::System.Web.HttpUtility.HtmlEncode(message.Url), global::System.Web.HttpUtility.HtmlEncode(message.Expression), global::System.Web.HttpUtility.HtmlEncode(message.Method), global::System.Web.HttpUtility.HtmlEncode(message.Timeout), global::System.Web.HttpUtility.HtmlEncode(message.Username), string.IsNullOrEmpty(message.Password) ? string.Empty : base.SecurityService.EncryptString(message.Password), global::System.Web.HttpUtility.HtmlEncode(message.Domain));
		}

		/// <summary>
		/// Reverses the other overload: null or empty input gives the constructor defaults.
		/// Otherwise only the first element named Trigger, matched ignoring case, is read, and the
		/// loop then breaks.
		/// </summary>
		public global::Belverel.Console.Triggers.JsonTriggerData TransformMessage(string message)
		{
			global::Belverel.Console.Triggers.JsonTriggerData jsonTriggerData = new global::Belverel.Console.Triggers.JsonTriggerData();
			if (string.IsNullOrEmpty(message))
			{
				return jsonTriggerData;
			}
			using (global::System.IO.StringReader txtReader = new global::System.IO.StringReader(message))
			{
				global::System.Xml.XmlTextReader xmlTextReader = new global::System.Xml.XmlTextReader(txtReader);
				xmlTextReader.DtdProcessing = global::System.Xml.DtdProcessing.Prohibit;
				while (xmlTextReader.Read())
				{
					if (xmlTextReader.NodeType != global::System.Xml.XmlNodeType.Element || !xmlTextReader.Name.Equals("Trigger", global::System.StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}
					jsonTriggerData.Url = global::System.Web.HttpUtility.HtmlDecode(global::Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(xmlTextReader, "Url"));
					jsonTriggerData.Expression = global::System.Web.HttpUtility.HtmlDecode(global::Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(xmlTextReader, "Expression"));
					jsonTriggerData.Method = global::System.Web.HttpUtility.HtmlDecode(global::Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(xmlTextReader, "Method"));
					jsonTriggerData.Timeout = global::System.Web.HttpUtility.HtmlDecode(global::Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(xmlTextReader, "Timeout"));
					jsonTriggerData.Username = global::System.Web.HttpUtility.HtmlDecode(global::Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(xmlTextReader, "Username"));
					// Password is passed to SecurityService.GetEncryptedString without HtmlDecode.
					// When it is empty, or that call throws FormatException, Password stays null
					// and Domain is still read.
					string attributeVal = global::Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(xmlTextReader, "Password");
					if (!string.IsNullOrEmpty(attributeVal))
					{
						try
						{
							jsonTriggerData.Password = base.SecurityService.GetEncryptedString(attributeVal);
						}
						catch (global::System.FormatException)
						{
						}
					}
					jsonTriggerData.Domain = global::System.Web.HttpUtility.HtmlDecode(global::Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(xmlTextReader, "Domain"));
					break;
				}
			}
			return jsonTriggerData;
		}
	}
}
