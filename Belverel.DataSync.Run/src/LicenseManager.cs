/*
 * Loads, validates, downloads and installs signed XML license files. LoadLicense reads the stored
 * key, normalises it, and makes up to three passes of download-if-missing, validate, and
 * delete-if-invalid. ValidateLicenseFile runs only on Windows. It checks the XML signature with
 * the RSA key from ProductInfo, then checks the key, machine binding, domain binding and date
 * windows before building a LicenseInfo with claims and a text summary. ImportLicense installs a
 * license from a file and TryRegisterLicense installs one from the server; both rewrite the
 * key-only file.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Belverel.DataSync;

internal sealed class LicenseManager
{
    public LicenseManager()
    {
    }

    /// <summary>
    /// A static lock shared by all instances. Only LoadLicense takes it, so the other methods can
    /// touch the same files at the same time.
    /// </summary>
    private static readonly object Locker = new object();

    public LicenseInfo LoadLicense(bool throwError)
    {
        lock (Locker)
        {
            String licenseKey = this.GetStoredKey();

            // With no key stored, no file is read or downloaded.
            if (String.IsNullOrWhiteSpace(licenseKey))
            {
                return null;
            }

            // The download query and the comparison with LicenseCode receive this upper-case,
            // trimmed form.
            licenseKey = this.NormalizeKey(licenseKey);

            // Each pass downloads if the active file is missing, validates it, and deletes it if
            // invalid. If three downloads in a row fail validation, the loop ends and null is
            // returned.
            int retries = 3;

            while (retries > 0)
            {
                retries--;

                // The active path is resolved again on each call: the common-folder file if it
                // exists, otherwise the per-user file.
                if (!File.Exists(this.GetActiveLicensePath()))
                {
                    this.DownloadLicense(licenseKey, throwError);
                }

                if (File.Exists(this.GetActiveLicensePath()))
                {
                    // throwError is false here, so any validation problem yields null and leads to
                    // the file being deleted, not to an exception.
                    LicenseInfo applicationLicense = this.ValidateLicenseFile(this.GetActiveLicensePath(), licenseKey, false);

                    if (applicationLicense != null)
                    {

                        // A valid but expired license returns null at once, without being deleted
                        // or downloaded again.
                        if (applicationLicense.IsLicenseExpired())
                        {
                            return null;
                        }

                        return applicationLicense;
                    }

                    this.DeleteFile(this.GetActiveLicensePath(), throwError);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Reads the key without checking the signature. It returns the LicenseCode text, an empty
    /// string when that element is missing, or null when the root isn't License. Load errors pass
    /// through to the caller.
    /// </summary>
    public string ReadLicenseKey(string fileNameAndPath)
    {
        XmlDocument doc = new XmlDocument { XmlResolver = null };
        doc.Load(fileNameAndPath);

        XmlNode licenseNode = doc.SelectSingleNode("/License");

        if (licenseNode != null)
        {
            // Get The License Key
           return GetXmlValue<string>(licenseNode, "LicenseCode") ?? string.Empty;
        }

        return null;
    }

    public LicenseInfo ValidateLicenseFile(string filename, string licenseKey, bool throwError)
    {
        // On any other OS this always returns null.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            try
            {

#pragma warning disable CA5350
                // The provider is loaded with ProductInfo.LICENSE_KEY and used only for the
                // signature check. The finally block below disposes it.
                RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(new CspParameters { Flags = CspProviderFlags.UseMachineKeyStore });
#pragma warning restore CA5350

                try
                {
                    rsaProvider.FromXmlString(ProductInfo.LICENSE_KEY);
                
                    XmlDocument doc = new XmlDocument { XmlResolver = null };
                    doc.Load(filename);
                    
                    // Fields are read only after the signature check passes.
                    if (VerifySignature(doc, rsaProvider, throwError))
                    {
                        XmlNode licenseNode = doc.SelectSingleNode("/License");

                        if (licenseNode != null)
                        {
                            // Get Start date
                            DateTime minDate = GetXmlValue<DateTime>(licenseNode, "LicenseUsageStart");

                            // Get Max date
                            DateTime maxDate = GetXmlValue<DateTime>(licenseNode, "LicenseUsageEnd");

                            // Get Last date
                            DateTime lastUpdated = GetXmlValue<DateTime>(licenseNode, "LicenseLastUsed");

                            // Grab License Sub Type
                            string licenseSubType = GetXmlValue<string>(licenseNode, "LicenseSubtype") ?? String.Empty;

                            // Grab Licensee
                            string licensee = GetXmlValue<string>(licenseNode, "Licensee") ?? String.Empty;

                            // Get License Key
                            string licenseId = GetXmlValue<string>(licenseNode, "LicenseCode") ?? String.Empty;
                            
                            string machineId = GetXmlValue<string>(licenseNode, "MachineID") ?? String.Empty;
                            string domain = GetXmlValue<string>(licenseNode, "AllowedDomain") ?? String.Empty;

                            // A missing or unparsable date element above makes DateTime.Parse
                            // throw, and the outer catch turns that into null. Otherwise, a usage
                            // start earlier than RELEASE_DAY rejects the file.
                            if (ProductInfo.RELEASE_DAY > minDate)
                            {
                                // This XML file is not intended for this version.
                                return null;
                            }

                            // The comparison ignores case, so the normalised upper-case key still
                            // matches a lower-case LicenseCode.
                            if (!licenseKey.Equals(licenseId, StringComparison.OrdinalIgnoreCase))
                            {
                                return null;
                            }

                            // An empty or whitespace MachineID or AllowedDomain means the license
                            // isn't bound to a machine or domain.
                            bool lockedToMachine = !String.IsNullOrWhiteSpace(machineId);
                            bool lockedToDomain = !String.IsNullOrWhiteSpace(domain);

                            // The machine code AppContext derives from the key must equal
                            // MachineID, ignoring case.
                            if (lockedToMachine && !AppContext.GetMachineCode(licenseKey).Equals(machineId, StringComparison.OrdinalIgnoreCase))
                            {
                                return null;
                            }

                            // A domain-bound license passes only when AllowedDomain starts with
                            // "*". No other domain value is accepted.
                            if (lockedToDomain && !domain.StartsWith("*", StringComparison.OrdinalIgnoreCase))
                            {
                                return null;
                            }

                            // A missing element gives 0, because Convert.ToInt32 of a null string
                            // returns 0. Non-numeric text throws and ends in the outer catch.
                            int maxAssignedMappings = GetXmlValue<int>(licenseNode, "MaxAssignedMappings");
                            // Subtype "Reporting" or "Trial" (any case) marks a count-limited
                            // license. Licensee "Live" marks it read-only.
                            bool reportingCountLicense = licenseSubType.Equals("Reporting", StringComparison.OrdinalIgnoreCase) || licenseSubType.Equals("Trial", StringComparison.OrdinalIgnoreCase);
                            bool liveLicense = licensee.Equals("Live", StringComparison.OrdinalIgnoreCase);

                            // For those subtypes, LicenseLastUsed works as the expiry: once the
                            // UTC time passes it, the file is rejected.
                            if (reportingCountLicense && DateTime.UtcNow > lastUpdated)
                            {
                                return null;
                            }
                            // Current UTC time must lie strictly between start and end, and
                            // LicenseLastUsed must be later than RELEASE_DAY. Otherwise control
                            // falls through to the final return null.
                            if (DateTime.UtcNow > minDate && DateTime.UtcNow < maxDate && ProductInfo.RELEASE_DAY < lastUpdated)
                            {
                                // Expiry is LicenseLastUsed for reporting and trial licenses, and
                                // DateTime.MaxValue for all others.
                                LicenseInfo license = new LicenseInfo(licenseKey, reportingCountLicense ? lastUpdated : DateTime.MaxValue, lastUpdated, maxAssignedMappings);
                                license.SetActivated(reportingCountLicense);
                                license.SetReadOnly(liveLicense);
                                license.SetOwnerName(GetXmlValue<string>(licenseNode, "LicenseeCountLimit"));

                                // When the license is unexpired, today is past the start day, the
                                // end is less than two days away, and LicenseLastUsed lies beyond
                                // the end, a fresh copy is downloaded over the active file. The
                                // license built here is still returned from the document already
                                // loaded.
                                if (!license.IsLicenseExpired() &&
                                    (DateTime.Today > minDate.Date))
                                {
                                    // Update checking..
                                    if ((DateTime.UtcNow.AddDays(2) > maxDate) &&
                                        (lastUpdated > maxDate))
                                    {
                                        DownloadLicense(licenseKey, throwError);
                                    }
                                }

                                // Builds three blocks separated by blank lines. Each line is added
                                // only when its element is non-empty. Each line's content comes
                                // from the element named in its check, whatever its label text
                                // says.
                                StringBuilder licenseExtendedInformation = new StringBuilder();

                                if (!string.IsNullOrEmpty(GetXmlValue<string>(licenseNode, "Name")))
                                {
                                    licenseExtendedInformation.AppendLine("Name:        " + GetXmlValue<string>(licenseNode, "Name"));
                                }

                                if (!string.IsNullOrEmpty(GetXmlValue<string>(licenseNode, "LicenseCode")))
                                {
                                    licenseExtendedInformation.AppendLine("Licensee:       " + GetXmlValue<string>(licenseNode, "LicenseCode"));
                                }

                                if (!string.IsNullOrEmpty(GetXmlValue<string>(licenseNode, "MachineID")))
                                {
                                    licenseExtendedInformation.AppendLine("Allowed Domain: " + GetXmlValue<string>(licenseNode, "MachineID"));
                                }

                                // --------------
                                licenseExtendedInformation.AppendLine();

                                if (!string.IsNullOrEmpty(GetXmlValue<string>(licenseNode, "DsSyncLimits")))
                                {
                                    licenseExtendedInformation.AppendLine(GetXmlValue<string>(licenseNode, "DsSyncLimits"));
                                }

                                if (!string.IsNullOrEmpty(GetXmlValue<string>(licenseNode, "LicenseeCountLimit")))
                                {
                                    licenseExtendedInformation.AppendLine(GetXmlValue<string>(licenseNode, "LicenseeCountLimit"));
                                }

                                if (!string.IsNullOrEmpty(GetXmlValue<string>(licenseNode, "ScheduledTaskLimits")))
                                {
                                    licenseExtendedInformation.AppendLine(GetXmlValue<string>(licenseNode, "ScheduledTaskLimits"));
                                }

                                if (!string.IsNullOrEmpty(GetXmlValue<string>(licenseNode, "WebDavLimits")))
                                {
                                    licenseExtendedInformation.AppendLine(GetXmlValue<string>(licenseNode, "WebDavLimits"));
                                }

                                if (!string.IsNullOrEmpty(GetXmlValue<string>(licenseNode, "ClientLimits")))
                                {
                                    licenseExtendedInformation.AppendLine(GetXmlValue<string>(licenseNode, "ClientLimits"));
                                }

                                if (!string.IsNullOrEmpty(GetXmlValue<string>(licenseNode, "LiveLicenseLimit")))
                                {
                                    licenseExtendedInformation.AppendLine(GetXmlValue<string>(licenseNode, "LiveLicenseLimit"));
                                }

                                if (!string.IsNullOrEmpty(GetXmlValue<string>(licenseNode, "Notes")))
                                {
                                    licenseExtendedInformation.AppendLine(GetXmlValue<string>(licenseNode, "Notes"));
                                }

                                // --------------
                                licenseExtendedInformation.AppendLine();
                                
                                if (!string.IsNullOrEmpty(GetXmlValue<string>(licenseNode, "LicenseCode")))
                                {
                                    licenseExtendedInformation.AppendLine(GetXmlValue<string>(licenseNode, "LicenseCode"));
                                }

                                if (!string.IsNullOrEmpty(GetXmlValue<string>(licenseNode, "ReleaseDay")))
                                {
                                    licenseExtendedInformation.AppendLine(GetXmlValue<string>(licenseNode, "ReleaseDay"));
                                }

                                if (!string.IsNullOrEmpty(GetXmlValue<string>(licenseNode, "LicenseUsageEnd")))
                                {
                                    licenseExtendedInformation.AppendLine(GetXmlValue<string>(licenseNode, "LicenseUsageEnd"));
                                }

                                // Update the License with (+) Licensee Information
                                license.SetActivationKey(licenseExtendedInformation.ToString());
                    
                                // Each child of Features becomes a claim keyed by its name
                                // attribute, carrying its full XML. A child without that attribute
                                // throws, which the outer catch turns into null unless throwError
                                // is set.
                                XmlNode featureClaimsNode = doc.SelectSingleNode("/License/Features");

                                if (featureClaimsNode != null)
                                {
                                    foreach (XmlNode featureNode in featureClaimsNode)
                                    {
                                        license.GetClaims().Add(new LicenseValidatorRequestClaim(featureNode.Attributes["name"].Value, featureNode.OuterXml));
                                    }
                                }

                                return license;
                            }
                        }
                    }
                }
                finally
                {
                    rsaProvider.Dispose();
                }
            }
            catch (Exception)
            {
                // Also catches exceptions from GetXmlValue and from the refresh download above.
                // With throwError false, the method returns null.
                if (throwError)
                {
                    throw;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Posts to the licensing service with the code in the query string and the machine code in the
    /// Referer header. The response text is written over the active license file whatever it
    /// contains; ValidateLicenseFile judges it later.
    /// </summary>
    private void DownloadLicense(string activationCode, bool throwError)
    {
        try
        {
            // Check Internet is accessible
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                if (throwError)
                {
                    // ApplicationException isn't a SystemException, so the catch below doesn't
                    // stop it and it reaches the caller.
                    throw new ApplicationException("Unable to Update License. Network is not accessible.");
                }
                return;
            }

            // The request gives up after 8000 ms. A timeout or network error is swallowed by the
            // catch below unless throwError is set.
            HttpWebRequestHelper webRequest = new HttpWebRequestHelper
            {
                UserAgent = string.Format("Mozilla/4.0 (Windows XP {0};)", GetType().Assembly.GetName().Version.ToString(3), Environment.OSVersion.VersionString),
                Timeout = TimeSpan.FromMilliseconds(8000)
            };

            webRequest.AddRequestHeader("Referer", AppContext.GetMachineCode(activationCode));

            File.WriteAllText(this.GetActiveLicensePath(), webRequest.PostRequestAsString(null, "http://licensing.belverel.rnd.webworxhosting.net/LicenseInfo.aspx?activationCode=" + activationCode));
        }
        catch (SystemException)
        {
            if (throwError)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// A missing file is a no-op. Delete errors are swallowed unless throwError is set.
    /// </summary>
    private void DeleteFile(string filename, bool throwError)
    {
        try
        {
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }
        }
        catch (SystemException)
        {
            if (throwError)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// The key is taken from the license file itself. A null key makes the comparison in
    /// ValidateLicenseFile throw, which is caught there.
    /// </summary>
    public bool ImportLicense(string licenseFile, bool throwError)
    {
        string licenseKey = this.ReadLicenseKey(licenseFile);

        LicenseInfo license = this.ValidateLicenseFile(licenseFile, licenseKey, throwError);

        if (license != null && !license.IsLicenseExpired())
        {
            // The active path resolves to the common file while it exists. These calls therefore
            // remove the key file, then the common license, and the per-user license only when no
            // common file existed.
            this.DeleteFile(this.GetLicenseFilePath(), throwError);
            this.DeleteFile(this.GetActiveLicensePath(), throwError);
            this.DeleteFile(this.GetCommonLicensePath(), throwError);

            using (StreamWriter outputFile = File.CreateText(this.GetLicenseFilePath()))
            {
                outputFile.Write(string.Format("<License><LicenseCode>{0}</LicenseCode></License>", licenseKey));
            }

            // File.Copy doesn't overwrite, so it relies on the delete above. Afterwards
            // GetActiveLicensePath prefers this common copy.
            File.Copy(licenseFile, this.GetCommonLicensePath());

            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the key as given, without NormalizeKey. On success only the key file is rewritten, and
    /// the downloaded license stays at the active path. An invalid download is left in place, where
    /// a later LoadLicense pass deletes it.
    /// </summary>
    public bool TryRegisterLicense(string licenseKey, bool throwError)
    {
        try
        {
            this.DownloadLicense(licenseKey, throwError);

            if (File.Exists(this.GetActiveLicensePath()))
            {
                LicenseInfo license = this.ValidateLicenseFile(this.GetActiveLicensePath(), licenseKey, throwError);

                if (license != null && !license.IsLicenseExpired())
                {
                    this.DeleteFile(this.GetLicenseFilePath(), throwError);

                    using (StreamWriter outputFile = File.CreateText(this.GetLicenseFilePath()))
                    {
                        outputFile.Write(string.Format("<License><LicenseCode>{0}</LicenseCode></License>", licenseKey));
                    }

                    return true;
                }
            }
            return false;
        }
        catch (SystemException)
        {
            if (throwError)
            {
                throw;
            }
        }

        return false;
    }

    public string GetStoredKey()
    {
        // The environment variable overrides the key file and is returned untrimmed. A malformed
        // key file throws here, because this method has no catch.
        String environmentVariable = Environment.GetEnvironmentVariable("DATASYNC_LICENSE_KEY");

        if (!string.IsNullOrEmpty(environmentVariable))
        {
            return environmentVariable;
        }

        if (File.Exists(this.GetLicenseFilePath()))
        {
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.Load(this.GetLicenseFilePath());

            XmlNode licenseNode = doc.SelectSingleNode("/License/LicenseCode");

            if (licenseNode != null)
            {
                return licenseNode.InnerText.Trim();
            }
        }

        return null;
    }

    public string NormalizeKey(string licenseKey)
    {
        return licenseKey.ToUpperInvariant().Trim();
    }

    /// <summary>
    /// Returns the trimmed LicenseActivationCode text from the active file. A missing file, a
    /// missing element, or an XML error (XmlException is a SystemException) gives null.
    /// </summary>
    public string GetCachedToken()
    {
        if (File.Exists(this.GetActiveLicensePath()))
        {
            try
            {
                XmlDocument doc = new XmlDocument { XmlResolver = null };
                doc.Load(this.GetActiveLicensePath());

                XmlNode licenseNode = doc.SelectSingleNode("/License/LicenseActivationCode");

                if (licenseNode != null)
                {
                    return licenseNode.InnerText.Trim();
                }
            }
            catch (SystemException)
            {
                // Ignore
            }
        }
        return null;
    }

    /// <summary>
    /// The xpath is relative to node, and a missing match gives a null string. For int, null gives
    /// 0 and non-numeric text throws. For DateTime, parsing uses the current culture and null
    /// throws. Any other T works only where a string cast to T succeeds.
    /// </summary>
    public static T GetXmlValue<T>(XmlNode node, string xpath)
    {
        XmlNode foundNode = node.SelectSingleNode(xpath);
        String retVal = null;
        if (foundNode != null)
        {
            retVal = foundNode.InnerText;
        }

        // ReSharper disable once CanBeReplacedWithTryCastAndCheckForNull
        if (typeof(T) == typeof(string))
        {
            return (T)(object)retVal;
        }
        // ReSharper disable once CanBeReplacedWithTryCastAndCheckForNull
        if (typeof(T) == typeof(int))
        {
            return (T)(object)Convert.ToInt32(retVal);
        }
        // ReSharper disable once CanBeReplacedWithTryCastAndCheckForNull
        if (typeof(T) == typeof(DateTime))
        {
            return (T)(object)DateTime.Parse(retVal);
        }

        return (T)(object) retVal;
    }

    public static bool VerifySignature(XmlDocument doc, RSA key, bool throwError)
    {
        // With throwError false, null arguments give false instead of ArgumentException.
        if (doc == null)
        {
            if (throwError)
            {
                throw new ArgumentException("Document");
            }

            return false;
        }

        if (key == null)
        {
            if (throwError)
            {
                throw new ArgumentException("LicenseCode");
            }

            return false;
        }

        try
        {
            if (doc.SelectSingleNode("/License/Signature") != null)
            {
                return false;
            }

            SignedXml signedXml = new SignedXml(doc);
            XmlNodeList nodeList = doc.GetElementsByTagName("Signature");

            // Exactly one element named Signature is required; none, or two or more, fail.
            if (nodeList.Count <= 0)
            {
                return false;
            }

            if (nodeList.Count >= 2)
            {
                return false;
            }

            signedXml.LoadXml((XmlElement)nodeList[0]);

            // A signature with no references is rejected before the URI check below.
            if (signedXml.SignedInfo.References.Count <= 0)
            {
                return false;
            }

            foreach (Reference reference in signedXml.SignedInfo.References)
            {
                // Only a signature over the whole document is accepted.
                if (reference.Uri == null || reference.Uri.Length != 0)
                {
                    return false;
                }
            }

            // Any exception from loading or checking gives false unless throwError is set.
            return signedXml.CheckSignature(key);
        }
        catch
        {
            if (throwError)
            {
                throw;
            }

            return false;
        }
    }

    public string GetLicenseFilePath()
    {
        return Path.Combine(ProductInfo.CommonApplicationDirectory, ProductInfo.LICENSE_FILENAME);
    }

    /// <summary>
    /// Prefers the common-folder copy that ImportLicense writes over the per-user file.
    /// </summary>
    public string GetActiveLicensePath()
    {
        string appLicenseFile = this.GetCommonLicensePath();
        return File.Exists(appLicenseFile) ? appLicenseFile : Path.Combine(ProductInfo.UserApplicationDirectory, ProductInfo.LICENSE_USER_FILENAME);
    }

    public string GetCommonLicensePath()
    {
        return Path.Combine(ProductInfo.CommonApplicationDirectory, ProductInfo.LICENSE_USER_FILENAME);
    }

}
