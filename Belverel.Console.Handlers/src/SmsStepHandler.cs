/*
 * Runs a workflow step that sends an SMS. The step's configuration is stored as one XML Command
 * element holding the recipients and the message text. Execute parses that element, expands tokens
 * in both fields, and posts the message once for each semicolon-separated recipient. The nested
 * proxy builds a form-encoded POST body and tries two gateway hosts in order, moving to the second
 * when the first throws a WebException or its reply is not accepted. A failure on the last gateway
 * is thrown to the caller.
 */
using System;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Belverel.Console.Library;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Handlers
{
	/// <summary>
	/// Holds the fields the designer edits; TransformMessage turns them into the stored Command XML
	/// and back.
	/// </summary>
	public class SmsStepData
	{
		[Designer(ControlType = DesignerControlType.textbox, Description = "To", RequiredField = true)]
		public string To { get; set; }

		[Designer(ControlType = DesignerControlType.textarea, Description = "Message")]
		public string Message { get; set; }
	}

	[Designer(DisplayName = "SMS Message", Description = "Sends an SMS Message to use this service you will need to sign-up to the SMS Gateway Service at http://www.csoft.co.uk/")]
	public class SmsStepHandler : StepHandler, IStepData<SmsStepData>
	{
		public Type DataType => typeof(SmsStepData);

		public override StepExecuteResult Execute()
		{
			LogService.LogEvent(InstanceID, ProjectID, StepID, Library.Entities.LogSeverity.Debug, "SmsStepHandler.Execute", "Start", Name);

			var message = TransformMessage(ConfigurationData);

			// Tokens are expanded after the XML is decoded, so text inserted by a token is never
			// HTML-decoded.
			message.To = Tokeniser.Expand(message.To, Tokens);
			message.Message = Tokeniser.Expand(message.Message, Tokens);

			// The gateway setting is read by a literal key; when it is empty, the proxy falls back
			// to its two built-in hosts.
			var sendsms = new SMSProxy(Settings.GetSetting<string>("ConsoleSmsServiceGateway"))
			{
				AccountName = Settings.GetSetting<string>(SettingKey.ConsoleSmsServiceUsername),
				AccountPIN = Settings.GetSetting<string>(SettingKey.ConsoleSmsServicePassword)
			};

			// Entries are not trimmed, so "a; b" sends to "a" and " b"; a trailing ';' yields an
			// empty recipient that is still sent.
			var sendToList = message.To.Split(';');

			// Sends run one after another; an exception on one recipient skips the rest and
			// Execute returns no result.
			foreach (var sendTo in sendToList)
				sendsms.sendSMS(message.Message, sendTo, SMSProxy.DeliveryServiceOption.LeastCost, true);

			return StepExecuteResult.Success;
		}

		/// <summary>
		/// HtmlEncode also escapes quotes, so To="a\"b" stays a well-formed attribute; the other
		/// overload reverses this.
		/// </summary>
		public string TransformMessage(SmsStepData message)
		{
			return string.Format("<Command To=\"{0}\">{1}</Command>", System.Web.HttpUtility.HtmlEncode(message.To), System.Web.HttpUtility.HtmlEncode(message.Message));
		}

		/// <summary>
		/// Reads only the first element named Command, matched case-insensitively. With empty input
		/// or no such element, both fields stay null.
		/// </summary>
		public SmsStepData TransformMessage(string message)
		{
			var result = new SmsStepData();

			if (!String.IsNullOrEmpty(message))
			{
				using (var sr = new StringReader(message))
				{
					var reader = new XmlTextReader(sr);

					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Command", StringComparison.OrdinalIgnoreCase))
						{
							result.To = System.Web.HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "To"));
							// ReadElementString consumes the element, so the To attribute must be
							// read on the line before it.
							result.Message = System.Web.HttpUtility.HtmlDecode(reader.ReadElementString());
							break;
						}
					}
				}
			}

			return result;
		}

		class SMSProxy
		{
			public string AccountName { get; set; }
			public string AccountPIN { get; set; }

			public enum DeliveryServiceOption
			{
				[Description("Economy")]
				Economy,

				[Description("Premier")]
				Premier,

				[Description("LeastCost")]
				LeastCost
			}

			/// <summary>
			/// Returns the Description text if the member has one, otherwise its name; LeastCost
			/// gives "LeastCost".
			/// </summary>
			public static string GetDescription(Enum value)
			{
				var descriptionAttributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

				if (descriptionAttributes.Length == 0)
				{
					return value.ToString();
				}
				else
				{
					return descriptionAttributes[0].Description;
				}
			}

			/// <summary>
			/// Slot 0 is tried first and slot 1 is the fallback.
			/// </summary>
			private readonly string[] Gateways = new string[2];

			// the ConsoleSmsServiceGateway setting (host/path) replaces both gateways, e.g. to reach a local server
			public SMSProxy(string gateway)
			{
				// A configured gateway fills both slots, so the fallback retries the same host.
				Gateways[0] = string.IsNullOrEmpty(gateway) ? "www.csoft.co.uk/sendsms" : gateway;
				Gateways[1] = string.IsNullOrEmpty(gateway) ? "www2.csoft.co.uk/sendsms" : gateway;
			}

			/// <summary>
			/// With sendForReal false, the body is built but nothing is sent.
			/// </summary>
			public void sendSMS(string msg, string sendTo, DeliveryServiceOption deliveryServiceOption, bool sendForReal)
			{
				var modifiedMessage = decodeMessage(msg);
				// The message goes through decodeMessage rather than Uri.EscapeDataString, so only
				// its listed characters are escaped.
				var formData = $"Username={Uri.EscapeDataString(AccountName ?? string.Empty)}&PIN={Uri.EscapeDataString(AccountPIN ?? string.Empty)}&SendTo={Uri.EscapeDataString(sendTo ?? string.Empty)}&Message={modifiedMessage}&DeliveryServiceOption={Uri.EscapeDataString(GetDescription(deliveryServiceOption))}";

				if (sendForReal)
				{
					for (var i = 0; i < Gateways.Length; ++i)
					{
						string url = Gateways[i];

						//Cycle through the gateways if one is down.
						try
						{
							var request = (HttpWebRequest)WebRequest.Create("http://" + url);
							request.KeepAlive = false;
							request.Method = "POST";
							request.ContentType = "application/x-www-form-urlencoded; charset=\"utf-8\"";
							request.ContentLength = Encoding.UTF8.GetByteCount(formData);
							// A 10-second timeout ends as a WebException and takes the catch path.
							request.Timeout = 10000;

							using (var requestStream = new StreamWriter(request.GetRequestStream()))
							{
								requestStream.Write(formData);
								requestStream.Flush();

								using (var response = request.GetResponse())
								{
									var stream = new StreamReader(response.GetResponseStream());
									var data = stream.ReadToEnd();
									// Only the first run of digits counts: "OK 158" is accepted,
									// while "Error 42" or a reply with no digits moves on to the
									// next gateway.
									var match = Regex.Match(data, @"\d+");

									if (!match.Success || (match.Success && match.Result("$0") != "158"))
									{
										// On the last gateway, a rejected reply is thrown with the
										// raw reply text.
										if (i >= Gateways.Length - 1)
											throw new InvalidOperationException("SMS gateway did not accept the message: " + data);
										continue;
									}
									break;
								}
							}
						}
						catch (WebException)
						{
							if (i >= Gateways.Length - 1)
								throw;
							// The 5-second pause happens only after a network error; a rejected
							// reply moves to the next gateway at once.
							Thread.Sleep(5000);
						}
					}
				}
			}

			/// <summary>
			/// Percent-escapes a fixed set of characters one at a time and leaves every other
			/// character unchanged. For example, "Hi, 5%" becomes "Hi%2C%205%25". Escaping '%'
			/// stops a literal percent sign from being read as the start of an escape. The
			/// characters '¡' and '£' map to the single-byte codes %A1 and %A3.
			/// </summary>
			static string decodeMessage(string msg)
			{
				var modifiedSearchString = "";
				string replacement;
				for (var i = 0; i < msg.Length; i++)
				{
					replacement = msg.Substring(i, 1);
					switch (replacement)
					{
						case " ":
							replacement = "%20";
							break;
						case "+":
							replacement = "%2B";
							break;
						case "#":
							replacement = "%23";
							break;
						case "%":
							replacement = "%25";
							break;
						case "&":
							replacement = "%26";
							break;
						case ",":
							replacement = "%2C";
							break;
						case ".":
							replacement = "%2E";
							break;
						case "/":
							replacement = "%2F";
							break;
						case ":":
							replacement = "%3A";
							break;
						case ";":
							replacement = "%3B";
							break;
						case "<":
							replacement = "%3C";
							break;
						case "=":
							replacement = "%3D";
							break;
						case ">":
							replacement = "%3E";
							break;
						case "?":
							replacement = "%3F";
							break;
						case "¡":
							replacement = "%A1";
							break;
						case "£":
							replacement = "%A3";
							break;
					}
					modifiedSearchString += replacement;
				}
				return modifiedSearchString;
			}
		}
	}
}
