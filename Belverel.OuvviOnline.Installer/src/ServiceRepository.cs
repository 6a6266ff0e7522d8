/*
 * Loads and saves tenant configurations in an XML file. Each Instance element has a Web child
 * whose attributes fill WebConfiguration. The client secret is stored as Base64 of DPAPI data
 * protected at machine scope and is decrypted on load. Attribute values are trimmed, and empty
 * ones become null. A missing file yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Belverel.OuvviOnline.Installer.Configuration;
using Convert = System.Convert;

namespace Belverel.OuvviOnline.Installer
{
	internal class ServiceRepository
	{
		public string RepositoryFileName { get; set; }

		public ICollection<TenantConfiguration> GetConfigurations()
		{
			var result = new List<TenantConfiguration>();

			if (File.Exists(RepositoryFileName))
			{
				// The file is opened with FileShare.None, so no other process can use it while it
				// is being read.
				using (var fs = new FileStream(RepositoryFileName, FileMode.Open, FileAccess.Read, FileShare.None))
				{
					var reader = new XmlTextReader(fs)
					{
						DtdProcessing = DtdProcessing.Prohibit
					};
					try
					{
						while (reader.Read())
						{
							// Each Instance element yields one configuration, even if it has no
							// Web child; in that case its WebConfiguration fields stay null.
							if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Instance"))
							{
								var current = new TenantConfiguration
								{
									WebConfiguration = new WebConfiguration
									{
									},
									Name = GetValue(reader.GetAttribute("name"))
								};

								// ReadSubtree limits the inner loop to this Instance, so a Web
								// element under a later Instance is not read into it.
								var instanceParams = reader.ReadSubtree();
								while (instanceParams.Read())
								{
									if (instanceParams.NodeType == XmlNodeType.Element)
									{
										if (instanceParams.Name.Equals("Web"))
										{
											current.WebConfiguration.Url = GetValue(instanceParams.GetAttribute("url"));
											current.WebConfiguration.Agent = GetValue(instanceParams.GetAttribute("agent"));
											current.WebConfiguration.Dependency = GetValue(instanceParams.GetAttribute("dependency"));
											current.WebConfiguration.ClientId = GetValue(instanceParams.GetAttribute("client-id"));
											// Decrypt runs on the trimmed value, and an absent or
											// empty attribute leaves the secret null.
											current.WebConfiguration.ClientSecret = Decrypt(GetValue(instanceParams.GetAttribute("client-secret")));
                                        }
									}
								}
								result.Add(current);
							}
						}
					}
					finally
					{
						reader.Close();
					}
				}
			}

			return result;
		}
		public bool SaveConfigurations(IEnumerable<TenantConfiguration> list)
		{
			// FileMode.Create truncates any existing file, so the whole set is rewritten on every
			// save rather than merged.
			using (var fs = new FileStream(RepositoryFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
			{
				var wt = new XmlTextWriter(fs, new UTF8Encoding())
				{
					Formatting = Formatting.Indented
				};
				try
				{
					wt.WriteStartDocument();
					wt.WriteStartElement("Ouvvi");

					foreach (var configuration in list)
					{
						wt.WriteStartElement("Instance");
						wt.WriteAttributeString("name", configuration.Name);

						wt.WriteStartElement("Web");
						wt.WriteAttributeString("url", configuration.WebConfiguration.Url);
						wt.WriteAttributeString("agent", configuration.WebConfiguration.Agent);
						wt.WriteAttributeString("dependency", configuration.WebConfiguration.Dependency);
						wt.WriteAttributeString("client-id", configuration.WebConfiguration.ClientId);
						// Encrypt returns null for an empty secret, and the empty attribute
						// written for it reads back as null through GetValue.
						wt.WriteAttributeString("client-secret", Encrypt(configuration.WebConfiguration.ClientSecret));
						wt.WriteEndElement();

						wt.WriteEndElement();
					}

					wt.WriteEndElement();
					wt.WriteEndDocument();
				}
				finally
				{
					wt.Close();
				}
			}
			return true;
		}

		#region Private Methods

		/// <summary>
		/// Null and empty give null; anything else is trimmed, so "  " becomes "" and not null.
		/// </summary>
		private static string GetValue(string value)
		{
			if (string.IsNullOrEmpty(value))
				return null;

			return value.Trim();
		}

		private static string Encrypt(string plainText)
		{
			if (string.IsNullOrEmpty(plainText))
				return null;

			// Strings are encoded as UTF-16 with Encoding.Unicode, and Decrypt must use the same
			// encoding. LocalMachine scope lets any account on this machine unprotect the value.
			return Convert.ToBase64String(ProtectedData.Protect(Encoding.Unicode.GetBytes(plainText), null, DataProtectionScope.LocalMachine));
		}

		private static string Decrypt(string cipher)
		{
			if (string.IsNullOrEmpty(cipher))
				return null;

			try
			{
				var plainTextAsBytes = ProtectedData.Unprotect(Convert.FromBase64String(cipher), null, DataProtectionScope.LocalMachine);
				return Encoding.Unicode.GetString(plainTextAsBytes);
			}
			catch (Exception)
			{
				// If the value is not valid Base64 or cannot be unprotected, it is returned
				// unchanged, so a plain-text secret in the file is used as it is.
				return cipher;
			}
		}
		#endregion
	}
}
