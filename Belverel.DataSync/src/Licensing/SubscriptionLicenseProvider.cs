/*
 * Obtains, checks and installs signed subscription license documents. The license key comes from
 * an environment variable or from a small key file. TryGetLicense downloads the matching document
 * to a per-user or machine-wide path when none is on disk. It then verifies the document's XML
 * signature against the embedded RSA public key and checks dates, key, machine hash and user agent
 * before building a StdEditionLicense. The install methods validate a key or document first and
 * write the key file only afterwards, so a later read finds a matching pair.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Belverel.DataSync;
using CspParameters = System.Security.Cryptography.CspParameters;

namespace Belverel.Licensing
{
    internal class SubscriptionLicenseProvider
    {
        /// <summary>
        /// Public half of the signing key in .NET RSA XML form; it is only loaded for verifying
        /// signatures, never for signing.
        /// </summary>
        private const string PUBLIC_SIGN_XML_KEY =
            "<RSAKeyValue><Modulus>s1wBRWFvNztJ9RbMFvgocxXwUtdCFPDDSardMqkTfiWfiSBYBWrAbEnJqJY/5V4otHlByyxK9Tp5lVMW+M/fMctawwfT+OYrmL3rms2X38OPwq31JcT5xVUfzFyTEjnta4HE2jKyOIQaWAJ25A0Imce5367ZPKrZ5gl7xaH88Sc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        /// <summary>
        /// Static, so TryGetLicense is serialised across every instance of this class.
        /// </summary>
        private static readonly object _lockObject = new object();

        public StdEditionLicense TryGetLicense(bool throwExceptions)
        {
            lock (_lockObject)
            {
                // The environment variable wins over the key file, and the key is then upper-cased
                // and trimmed, so the download URL and all comparisons use the normalised form.
                var licenseKey = TryGetLicenseKey();

                if (string.IsNullOrWhiteSpace(licenseKey))
                {
                    return null;
                }

                licenseKey = VerifyLicenseKey(licenseKey);

                // Up to three attempts. Each attempt downloads only when no document is on disk,
                // and a document that fails checking is deleted so the next attempt fetches a
                // fresh copy. With no network and no file, all three attempts end without a file
                // and null is returned.
                var retryCount = 3;
                var validLicense = false;
                while (retryCount > 0 && !validLicense)
                {
                    retryCount--;

                    if (!File.Exists(PreferredSubscriptionFileName))
                    {
                        TryDownloadSubscriptionFileName(licenseKey, throwExceptions);
                    }

                    if (File.Exists(PreferredSubscriptionFileName))
                    {
                        var license = GetLicense(PreferredSubscriptionFileName, licenseKey, false);

                        if (license != null)
                        {
                            // An expired license returns null at once and its file is kept; only a
                            // document that fails GetLicense is deleted and fetched again.
                            if (license.LicenseExpired)
                            {
                                return null;
                            }

                            return license;
                        }

                        // PreferredSubscriptionFileName is evaluated again here. If a machine-wide
                        // document exists it is the one deleted, and the next attempt then uses
                        // the per-user path.
                        TryDeleteFile(PreferredSubscriptionFileName, throwExceptions);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the Key text under License/LicenceParameters. It returns an empty string when
        /// that element is missing and null when LicenceParameters itself is absent. No signature
        /// check happens here, and a missing or malformed file throws from Load.
        /// </summary>
        public string GetLicenseKeyFromFile(string filename)
        {
            // A null resolver stops Load from fetching external DTDs or entities referenced by the
            // file.
            var docNew = new XmlDocument
            {
                XmlResolver = null
            };
            docNew.Load(filename);
            var param = docNew.SelectSingleNode("License/LicenceParameters");
            if (param != null)
            {
                return GetVal<string>(param, "Key") ?? string.Empty;
            }

            return null;
        }

        /// <summary>
        /// Builds a license only when each check passes, in this order: the signature verifies; the
        /// document was created on or after this release day; its key matches; its machine hash and
        /// user agent match when present; a subscription has not lapsed; and now lies inside the
        /// document's validity window. Any failed check returns null, and exceptions are rethrown
        /// only when throwExceptions is true.
        /// </summary>
        public StdEditionLicense GetLicense(string filename, string licenseKey, bool throwExceptions)
        {
            // Off Windows no document is read and the method returns null.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                try
                {
                    var cspParams = new CspParameters();
                    // The key container lives in the machine store rather than the user profile;
                    // only the public key is ever loaded into it.
                    cspParams.Flags = System.Security.Cryptography.CspProviderFlags.UseMachineKeyStore;

                    using (var rsaData = new RSACryptoServiceProvider(cspParams))
                    {
                        rsaData.FromXmlString(PUBLIC_SIGN_XML_KEY);

                        var docNew = new XmlDocument
                        {
                            XmlResolver = null
                        };
                        docNew.Load(filename);

                        if (VerifyXml(docNew, rsaData, throwExceptions))
                        {
                            var param = docNew.SelectSingleNode("License/LicenceParameters");

                            if (param != null)
                            {
                                // A missing or unparsable date throws inside GetVal, and the catch
                                // below turns that into null unless throwExceptions is true.
                                var d1 = GetVal<DateTime>(param, "DocumentCreated");
                                var d2 = GetVal<DateTime>(param, "DocumentExpires");
                                var d3 = GetVal<DateTime>(param, "LicenseExpires");
                                var licenseType = GetVal<string>(param, "LicenseType") ?? string.Empty;
                                var licenseInstallType = GetVal<string>(param, "LicenseInstallType") ?? string.Empty;
                                var productSku = GetVal<string>(param, "LicenseSKU") ?? string.Empty;
                                var licenseKeyValue = GetVal<string>(param, "Key") ?? string.Empty;
                                var licenseDocReferer = GetVal<string>(param, "DocumentReferer") ?? string.Empty;
                                var licenseDocUserAgent = GetVal<string>(param, "DocumentUserAgent") ?? string.Empty;

                                if (ProductInfo.RELEASE_DAY > d1)
                                {
                                    // Release date should be after the date the license was created
                                    return null;
                                }

                                // The comparison ignores case, so the caller's upper-cased key
                                // still matches a document that stores it in lower case.
                                if (!licenseKey.Equals(licenseKeyValue, StringComparison.OrdinalIgnoreCase))
                                {
                                    return null;
                                }

                                // An empty DocumentReferer skips the machine check. Otherwise it
                                // must equal MachineHash for this key on this machine, the same
                                // value the download sends as Client-ID, so a document copied from
                                // another machine fails.
                                if (!string.IsNullOrWhiteSpace(licenseDocReferer) && !MyLicenseProvider.MachineHash(licenseKey).Equals(licenseDocReferer, StringComparison.OrdinalIgnoreCase))
                                {
                                    return null;
                                }

                                if (!string.IsNullOrWhiteSpace(licenseDocUserAgent) && !licenseDocUserAgent.StartsWith("DataSync/", StringComparison.OrdinalIgnoreCase))
                                {
                                    return null;
                                }

                                // A missing Quantity reads as 0, because Convert.ToInt32 of a null
                                // string returns 0.
                                var quantity = GetVal<int>(param, "Quantity");
                                // Trial documents are treated as subscriptions; any other type,
                                // including none, counts as perpetual.
                                var isSubscription = licenseType.Equals("Subscription", StringComparison.OrdinalIgnoreCase) || licenseType.Equals("Trial", StringComparison.OrdinalIgnoreCase);
                                var isDeveloperLicense = licenseInstallType.Equals("Developer", StringComparison.OrdinalIgnoreCase);

                                if (isSubscription)
                                {
                                    // Subscription has expired.
                                    if (DateTime.UtcNow > d3)
                                    {
                                        return null;
                                    }
                                }

                                // Check to see the license is still valid
                                if (DateTime.UtcNow > d1 && DateTime.UtcNow < d2 && ProductInfo.RELEASE_DAY < d3)
                                {
                                    // A perpetual license gets DateTime.MaxValue as its expiry,
                                    // but d3 still becomes MaintenanceExpires for both kinds, so
                                    // LicenseExpired also depends on the release day versus d3.
                                    var license = new StdEditionLicense(licenseKey, isSubscription ? d3 : DateTime.MaxValue, d3, quantity)
                                        {
                                            IsSubscription = isSubscription,
                                            IsDeveloper = isDeveloperLicense,
                                            Title = GetVal<string>(param, "ProductName")
                                        };

                                    if (!license.LicenseExpired)
                                    {
                                        // If date is later then today and we have less than two days before the license is no longer valid,
                                        // We should try and update and refresh an updated license.
                                        if (DateTime.Today > d1.Date)
                                        {
                                            // Skipped on the day the document was created. For
                                            // example, if the document expires in 36 hours and the
                                            // license term runs longer, a fresh document is
                                            // downloaded over the file. The license built from the
                                            // current document is still returned, and the new file
                                            // is read on a later check.
                                            if (DateTime.UtcNow.AddDays(2) > d2 && d3 > d2)
                                            {
                                                TryDownloadSubscriptionFileName(licenseKey, throwExceptions);
                                            }
                                        }
                                    }

                                    // Details is laid out as identity lines, a blank line, address
                                    // lines, another blank line, then issuer lines; empty or
                                    // missing fields are left out.
                                    var sb = new System.Text.StringBuilder();
                                    if (!string.IsNullOrEmpty(GetVal<string>(param, "Email")))
                                    {
                                        sb.AppendLine("Licensed To: " + GetVal<string>(param, "Email"));
                                    }

                                    if (!string.IsNullOrEmpty(GetVal<string>(param, "Key")))
                                    {
                                        sb.AppendLine("License Key: " + GetVal<string>(param, "Key"));
                                    }

                                    if (!string.IsNullOrEmpty(GetVal<string>(param, "DocumentReferer")))
                                    {
                                        sb.AppendLine("License Client Id: " + GetVal<string>(param, "DocumentReferer"));
                                    }

                                    sb.AppendLine();

                                    if (!string.IsNullOrEmpty(GetVal<string>(param, "CompanyName")))
                                    {
                                        sb.AppendLine(GetVal<string>(param, "CompanyName"));
                                    }

                                    if (!string.IsNullOrEmpty(GetVal<string>(param, "AddressLine1")))
                                    {
                                        sb.AppendLine(GetVal<string>(param, "AddressLine1"));
                                    }

                                    if (!string.IsNullOrEmpty(GetVal<string>(param, "AddressLine2")))
                                    {
                                        sb.AppendLine(GetVal<string>(param, "AddressLine2"));
                                    }

                                    if (!string.IsNullOrEmpty(GetVal<string>(param, "City")))
                                    {
                                        sb.AppendLine(GetVal<string>(param, "City"));
                                    }

                                    if (!string.IsNullOrEmpty(GetVal<string>(param, "County")))
                                    {
                                        sb.AppendLine(GetVal<string>(param, "County"));
                                    }

                                    if (!string.IsNullOrEmpty(GetVal<string>(param, "PostalCode")))
                                    {
                                        sb.AppendLine(GetVal<string>(param, "PostalCode"));
                                    }

                                    if (!string.IsNullOrEmpty(GetVal<string>(param, "Country")))
                                    {
                                        sb.AppendLine(GetVal<string>(param, "Country"));
                                    }

                                    sb.AppendLine();


                                    if (!string.IsNullOrEmpty(GetVal<string>(param, "IssuedBy")))
                                    {
                                        sb.AppendLine(GetVal<string>(param, "IssuedBy"));
                                    }

                                    if (!string.IsNullOrEmpty(GetVal<string>(param, "IssuedId")))
                                    {
                                        sb.AppendLine(GetVal<string>(param, "IssuedId"));
                                    }

                                    // Appended as the raw text stored in the document, not
                                    // reformatted as a date.
                                    if (!string.IsNullOrEmpty(GetVal<string>(param, "DocumentExpires")))
                                    {
                                        sb.AppendLine(GetVal<string>(param, "DocumentExpires"));
                                    }

                                    license.Details = sb.ToString();

                                    var claims = docNew.SelectSingleNode("License/Claims");
                                    if (claims != null)
                                    {
                                        foreach (XmlNode n in claims)
                                        {
                                            // Each child node of Claims becomes a claim keyed by
                                            // its key attribute and keeps its full XML. A child
                                            // without that attribute throws, which makes the whole
                                            // result null when throwExceptions is false.
                                            license.Claims.Add(new LicenseValidatorRequestClaim(n.Attributes["key"].Value, n.OuterXml));
                                        }
                                    }

                                    return license;
                                }
                            }

                        }
                    }
                }
                catch (Exception)
                {
                    // Catches every exception type, so with throwExceptions false the caller only
                    // ever sees a license or null.
                    if (throwExceptions)
                    {
                        throw;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Posts to the entitlement endpoint with the key in the path and writes whatever text
        /// comes back to the preferred subscription file. A reply containing a Result element is
        /// rejected by VerifyXml, and TryGetReason reads its Message.
        /// </summary>
        private void TryDownloadSubscriptionFileName(string licenseKey, bool throwExceptions)
        {
            // Download a Subscription based license Document.
            try
            {
                // With no network this throws only when throwExceptions is true, and the
                // ApplicationException is not caught by the SystemException handler below.
                // Otherwise it returns without touching the file.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    if (throwExceptions)
                    {
                        throw new ApplicationException("Cannot download License no Network detected.");
                    }

                    return;
                }


                // The user agent starts with DataSync/ and the three-part assembly version, the
                // same prefix GetLicense requires of a document's DocumentUserAgent; the timeout
                // is 8 seconds.
                var engine = new HttpWebRequestHelper
                {
                    UserAgent = $"DataSync/{GetType().Assembly.GetName().Version.ToString(3)} (compatible; DataSync {GetType().Assembly.GetName().Version.ToString(3)}; {Environment.OSVersion.VersionString})",
                    Timeout = TimeSpan.FromMilliseconds(8000)
                };

                // Client-ID carries the machine hash for this key, the value later compared with
                // DocumentReferer.
                engine.AddRequestHeader("Client-ID", MyLicenseProvider.MachineHash(licenseKey));

                var retVal = engine.PostRequestAsString(null, "https://www.vendor.example/subscription/entitlement/" + licenseKey);

                // If a machine-wide document exists the reply overwrites it; otherwise the reply
                // goes to the per-user path.
                File.WriteAllText(PreferredSubscriptionFileName, retVal);
            }
            catch (SystemException)
            {
                // Only errors derived from SystemException are caught here. With throwExceptions
                // false they are dropped, and the caller then learns the outcome from whether a
                // file exists.
                if (throwExceptions)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes the file if it is present; IO errors are swallowed unless throwExceptions is
        /// true.
        /// </summary>
        private void TryDeleteFile(string fileName, bool throwExceptions)
        {
            try
            {
                if (File.Exists(fileName))
                    File.Delete(fileName);
            }
            catch (SystemException)
            {
                if (throwExceptions)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Installs a license document supplied as a file. The key is read from the document
        /// itself, and the document is then fully checked with that key. Only a valid, unexpired
        /// document replaces the existing files; otherwise nothing on disk changes and false is
        /// returned.
        /// </summary>
        public bool TryInstallLicenseFile(string filename, bool throwExceptions)
        {
            var licenseKey = GetLicenseKeyFromFile(filename);
            var license = GetLicense(filename, licenseKey, throwExceptions);
            if (license != null && !license.LicenseExpired)
            {
                // Clearing the key file and the subscription files first lets File.Copy below,
                // which does not overwrite, create the machine-wide copy.
                TryDeleteFile(PreferredLicenseFileName, throwExceptions);
                TryDeleteFile(PreferredSubscriptionFileName, throwExceptions);
                TryDeleteFile(GlobalSubscriptionFileName, throwExceptions);

                // The key file holds just the key in a License/Key element, the shape
                // TryGetLicenseKey reads back.
                using (StreamWriter sw = File.CreateText(PreferredLicenseFileName))
                {
                    sw.Write(string.Format("<License><Key>{0}</Key></License>", licenseKey));
                }

                // Once at the machine-wide path, the copy becomes PreferredSubscriptionFileName
                // for every user on the machine.
                File.Copy(filename, GlobalSubscriptionFileName);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Installs a key by downloading its document and checking it against the key as given. On
        /// success only the key file is replaced and the downloaded document stays in place. On
        /// failure the downloaded file is left behind and false is returned.
        /// </summary>
        public virtual bool TryInstallKey(string key, bool throwExceptions)
        {
            try
            {
                TryDownloadSubscriptionFileName(key, throwExceptions);

                if (File.Exists(PreferredSubscriptionFileName))
                {
                    var license = GetLicense(PreferredSubscriptionFileName, key, throwExceptions);
                    if (license != null && !license.LicenseExpired)
                    {
                        TryDeleteFile(PreferredLicenseFileName, throwExceptions);

                        using (StreamWriter sw = File.CreateText(PreferredLicenseFileName))
                        {
                            sw.Write(string.Format("<License><Key>{0}</Key></License>", key));
                        }

                        return true;
                    }
                }

            }
            catch (SystemException)
            {
                if (throwExceptions)
                {
                    throw;
                }
            }

            return false;
        }

        /// <summary>
        /// The environment variable is returned exactly as set, while a key read from the file is
        /// trimmed. A malformed key file throws from Load, since nothing here catches it.
        /// </summary>
        public string TryGetLicenseKey()
        {
            var key = Environment.GetEnvironmentVariable("DATASYNCLICENSEKEY");

            if (!string.IsNullOrEmpty(key))
            {
                return key;
            }

            if (File.Exists(PreferredLicenseFileName))
            {
                var doc = new XmlDocument
                {
                    XmlResolver = null
                };
                doc.Load(PreferredLicenseFileName);
                var keyNode = doc.SelectSingleNode("License/Key");
                if (keyNode != null)
                {
                    return keyNode.InnerText.Trim();
                }
            }

            return null;
        }

        /// <summary>
        /// Normalises a key to upper case without surrounding whitespace; a null key throws.
        /// </summary>
        public string VerifyLicenseKey(string licenseKey)
        {
            return licenseKey.ToUpperInvariant().Trim();
        }

        /// <summary>
        /// Reads the Message attribute of any Result element in the subscription file, such as a
        /// non-license reply written by a download. Parse and IO errors yield null, the same as a
        /// missing file.
        /// </summary>
        public string TryGetReason()
        {
            if (File.Exists(PreferredSubscriptionFileName))
            {
                try
                {
                    var xmlDoc = new XmlDocument
                    {
                        XmlResolver = null
                    };
                    xmlDoc.Load(PreferredSubscriptionFileName);
                    var xmlNodeMessage = xmlDoc.SelectSingleNode(@"//Result/@Message");
                    if (xmlNodeMessage != null)
                    {
                        return xmlNodeMessage.InnerText.Trim();
                    }

                }
                catch (SystemException)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the inner text of the first child matching name, converted to T. For string, a
        /// missing node gives null. For int, a missing node gives 0 and non-numeric text throws.
        /// For DateTime, parsing uses the current culture and throws on missing or bad text. Any
        /// other T is a plain cast of the string.
        /// </summary>
        public static T GetVal<T>(XmlNode node, string name)
        {
            XmlNode n = node.SelectSingleNode(name);

            string val = null;
            if (n != null)
            {
                val = n.InnerText;
            }

            if (typeof(T) == typeof(string))
            {
                return (T)(object)val;
            }
            if (typeof(T) == typeof(int))
            {
                return (T)(object)Convert.ToInt32(val);
            }
            if (typeof(T) == typeof(DateTime))
            {
                return (T)(object)DateTime.Parse(val);
            }

            return (T)(object)val;
        }

        /// <summary>
        /// Accepts a document only when it has no Result element, has exactly one Signature element
        /// anywhere in it, and that signature verifies against Key. Null arguments and any failure
        /// return false, or throw when throwException is true.
        /// </summary>
        public static bool VerifyXml(XmlDocument Doc, RSA Key, bool throwException)
        {
            if (Doc == null)
            {
                if (throwException)
                    throw new ArgumentException("Doc");
                return false;
            }

            if (Key == null)
            {
                if (throwException)
                    throw new ArgumentException("Key");
                return false;
            }

            try
            {
                // With the latest update the following line should prevent anyone from Spoofing the root element i.e adding <Result/> or similar.
                if (Doc.SelectSingleNode("//Result") != null)
                {
                    return false;
                }

                var signedXml = new SignedXml(Doc);
                // Signature elements are found by tag name anywhere in the tree, so both zero and
                // two or more fail below.
                var nodeList = Doc.GetElementsByTagName("Signature");

                if (nodeList.Count <= 0)
                {
                    return false;
                }

                // We're only interested in documents with a single signature block
                if (nodeList.Count >= 2)
                {
                    return false;
                }

                // CheckSignature verifies with the supplied key only, not with any key info
                // embedded in the signature.
                signedXml.LoadXml((XmlElement)nodeList[0]);
                return signedXml.CheckSignature(Key);
            }
            catch
            {
                if (throwException)
                    throw;
                return false;
            }
        }

        /// <summary>
        /// Key file shared by all users on the machine; both install methods write it.
        /// </summary>
        public string PreferredLicenseFileName => Path.Combine(ProductInfo.CommonApplicationDirectory, "Belverel.DataSync.Studio.lic");

        /// <summary>
        /// Resolved on every read, so it switches to the per-user path as soon as the machine-wide
        /// file is gone and back again once it reappears.
        /// </summary>
        public string PreferredSubscriptionFileName
        {
            get
            {
                var globalSubscription = GlobalSubscriptionFileName;

                // Prefer a common as to user application directory. This enables us to setup a common subscription
                // For an install by the administrator, instead of having a subscription per user per machine.
                if (File.Exists(globalSubscription))
                {
                    return globalSubscription;
                }

                return Path.Combine(ProductInfo.UserApplicationDirectory, "Belverel.DataSync.Studio.sub");
            }
        }

        /// <summary>
        /// Machine-wide document location; TryInstallLicenseFile copies installed documents here.
        /// </summary>
        public string GlobalSubscriptionFileName => Path.Combine(ProductInfo.CommonApplicationDirectory, "Belverel.DataSync.Studio.sub");
    }
}
