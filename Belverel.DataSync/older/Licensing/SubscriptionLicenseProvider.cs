/*
 * Finds, downloads, checks and installs the product license. A key comes from an environment
 * variable or a small key file. TryGetLicense uses it to locate or fetch a subscription document,
 * and GetLicense then checks the document's XML signature against the embedded public key and its
 * fields against this machine, the product and the release day before building a
 * StdEditionLicense. A document that fails is deleted and fetched again. A global subscription
 * file in the common directory takes precedence over the per-user one for reads, writes and
 * deletes alike.
 */
using Belverel.DataSync;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Belverel.Licensing
{
    class SubscriptionLicenseProvider
    {
        /// <summary>
        /// Public key in RSA XML form, used only to check document signatures.
        /// </summary>
        private const string PUBLIC_SIGN_XML_KEY = "<RSAKeyValue><Modulus>s1wBRWFvNztJ9RbMFvgocxXwUtdCFPDDSardMqkTfiWfiSBYBWrAbEnJqJY/5V4otHlByyxK9Tp5lVMW+M/fMctawwfT+OYrmL3rms2X38OPwq31JcT5xVUfzFyTEjnta4HE2jKyOIQaWAJ25A0Imce5367ZPKrZ5gl7xaH88Sc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Static, so it is shared by every instance. Only TryGetLicense takes it, and the install
        /// methods run without it.
        /// </summary>
        private static readonly object _lockObject = new object();

        /// <summary>
        /// Returns null when no key exists, no valid document can be read, or the license has
        /// expired. Up to three passes are made. In each pass a missing document is downloaded for
        /// non-trial keys and then checked. A valid license is returned at once, while an invalid
        /// document is deleted so the next pass downloads it again. For a trial key nothing is
        /// downloaded, so without a document the result is null.
        /// </summary>
        public StdEditionLicense TryGetLicense(bool throwExceptions)
        {
            lock (_lockObject)
            {
                string licenseKey = TryGetLicenseKey();
                // The trial flag comes only from the key file, even when the key itself came from
                // the environment variable.
                bool licenseIsTrial = TryGetLicenseKeyIsTrial();

                if (String.IsNullOrWhiteSpace(licenseKey))
                    return null;

                // Upper-cases and trims the key so the download URL and the machine hash use one
                // spelling.
                licenseKey = VerifyLicenseKey(licenseKey);

                int retryCount = 3;
                bool downloadAttempted = false;

                while (retryCount > 0 && downloadAttempted == false)
                {
                    retryCount--;

                    if (File.Exists(PreferredSubscriptionFileName) == false)
                    {
                        if (licenseIsTrial == false)
                            TryDownloadSubscriptionFileName(licenseKey, throwExceptions);
                    }

                    if (File.Exists(PreferredSubscriptionFileName))
                    {
                        // Passes false so that a corrupt or unsigned document produces null and
                        // gets deleted, rather than throwing out of the loop.
                        StdEditionLicense license = GetLicense(PreferredSubscriptionFileName, licenseKey, false);
                        if (license != null)
                        {
                            // An expired license returns null but keeps its file, so nothing is
                            // downloaded again here.
                            if (license.LicenseExpired)
                                return null;

                            return license;
                        }
                        else
                            TryDeleteFile(PreferredSubscriptionFileName, throwExceptions);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the Key element without checking the signature. Returns an empty string when
        /// LicenceParameters exists but Key does not, and null when LicenceParameters is missing.
        /// Load errors propagate to the caller.
        /// </summary>
        public string GetLicenseKeyFromFile(string filename)
        {
            var doc = new XmlDocument() { XmlResolver = null };
            doc.Load(filename);

            XmlNode licenceParametersNode = doc.SelectSingleNode("License/LicenceParameters");
            if (licenceParametersNode != null)
            {
                return GetVal<string>(licenceParametersNode, "Key") ?? string.Empty;
            }

            return null;
        }

        /// <summary>
        /// Every check below returns null on failure. Any exception, including a missing date
        /// element, gives null unless throwExceptions is set, in which case it is rethrown.
        /// </summary>
        public StdEditionLicense GetLicense(string filename, string licenseKey, bool throwExceptions)
        {
            try
            {
                CspParameters rspCspParams = new CspParameters();
                // Uses the machine key store, so the key container does not depend on the calling
                // user's profile.
                rspCspParams.Flags = CspProviderFlags.UseMachineKeyStore;

                using (RSA rsaDecryptor = new RSACryptoServiceProvider(rspCspParams))
                {
                    rsaDecryptor.FromXmlString(PUBLIC_SIGN_XML_KEY);

                    var doc = new XmlDocument() { XmlResolver = null };

                    doc.Load(filename);

                    // VerifyXml also rejects documents that carry a Result element.
                    if (VerifyXml(doc, rsaDecryptor, throwExceptions))
                    {
                        XmlNode licenceParametersNode = doc.SelectSingleNode("License/LicenceParameters");
                        if (licenceParametersNode != null)
                        {
                            // A missing date element makes DateTime.Parse throw, which the outer
                            // catch turns into null.
                            DateTime documentCreated = GetVal<DateTime>(licenceParametersNode, "DocumentCreated");
                            DateTime documentExpires = GetVal<DateTime>(licenceParametersNode, "DocumentExpires");
                            DateTime licenseExpires = GetVal<DateTime>(licenceParametersNode, "LicenseExpires");
                            string licenseType = GetVal<string>(licenceParametersNode, "LicenseType") ?? string.Empty;
                            string licenseInstallType = GetVal<string>(licenceParametersNode, "LicenseInstallType") ?? string.Empty;
                            string licenseSKU = GetVal<string>(licenceParametersNode, "LicenseSKU") ?? string.Empty;
                            string licneseKeyOnFile = GetVal<string>(licenceParametersNode, "Key") ?? string.Empty;
                            string documentRefererHash = GetVal<string>(licenceParametersNode, "DocumentReferer") ?? string.Empty;
                            string documentUserAgent = GetVal<string>(licenceParametersNode, "DocumentUserAgent") ?? string.Empty;

                            // Check this license was not created in the past..
                            if (ProductInfo.RELEASE_DAY > documentCreated)
                                return null;

                            // Check the license use matches the installed key
                            if (licenseKey.Equals(licneseKeyOnFile, StringComparison.OrdinalIgnoreCase) == false)
                                return null;

                            // Check the document was issued to this machine
                            if (String.IsNullOrWhiteSpace(documentRefererHash) == false)
                            {
                                // The machine check is skipped when DocumentReferer is empty or
                                // blank. Otherwise the hash of this key and machine must match,
                                // ignoring case.
                                if (MyLicenseProvider.MachineHash(licenseKey).Equals(documentRefererHash, StringComparison.OrdinalIgnoreCase) == false)
                                    return null;
                            }

                            // Check the document user agent matches
                            if (String.IsNullOrWhiteSpace(documentUserAgent) == false)
                            {
                                // check its us
                                if (documentUserAgent.StartsWith("DataSync/", StringComparison.OrdinalIgnoreCase) == false)
                                    return null;
                            }

                            // A missing Quantity becomes 0 through Convert.ToInt32(null).
                            int seats = GetVal<int>(licenceParametersNode, "Quantity");
                            bool isSubscription = licenseType.Equals("Subscription", StringComparison.OrdinalIgnoreCase);
                            bool isTrial = licenseType.Equals("Trial", StringComparison.OrdinalIgnoreCase);
                            bool isDeveloper = licenseInstallType.Equals("Developer", StringComparison.OrdinalIgnoreCase);
                            bool isServerPlus = licenseSKU.Equals("Plus", StringComparison.OrdinalIgnoreCase);
                            // The "Plus" SKU counts as a server install whatever
                            // LicenseInstallType says.
                            bool isServer = isServerPlus || licenseInstallType.Equals("Server", StringComparison.OrdinalIgnoreCase);

                            // Do some verification of the license check
                            if (isSubscription)
                            {
                                // Only subscriptions are rejected here once past licenseExpires.
                                // Other types are filtered by the release-day check below.
                                if (DateTime.UtcNow > licenseExpires)
                                    return null;
                            }

                            // XML Document must be marked as valid in date..
                            if (DateTime.UtcNow > documentCreated && DateTime.UtcNow < documentExpires)
                            {
                                // Appears to be valid..
                                if (ProductInfo.RELEASE_DAY < licenseExpires)
                                {
                                    // License expires after the current release date.
                                    StdEditionLicense license = new StdEditionLicense(licenseKey, isSubscription || isTrial ? licenseExpires : DateTime.MaxValue, licenseExpires, seats)
                                    {
                                        IsTrial = isTrial,
                                        IsSubscription = isSubscription,
                                        IsDeveloper = isDeveloper,
                                        IsServer = isServer,
                                        IsServerPlus = isServerPlus,
                                        Title = GetVal<string>(licenceParametersNode, "ProductName")
                                    };

                                    if (license.LicenseExpired == false)
                                    {
                                        // Check is we need to refresh the license, should be valid to the license expiry, but fetch for a new one 2 days before..
                                        if (DateTime.Today > documentCreated.Date) // attempt no more than once every 24 hours
                                        {
                                            if (DateTime.UtcNow.AddDays(2) > documentExpires && licenseExpires > documentExpires && !license.IsTrial)
                                            {
                                                // The download overwrites the file, but the license
                                                // already built from the old document is still
                                                // returned. The new document is read on the next
                                                // lookup.
                                                TryDownloadSubscriptionFileName(licenseKey, throwExceptions);
                                            }
                                        }
                                    }

                                    // Details is plain text built from the optional fields. Empty
                                    // fields are skipped and blank lines separate the groups.
                                    var sb = new System.Text.StringBuilder();

                                    if (!String.IsNullOrEmpty(GetVal<string>(licenceParametersNode, "Email")))
                                    {
                                        sb.AppendLine("Licensed To: " + GetVal<string>(licenceParametersNode, "Email"));
                                    }
                                    if (!String.IsNullOrEmpty(GetVal<string>(licenceParametersNode, "Key")))
                                    {
                                        sb.AppendLine("License Key: " + GetVal<string>(licenceParametersNode, "Key"));
                                    }

                                    // Licence Hash
                                    if (!String.IsNullOrEmpty(GetVal<string>(licenceParametersNode, "DocumentReferer")))
                                    {
                                        sb.AppendLine("License Client Id: " + GetVal<string>(licenceParametersNode, "DocumentReferer"));
                                    }

                                    sb.AppendLine();


                                    // Licensed Company Details
                                    if (!String.IsNullOrEmpty(GetVal<string>(licenceParametersNode, "CompanyName")))
                                    {
                                        sb.AppendLine(GetVal<string>(licenceParametersNode, "CompanyName"));
                                    }
                                    if (!String.IsNullOrEmpty(GetVal<string>(licenceParametersNode, "AddressLine1")))
                                    {
                                        sb.AppendLine(GetVal<string>(licenceParametersNode, "AddressLine1"));
                                    }
                                    if (!String.IsNullOrEmpty(GetVal<string>(licenceParametersNode, "AddressLine2")))
                                    {
                                        sb.AppendLine(GetVal<string>(licenceParametersNode, "AddressLine2"));
                                    }

                                    if (!String.IsNullOrEmpty(GetVal<string>(licenceParametersNode, "City")))
                                    {
                                        sb.AppendLine(GetVal<string>(licenceParametersNode, "City"));
                                    }
                                    if (!String.IsNullOrEmpty(GetVal<string>(licenceParametersNode, "County")))
                                    {
                                        sb.AppendLine(GetVal<string>(licenceParametersNode, "County"));
                                    }
                                    if (!String.IsNullOrEmpty(GetVal<string>(licenceParametersNode, "PostalCode")))
                                    {
                                        sb.AppendLine(GetVal<string>(licenceParametersNode, "PostalCode"));
                                    }
                                    if (!String.IsNullOrEmpty(GetVal<string>(licenceParametersNode, "Country")))
                                    {
                                        sb.AppendLine(GetVal<string>(licenceParametersNode, "Country"));
                                    }

                                    sb.AppendLine();

                                    if (!String.IsNullOrEmpty(GetVal<string>(licenceParametersNode, "IssuedBy")))
                                    {
                                        sb.AppendLine(GetVal<string>(licenceParametersNode, "IssuedBy"));
                                    }
                                    if (!String.IsNullOrEmpty(GetVal<string>(licenceParametersNode, "IssuedId")))
                                    {
                                        sb.AppendLine(GetVal<string>(licenceParametersNode, "IssuedId"));
                                    }
                                    if (!String.IsNullOrEmpty(GetVal<string>(licenceParametersNode, "DocumentExpires")))
                                    {
                                        sb.AppendLine(GetVal<string>(licenceParametersNode, "DocumentExpires"));
                                    }

                                    license.Details = sb.ToString(); // For developers, and people who can't be bothered to dig out the license file..

                                    XmlNode licenceClaimsNode = doc.SelectSingleNode("License/Claims");
                                    if (licenceClaimsNode != null)
                                    {
                                        foreach (XmlNode childNode in licenceClaimsNode)
                                        {
                                            // Each child of Claims needs a "key" attribute. A
                                            // child without one throws, and the catch below turns
                                            // that into null.
                                            license.Claims.Add(new LicenseValidatorRequestClaim(childNode.Attributes["key"].Value, childNode.OuterXml));
                                        }
                                    }

                                    return license;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                if (throwExceptions)
                    throw;
            }

            return null;
        }

        /// <summary>
        /// Asks the entitlement service for this key with an 8-second timeout. The user agent
        /// carries the three-part version, for example "DataSync/2.3.1", which is the prefix
        /// GetLicense accepts, and a machine-hash header. The ApplicationException raised when no
        /// network is found is not a SystemException, so it leaves this method.
        /// </summary>
        private void TryDownloadSubscriptionFileName(string licenseKey, bool throwExceptions)
        {
            try
            {
                // don't bother if the network isn't available..
                if (NetworkInterface.GetIsNetworkAvailable() == false)
                {
                    if (throwExceptions)
                        throw new ApplicationException("Cannot download License no Network detected.");

                    return;
                }

                HttpWebRequest webRequest = WebRequest.CreateHttp($"https://www.vendor.example/subscription/entitlement/{licenseKey}");
                webRequest.UserAgent = $"DataSync/{GetType().Assembly.GetName().Version.ToString(3)} (compatible; DataSync {GetType().Assembly.GetName().Version.ToString(3)}; {Environment.OSVersion.VersionString})";
                webRequest.Headers["Client-ID"] = MyLicenseProvider.MachineHash(licenseKey);
                webRequest.Timeout = 8000; // 8 seconds

                using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                        {
                            // Got response from the server... 
                            System.IO.File.WriteAllText(PreferredSubscriptionFileName, sr.ReadToEnd());
                        }
                    }
                }
            }
            catch (SystemException)
            {
                // Not found, or some other error...
                if (throwExceptions)
                    throw;
            }
        }

        /// <summary>
        /// Deletes the file if it exists. Errors are swallowed unless throwExceptions is set.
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
                // Not found, or some other error...
                if (throwExceptions)
                    throw;
            }
        }

        /// <summary>
        /// The key is taken from the same file, so the key match in GetLicense compares the file
        /// with itself. When both subscription files exist, the first delete removes the global one
        /// and the per-user file remains. It is then hidden because the copied global file takes
        /// precedence.
        /// </summary>
        public bool TryInstallLicenseFile(string filename, bool throwExceptions)
        {
            string licenseKey = GetLicenseKeyFromFile(filename);
            var license = GetLicense(filename, licenseKey, throwExceptions);
            if (license != null && license.LicenseExpired == false)
            {
                // Its a valid license
                TryDeleteFile(PreferredLicenseFileName, throwExceptions);
                TryDeleteFile(PreferredSubscriptionFileName, throwExceptions);
                TryDeleteFile(GlobalSubscriptionFileName, throwExceptions);

                using (StreamWriter sw = File.CreateText(PreferredLicenseFileName))
                {
                    // Written without a trial attribute, so TryGetLicenseKeyIsTrial reports false
                    // afterwards.
                    sw.Write($"<License><Key>{licenseKey}</Key></License>");
                }

                // File.Copy does not overwrite. If the global file survived the quiet delete
                // above, this throws IOException to the caller.
                File.Copy(filename, GlobalSubscriptionFileName);

                return true;
            }

            return false;
        }

        /// <summary>
        /// No trial license is produced here: the method either throws NotSupportedException or
        /// returns null.
        /// </summary>
        public License TryGetTrialLicense(bool throwExceptions)
        {
            if (throwExceptions)
                throw new NotSupportedException();
            return null;
        }

        /// <summary>
        /// Downloads for the key as given and checks the result against it, ignoring case. If the
        /// download fails quietly, an older document still on disk is checked instead and passes
        /// only if it carries the same key.
        /// </summary>
        public virtual bool TryInstallKey(string key, bool throwExceptions)
        {
            try
            {
                TryDownloadSubscriptionFileName(key, throwExceptions);

                if (File.Exists(PreferredSubscriptionFileName))
                {
                    StdEditionLicense license = GetLicense(PreferredSubscriptionFileName, key, throwExceptions);
                    if (license != null && license.LicenseExpired == false)
                    {
                        // Its a valid license
                        TryDeleteFile(PreferredLicenseFileName, throwExceptions);

                        using (StreamWriter sw = File.CreateText(PreferredLicenseFileName))
                        {
                            // A trial key is marked with an attribute, which later stops
                            // TryGetLicense from downloading.
                            if (license.IsTrial)
                            {
                                sw.Write($"<License><Key trial=\"true\">{key}</Key></License>");
                            }
                            else
                            {
                                sw.Write($"<License><Key>{key}</Key></License>");
                            }
                        }

                        return true;
                    }
                }
            }
            catch (SystemException)
            {
                // Not found, 404..
                if (throwExceptions)
                    throw;
            }

            return false;
        }

        /// <summary>
        /// The key file sits in the common directory, so one install applies to every user.
        /// </summary>
        public string PreferredLicenseFileName
        {
            get
            {
                return Path.Combine(ProductInfo.CommonApplicationDirectory, "Belverel.DataSync.Studio.lic");
            }
        }

        /// <summary>
        /// Resolves to the global file whenever it exists, otherwise to the per-user file, so a
        /// single property read can point to different places over time.
        /// </summary>
        public string PreferredSubscriptionFileName
        {
            get
            {
                string globalFileName = GlobalSubscriptionFileName;
                if (File.Exists(globalFileName))
                    return globalFileName;

                return Path.Combine(ProductInfo.UserApplicationDirectory, "Belverel.DataSync.Studio.sub");
            }
        }

        public string PreferredAnalyticFileName
        {
            get
            {
                string globalFileName = GlobalAnalyticFileName;
                if (File.Exists(globalFileName))
                    return globalFileName;

                return Path.Combine(ProductInfo.UserApplicationDirectory, "Belverel.DataSync.Studio.atf");
            }
        }

        public string GlobalSubscriptionFileName
        {
            get
            {
                return Path.Combine(ProductInfo.CommonApplicationDirectory, "Belverel.DataSync.Studio.sub");
            }
        }

        public string GlobalAnalyticFileName
        {
            get
            {
                return Path.Combine(ProductInfo.CommonApplicationDirectory, "Belverel.DataSync.Studio.atf");
            }
        }

        /// <summary>
        /// The environment variable wins over the key file and is returned untrimmed. The file
        /// value is trimmed.
        /// </summary>
        public string TryGetLicenseKey()
        {
            //First Try and get the ENV Variable
            string envVar = Environment.GetEnvironmentVariable("DATASYNCLICENSEKEY");

            if (!string.IsNullOrEmpty(envVar))
            {
                return envVar;
            }

            if (File.Exists(PreferredLicenseFileName))
            {
                var doc = new XmlDocument() { XmlResolver = null };

                doc.Load(PreferredLicenseFileName);

                XmlNode node = doc.SelectSingleNode("License/Key");
                if (node != null)
                    return node.InnerText.Trim();
            }

            return null;
        }

        /// <summary>
        /// Reads the key file's "trial" attribute with Boolean.TryParse, which ignores case. A
        /// missing or unparsable attribute gives false.
        /// </summary>
        public bool TryGetLicenseKeyIsTrial()
        {
            if (File.Exists(PreferredLicenseFileName))
            {
                var doc = new XmlDocument() { XmlResolver = null };

                doc.Load(PreferredLicenseFileName);

                XmlNode node = doc.SelectSingleNode("License/Key");
                if (node != null)
                {
                    if (Boolean.TryParse(node.Attributes["trial"]?.Value, out bool isTrial))
                    {
                        return isTrial;
                    }
                }
            }

            return false;
        }

        public string VerifyLicenseKey(string licenseKey)
        {
            // Normalise the key..
            return licenseKey.ToUpperInvariant().Trim();
        }

        /// <summary>
        /// Returns the Message attribute of a Result element in the subscription file, the same
        /// element that makes VerifyXml fail. Returns null when either is absent or the file cannot
        /// be read.
        /// </summary>
        public string TryGetReason()
        {
            if (File.Exists(PreferredSubscriptionFileName))
            {
                try
                {
                    var doc = new XmlDocument() { XmlResolver = null };

                    doc.Load(PreferredSubscriptionFileName);

                    XmlNode node = doc.SelectSingleNode("//Result/@Message");
                    if (node != null)
                        return node.InnerText.Trim();
                }
                catch (SystemException)
                {
                    // Unreadable file, no reason available..
                }
            }

            return null;
        }

        public string ApplicationDirectory
        {
            get
            {
                return Path.GetDirectoryName(GetType().Assembly.Location);
            }
        }

        /// <summary>
        /// For a missing element, string gives null, int gives 0 and DateTime throws. Dates use the
        /// current culture. Any other T casts the text and throws unless T can hold a string.
        /// </summary>
        public static T GetVal<T>(XmlNode node, string name)
        {
            XmlNode actionNode = node.SelectSingleNode(name);
            string val = null;
            if (actionNode != null)
            {
                val = actionNode.InnerText;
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
        /// Requires exactly one Signature element anywhere in the document and checks it only
        /// against the given key. Null arguments, a Result element, or none or several signatures
        /// give false, unless the argument checks or the catch are told to throw.
        /// </summary>
        public static bool VerifyXml(XmlDocument Doc, RSA Key, bool throwException)
        {
            // Check arguments. 
            if (Doc == null)
            {
                if (throwException)
                    throw new ArgumentException("Doc");
                else
                    return false;
            }
            if (Key == null)
            {
                if (throwException)
                    throw new ArgumentException("Key");
                else
                    return false;
            }

            try
            {
                // request did not validate..
                if (Doc.SelectSingleNode("//Result") != null)
                    return false;

                // Create a new SignedXml object.
                SignedXml signedXml = new SignedXml(Doc);

                // Find the "Signature" node and create a new
                // XmlNodeList object.
                XmlNodeList nodeList = Doc.GetElementsByTagName("Signature");

                if (nodeList.Count <= 0)
                    return false;

                if (nodeList.Count >= 2)
                    return false;

                // Load the signature node.
                signedXml.LoadXml((XmlElement)nodeList[0]);

                // Check the signature and return the result.
                return signedXml.CheckSignature(Key);
            }
            catch
            {
                if (throwException)
                    throw;
                return false;
            }
        }
    }
}
