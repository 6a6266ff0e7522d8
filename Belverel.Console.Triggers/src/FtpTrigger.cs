/*
 * Polls an FTP server for a file's modification time and returns it as the trigger value. Pulse
 * loads the stored XML settings through TransformMessage(string), expands tokens in each one,
 * sends an MDTM request, and returns the modified time plus an optional delay as a UTC file time.
 * It returns 0 after a WebException. The two TransformMessage overloads convert between
 * FtpTriggerData and one Trigger XML element, encrypting the password on write.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Triggers
{
	[global::Belverel.Console.Library.Designer.DesignerAttribute(DisplayName = "Ftp Trigger", Description = "Trigger that runs when a file is modified on an FTP Server.")]
	public class FtpTrigger : global::Belverel.Console.Library.Handlers.TriggerHandler, global::Belverel.Console.Library.Interfaces.ITriggerData<global::Belverel.Console.Triggers.FtpTriggerData>
	{
		protected override long Pulse(global::System.DateTime pTrigger, global::System.DateTime cTrigger)
		{
			global::Belverel.Console.Library.Tokeniser tokeniser = new global::Belverel.Console.Library.Tokeniser(base.Settings, base.SecurityService);
			// Decoding and decryption happen first, so token expansion runs on plain values, the
			// decrypted password included.
			global::Belverel.Console.Triggers.FtpTriggerData ftpTriggerData = TransformMessage(base.Trigger.ConfigurationData);
			ftpTriggerData.FTPServer = tokeniser.Expand(ftpTriggerData.FTPServer, base.Tokens);
			ftpTriggerData.FTPServerPassive = tokeniser.Expand(ftpTriggerData.FTPServerPassive, base.Tokens);
			ftpTriggerData.FTPServerSSL = tokeniser.Expand(ftpTriggerData.FTPServerSSL, base.Tokens);
			ftpTriggerData.FTPServerAcceptSSLCertificate = tokeniser.Expand(ftpTriggerData.FTPServerAcceptSSLCertificate, base.Tokens);
			ftpTriggerData.Username = tokeniser.Expand(ftpTriggerData.Username, base.Tokens);
			ftpTriggerData.Password = tokeniser.Expand(ftpTriggerData.Password, base.Tokens);
			ftpTriggerData.Timeout = tokeniser.Expand(ftpTriggerData.Timeout, base.Tokens);
			ftpTriggerData.Delay = tokeniser.Expand(ftpTriggerData.Delay, base.Tokens);
			// An absent or unparseable Delay counts as no delay rather than an error, so null or
			// "5 min" gives TimeSpan.Zero.
			if (!global::System.TimeSpan.TryParse(ftpTriggerData.Delay, out var result))
			{
				result = global::System.TimeSpan.Zero;
			}
			global::Belverel.Console.Library.CertificateValidation.Setup();
			// UrlPathEncode escapes characters such as spaces in the path, so a space in the file
			// name is sent as %20.
			global::System.Net.FtpWebRequest ftpWebRequest = (global::System.Net.FtpWebRequest)global::System.Net.WebRequest.Create(global::System.Web.HttpUtility.UrlPathEncode(ftpTriggerData.FTPServer));
			// MDTM asks the server for the file's last-modified time, which FtpWebResponse exposes
			// as LastModified, without transferring the file's content.
			ftpWebRequest.Method = "MDTM";
			ftpWebRequest.Credentials = new global::System.Net.NetworkCredential(ftpTriggerData.Username, ftpTriggerData.Password);
			ftpWebRequest.EnableSsl = global::Belverel.Console.Library.BooleanHelper.GetBoolValue(ftpTriggerData.FTPServerSSL);
			ftpWebRequest.UsePassive = global::Belverel.Console.Library.BooleanHelper.GetBoolValue(ftpTriggerData.FTPServerPassive);
			ftpWebRequest.UseBinary = true;
			// Timeout must be a TimeSpan string such as "00:00:30" (30000 ms). Unlike Delay it has
			// no fallback, and a FormatException from Parse is not a WebException, so it leaves
			// Pulse.
			ftpWebRequest.Timeout = (int)global::System.TimeSpan.Parse(ftpTriggerData.Timeout).TotalMilliseconds;
			// Add runs only when the accept flag is set, and the finally block re-reads the same
			// flag. Each Add on this request is therefore matched by one Remove, whether
			// GetResponse succeeds or throws.
			if (global::Belverel.Console.Library.BooleanHelper.GetBoolValue(ftpTriggerData.FTPServerAcceptSSLCertificate))
			{
				global::Belverel.Console.Library.CertificateValidation.Add(ftpWebRequest);
			}
			try
			{
				using (global::System.Net.FtpWebResponse ftpWebResponse = (global::System.Net.FtpWebResponse)ftpWebRequest.GetResponse())
				{
					global::System.DateTime lastModified = ftpWebResponse.LastModified;
					// The delay shifts the reported time forward: a file modified at 10:00 with
					// Delay "00:05:00" yields 10:05, which ToFileTimeUtc then converts to
					// file-time ticks.
					lastModified = lastModified.Add(result);
					return lastModified.ToFileTimeUtc();
				}
			}
			catch (global::System.Net.WebException ex)
			{
				base.LogService.LogEvent(ex, "FtpTrigger.Pulse");
				return 0L;
			}
			finally
			{
				if (global::Belverel.Console.Library.BooleanHelper.GetBoolValue(ftpTriggerData.FTPServerAcceptSSLCertificate))
				{
					global::Belverel.Console.Library.CertificateValidation.Remove(ftpWebRequest);
				}
			}
		}

		/// <summary>
		/// Serialises the settings to one Trigger element using invariant culture. Every value but
		/// Password is HTML-encoded so quotes and ampersands survive as attribute text. A non-empty
		/// Password is replaced by SecurityService.EncryptString output, and a null or empty one is
		/// written as an empty attribute.
		/// </summary>
		public string TransformMessage(global::Belverel.Console.Triggers.FtpTriggerData message)
		{
			return string.Format(global::System.Globalization.CultureInfo.InvariantCulture, "<Trigger FTPServer=\"{0}\" FTPServerPassive=\"{1}\" FTPServerSSL=\"{2}\" FTPServerAcceptSSLCertificate=\"{3}\" Username=\"{4}\" Password=\"{5}\" Timeout=\"{6}\" Delay=\"{7}\" />", global::System.Web.HttpUtility.HtmlEncode(message.FTPServer), global::System.Web.HttpUtility.HtmlEncode(message.FTPServerPassive), global::System.Web.HttpUtility.HtmlEncode(message.FTPServerSSL), global::System.Web.HttpUtility.HtmlEncode(message.FTPServerAcceptSSLCertificate), global::System.Web.HttpUtility.HtmlEncode(message.Username), string.IsNullOrEmpty(message.Password) ? string.Empty : base.SecurityService.EncryptString(message.Password), global::System.Web.HttpUtility.HtmlEncode(message.Timeout), global::System.Web.HttpUtility.HtmlEncode(message.Delay));
		}

		/// <summary>
		/// Rebuilds settings from the XML written by the other overload; null or empty input yields
		/// a fresh FtpTriggerData. Elements are skipped until the first one named Trigger in any
		/// letter case, and every path through that element's branch ends in break, so later
		/// Trigger elements are ignored.
		/// </summary>
		public global::Belverel.Console.Triggers.FtpTriggerData TransformMessage(string message)
		{
			global::Belverel.Console.Triggers.FtpTriggerData ftpTriggerData = new global::Belverel.Console.Triggers.FtpTriggerData();
			if (string.IsNullOrEmpty(message))
			{
				return ftpTriggerData;
			}
			using (global::System.IO.StringReader txtReader = new global::System.IO.StringReader(message))
			{
				// Prohibit makes the reader throw on a document containing a DTD instead of
				// processing it.
				global::System.Xml.XmlReader xmlReader = new global::System.Xml.XmlTextReader(txtReader) { DtdProcessing = global::System.Xml.DtdProcessing.Prohibit };
				while (xmlReader.Read())
				{
					if (xmlReader.NodeType != global::System.Xml.XmlNodeType.Element || !xmlReader.Name.Equals("Trigger", global::System.StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}
					ftpTriggerData.FTPServer = global::System.Web.HttpUtility.HtmlDecode(global::Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(xmlReader, "FTPServer", ftpTriggerData.FTPServer));
					ftpTriggerData.FTPServerPassive = global::System.Web.HttpUtility.HtmlDecode(global::Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(xmlReader, "FTPServerPassive", ftpTriggerData.FTPServerPassive));
					ftpTriggerData.FTPServerSSL = global::System.Web.HttpUtility.HtmlDecode(global::Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(xmlReader, "FTPServerSSL", ftpTriggerData.FTPServerSSL));
					ftpTriggerData.FTPServerAcceptSSLCertificate = global::System.Web.HttpUtility.HtmlDecode(global::Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(xmlReader, "FTPServerAcceptSSLCertificate", ftpTriggerData.FTPServerAcceptSSLCertificate));
					ftpTriggerData.Username = global::System.Web.HttpUtility.HtmlDecode(global::Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(xmlReader, "Username", ftpTriggerData.Username));
					ftpTriggerData.Timeout = global::System.Web.HttpUtility.HtmlDecode(global::Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(xmlReader, "Timeout", ftpTriggerData.Timeout));
					ftpTriggerData.Delay = global::System.Web.HttpUtility.HtmlDecode(global::Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(xmlReader, "Delay", ftpTriggerData.Delay));
					// Password is read raw, without HtmlDecode, and handed to
					// SecurityService.GetEncryptedString. When it is empty, or that call throws
					// FormatException, Password keeps the value it had after construction.
					string attributeVal = global::Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(xmlReader, "Password");
					if (string.IsNullOrEmpty(attributeVal))
					{
						break;
					}
					try
					{
						ftpTriggerData.Password = base.SecurityService.GetEncryptedString(attributeVal);
						break;
					}
					catch (global::System.FormatException)
					{
						break;
					}
				}
			}
			return ftpTriggerData;
		}
	}
}
