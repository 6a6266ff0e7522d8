/*
 * Polls an HTTP service whose response body should hold a date and time, and returns that time as
 * the trigger value. Pulse loads the stored settings through TransformMessage(string), expands
 * tokens in them, builds the request through HttpWebRequestHelper, and returns the parsed time as
 * a UTC file time. The TransformMessage overloads convert between HttpTriggerData and a single
 * Trigger XML element, with the password encrypted on write.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Triggers
{
	[global::Belverel.Console.Library.Designer.DesignerAttribute(DisplayName = "Http Trigger", Description = "Trigger that runs by calling a remote Http Service.")]
	public class HttpTrigger : global::Belverel.Console.Library.Handlers.TriggerHandler, global::Belverel.Console.Library.Interfaces.ITriggerData<global::Belverel.Console.Triggers.HttpTriggerData>
	{
		protected override long Pulse(global::System.DateTime pTrigger, global::System.DateTime cTrigger)
		{
			global::Belverel.Console.Library.Tokeniser tokeniser = new global::Belverel.Console.Library.Tokeniser(base.Settings, base.SecurityService);
			global::Belverel.Console.Triggers.HttpTriggerData httpTriggerData = TransformMessage(base.Trigger.ConfigurationData);
			httpTriggerData.Url = tokeniser.Expand(httpTriggerData.Url, base.Tokens);
			httpTriggerData.Method = tokeniser.Expand(httpTriggerData.Method, base.Tokens);
			httpTriggerData.Timeout = tokeniser.Expand(httpTriggerData.Timeout, base.Tokens);
			httpTriggerData.Username = tokeniser.Expand(httpTriggerData.Username, base.Tokens);
			httpTriggerData.Password = tokeniser.Expand(httpTriggerData.Password, base.Tokens);
			httpTriggerData.Domain = tokeniser.Expand(httpTriggerData.Domain, base.Tokens);
			try
			{
				// The fallback result is chosen before the request: the trigger's last run time
				// when one exists, otherwise the current UTC time. It is returned when the body
				// does not parse as a date, so a plain-text or empty reply still produces a
				// non-zero value.
				global::System.DateTime dateTime = ((!base.Trigger.LastRun.HasValue) ? global::System.DateTime.UtcNow : base.Trigger.LastRun.GetValueOrDefault());
				global::Belverel.Console.Library.HttpWebRequestHelper httpWebRequestHelper = new global::Belverel.Console.Library.HttpWebRequestHelper
				{
					// Timeout must parse as a TimeSpan, such as the default "00:00:10". A
					// FormatException here is not a WebException and leaves Pulse.
					Timeout = global::System.TimeSpan.Parse(httpTriggerData.Timeout)
				};
				// With no username, the request uses the process's default network credentials. A
				// username without a domain sends username and password, and a username with a
				// domain adds the domain as well.
				if (string.IsNullOrEmpty(httpTriggerData.Username))
				{
					httpWebRequestHelper.Credentials = global::System.Net.CredentialCache.DefaultNetworkCredentials;
				}
				else if (string.IsNullOrEmpty(httpTriggerData.Domain))
				{
					httpWebRequestHelper.Credentials = new global::System.Net.NetworkCredential(httpTriggerData.Username, httpTriggerData.Password);
				}
				else
				{
					httpWebRequestHelper.Credentials = new global::System.Net.NetworkCredential(httpTriggerData.Username, httpTriggerData.Password, httpTriggerData.Domain);
				}
				global::System.Net.HttpWebRequest httpWebRequest = httpWebRequestHelper.CreateRequest(httpTriggerData.Method, httpTriggerData.Url);
				httpWebRequest.Accept = "text/html";
				using (WebResponse webResponse = httpWebRequest.GetResponse())
				{
					using (global::System.IO.StreamReader streamReader = new global::System.IO.StreamReader(webResponse.GetResponseStream()))
					{
						// The whole body is parsed with invariant culture, and AllowWhiteSpaces
						// lets a reply such as "10:30" followed by a newline still parse, giving
						// today at 10:30.
						if (global::System.DateTime.TryParse(streamReader.ReadToEnd(), global::System.Globalization.CultureInfo.InvariantCulture, global::System.Globalization.DateTimeStyles.AllowWhiteSpaces, out var result))
						{
							return result.ToFileTimeUtc();
						}
						return dateTime.ToFileTimeUtc();
					}
				}
			}
			catch (global::System.Net.WebException ex)
			{
				// Failures are logged with the URL and full exception text, then fall through to
				// the 0 return below, the value Pulse gives when no time could be obtained.
				base.LogService.LogEvent(global::Belverel.Console.Library.Entities.LogSeverity.Error, "HttpTrigger.Pulse", httpTriggerData.Url, ex.ToString());
			}
			return 0L;
		}

		/// <summary>
		/// Writes the settings as one Trigger element with all values except Password HTML-encoded.
		/// A non-empty Password is replaced by SecurityService.EncryptString output, while a null
		/// or empty one becomes an empty attribute.
		/// </summary>
		public string TransformMessage(global::Belverel.Console.Triggers.HttpTriggerData message)
		{
			return string.Format("<Trigger Url=\"{0}\" Method=\"{1}\" Timeout=\"{2}\" Username=\"{3}\" Password=\"{4}\" Domain=\"{5}\" />", global::System.Web.HttpUtility.HtmlEncode(message.Url), global::System.Web.HttpUtility.HtmlEncode(message.Method), global::System.Web.HttpUtility.HtmlEncode(message.Timeout), global::System.Web.HttpUtility.HtmlEncode(message.Username), string.IsNullOrEmpty(message.Password) ? string.Empty : base.SecurityService.EncryptString(message.Password), global::System.Web.HttpUtility.HtmlEncode(message.Domain));
		}

		/// <summary>
		/// Reads settings back from the XML the other overload writes; null or empty input returns
		/// the constructor defaults. Only the first element named Trigger, compared ignoring case,
		/// is read before the loop breaks.
		/// </summary>
		public global::Belverel.Console.Triggers.HttpTriggerData TransformMessage(string message)
		{
			global::Belverel.Console.Triggers.HttpTriggerData httpTriggerData = new global::Belverel.Console.Triggers.HttpTriggerData();
			if (string.IsNullOrEmpty(message))
			{
				return httpTriggerData;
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
					httpTriggerData.Url = global::System.Web.HttpUtility.HtmlDecode(global::Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(xmlTextReader, "Url"));
					httpTriggerData.Method = global::System.Web.HttpUtility.HtmlDecode(global::Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(xmlTextReader, "Method"));
					httpTriggerData.Timeout = global::System.Web.HttpUtility.HtmlDecode(global::Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(xmlTextReader, "Timeout"));
					httpTriggerData.Username = global::System.Web.HttpUtility.HtmlDecode(global::Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(xmlTextReader, "Username"));
					// Password skips HtmlDecode and goes through
					// SecurityService.GetEncryptedString. An empty attribute or a FormatException
					// from that call leaves Password null, and reading continues with Domain.
					string attributeVal = global::Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(xmlTextReader, "Password");
					if (!string.IsNullOrEmpty(attributeVal))
					{
						try
						{
							httpTriggerData.Password = base.SecurityService.GetEncryptedString(attributeVal);
						}
						catch (global::System.FormatException)
						{
						}
					}
					httpTriggerData.Domain = global::System.Web.HttpUtility.HtmlDecode(global::Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(xmlTextReader, "Domain"));
					break;
				}
			}
			return httpTriggerData;
		}
	}
}
