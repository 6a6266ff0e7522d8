/*
 * Loads, checks, downloads and installs signed XML license files for the studio. A product key
 * comes from an environment variable or a key file. It is normalized, and the license file is
 * looked up in a shared directory first, then in a per-user one. A missing file is fetched over
 * HTTP. Each license is checked for an RSA signature made with an embedded public key, then for
 * its dates, product key, machine hash and machine name. When all pass, a LicenseInfo with its
 * claims and a description is built. All loading inside LoadLicense runs under one static lock,
 * and failures usually become null unless the caller asks for exceptions.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Belverel.DataSync;
using Belverel.DataSync.Strings;
using Belverel.DataSync.Studio.Properties;

internal sealed class LicenseManager
{
    /// <summary>
    /// Static, so every LicenseManager instance shares one lock around license file reads,
    /// downloads and deletes in LoadLicense.
    /// </summary>
    private static readonly object _licenceFileLock = new object();

    /// <summary>
    /// Get the License
    /// </summary>
    public LicenseInfo LoadLicense(bool throwError)
    {
        // Other methods such as TryInstallLicense and TryRefreshLicense touch the same files
        // without taking this lock.
        lock (_licenceFileLock)
        {
            string productKey = GetLicenseKey();

            // With no key from the environment or the key file there is nothing to check, so no
            // download is attempted.
            if (string.IsNullOrWhiteSpace(productKey))
            {
                return null;
            }

            // Upper-cased and trimmed so it can be compared with the license's encoded key and
            // hashed the same way each time.
            productKey = NormalizeKey(productKey);
            // At most three passes: a pass that finds a license which fails to parse deletes it,
            // so the next pass downloads a fresh copy.
            int retry = 3;

            while (retry > 0)
            {
                retry--;

                // GetLicensePath is re-evaluated each time, because it prefers the shared file
                // whenever that exists.
                if (!File.Exists(GetLicensePath()))
                {
                    DownloadLicenseAndSave(productKey, throwError);
                }

                if (File.Exists(GetLicensePath()))
                {
                    // Parsed without throwing, so a bad or foreign license gives null instead of
                    // ending the retry loop.
                    LicenseInfo licenseValidator = ParseLicense(GetLicensePath(), productKey, false);
                    if (licenseValidator != null)
                    {
                        // A valid but expired license ends the loop at once with null; it is not
                        // deleted or downloaded again.
                        if (licenseValidator.IsOutOfDate())
                        {
                            return null;
                        }

                        return licenseValidator;
                    }
                    
                    // Removing the failed file makes the next pass download a replacement; if the
                    // download also fails, the loop ends after three passes and returns null.
                    DeleteLicenseFile(GetLicensePath(), throwError);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Read the Product Key from a License File
    /// </summary>
    public string ReadLicenseText(string filename)
    {
        // XmlResolver is set to null so loading the file does not fetch external entities or DTDs.
        XmlDocument document = new XmlDocument() { XmlResolver = null };

        document.Load(filename);

        XmlNode root = document.SelectSingleNode("/License");

        if (root != null)
        {
            // A License root without a Product-Encoded-Key element gives an empty string, while a
            // missing root gives null.
            return GetNodeValue<string>(root, "Product-Encoded-Key") ?? string.Empty;
        }

        return null;
    }
    
    /// <summary>
    /// Returns a LicenseInfo only when the signature and every field check pass; any failed check
    /// returns null, and exceptions are rethrown only when throwError is true.
    /// </summary>
    public LicenseInfo ParseLicense(string filename, string productKey, bool throwError)
    {
        XmlNode root;
        StringBuilder KeyDescription;

        // On any platform other than Windows the method skips all checks and returns null.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // The machine key store keeps the provider off the per-user key store; only the public
            // key is imported into it.
            var cspParams = new CspParameters()
            {
                Flags = CspProviderFlags.UseMachineKeyStore
            };

            try
            {
                
                using (RSACryptoServiceProvider key = new RSACryptoServiceProvider(cspParams))
                {
                    key.FromXmlString(Resources.PublicKey);

                    XmlDocument document = new XmlDocument() { XmlResolver = null };

                    document.Load(filename);

                    // No field is read before the signature passes, so changed content never
                    // reaches the checks below.
                    if (VerifySignature(document, key, throwError))
                    {
                        root = document.SelectSingleNode("/License");
                        if (root != null)
                        {
                            // GetNodeValue parses dates with DateTime.Parse, so a missing or
                            // malformed date element throws and lands in the catch block.
                            DateTime validFrom = GetNodeValue<DateTime>(root, "Valid-From");
                            DateTime validTo = GetNodeValue<DateTime>(root, "Valid-To");
                            DateTime updatesTo = GetNodeValue<DateTime>(root, "Updates-To");
                            string licenceType = GetNodeValue<string>(root, "Licence-Type") ?? string.Empty;
                            string licenceProductKey = GetNodeValue<string>(root, "Product-Key") ?? string.Empty;
                            string licenceProductEncodedKey = GetNodeValue<string>(root, "Product-Encoded-Key") ?? string.Empty;
                            string machinecode = GetNodeValue<string>(root, "Machine-Code") ?? string.Empty;
                            string key_machinemask = GetNodeValue<string>(root, "Key-MachineMask") ?? string.Empty;
                            string key_description = GetNodeValue<string>(root, "Key-Description") ?? string.Empty;
                            string key_version = GetNodeValue<string>(root, "Key-Version") ?? string.Empty;
                            string key_name = GetNodeValue<string>(root, "Key-Name") ?? string.Empty;


                            // A license whose Valid-From is earlier than the product's release day
                            // is rejected.
                            if (ProductInfo.RELEASE_DAY > validFrom)
                            {
                                return null;
                            }

                            // The key given by the caller must match the encoded key in the file,
                            // ignoring case.
                            if (!productKey.Equals(licenceProductEncodedKey, StringComparison.OrdinalIgnoreCase))
                            {
                                return null;
                            }

                            // The machine-code check applies only when the license names one, and
                            // then the hash computed from the key must match it.
                            if (!string.IsNullOrWhiteSpace(machinecode))
                            {
                                if (!LicenseCache.ComputeMachineHash(productKey).Equals(machinecode, StringComparison.OrdinalIgnoreCase))
                                {
                                    return null;
                                }
                            }

                            // The machine mask must begin with this computer's name, ignoring
                            // case; an empty mask binds to no computer.
                            if (!string.IsNullOrWhiteSpace(key_machinemask))
                            {
                                if (!key_machinemask.StartsWith(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                                {
                                    return null;
                                }
                            }

                            // A missing Maximum-Seats element gives 0, because Convert.ToInt32
                            // maps a null string to 0.
                            int maximumSeats = GetNodeValue<int>(root, "Maximum-Seats");

                            // Both evaluation and trial types count as evaluation licenses, which
                            // expire at Updates-To.
                            bool isEvalLicense = (licenceType.Equals(LicenseInfo.LICENSE_TYPE_EVALUATION, StringComparison.OrdinalIgnoreCase) ||
                                                  licenceType.Equals(LicenseInfo.LICENSE_TYPE_TRIAL, StringComparison.OrdinalIgnoreCase));

                            // Compared against the Product-Key value, not the license type.
                            bool isReadOnly = licenceProductKey.Equals(LicenseInfo.LICENSE_TYPE_READ_ONLY, StringComparison.OrdinalIgnoreCase);

                            // Evaluation licenses are rejected once the current UTC time is past
                            // Updates-To.
                            if ((isEvalLicense) && DateTime.UtcNow > updatesTo)
                            {
                                return null;
                            }

                            //Check trial license and if the license is valid and there are more days left.
                            if (DateTime.UtcNow > validFrom && DateTime.UtcNow < validTo && ProductInfo.RELEASE_DAY < updatesTo)
                            {
                                // The expiry passed is Updates-To for evaluation licenses and
                                // DateTime.MaxValue for all others.
                                LicenseInfo retval = new LicenseInfo(productKey, isEvalLicense ? updatesTo : DateTime.MaxValue, updatesTo, maximumSeats);

                                retval.SetIsTrial(isEvalLicense);
                                // SetIsValid receives the read-only flag, and SetLicensee receives
                                // the Send-Usage-Stats text below.
                                retval.SetIsValid(isReadOnly);
                                retval.SetLicensee(GetNodeValue<string>(root, "Send-Usage-Stats"));

                                if (!retval.IsOutOfDate())
                                {
                                    if (DateTime.Today > validFrom.Date)
                                    {
                                        // Early refresh: with Valid-To on day 10 and today day 9,
                                        // now plus two days is day 11, after Valid-To, so a new
                                        // license is downloaded if Updates-To lies past Valid-To.
                                        if (DateTime.UtcNow.AddDays(2) > validTo && updatesTo > validTo)
                                        {
                                            // The document is already loaded, so the download only
                                            // replaces the file on disk; the LicenseInfo returned
                                            // here still comes from the old content.
                                            DownloadLicenseAndSave(productKey, throwError);
                                        }
                                    }
                                }

                                // Holds key details, a blank line, licensee contact lines, another
                                // blank line, then purchase details; empty elements add no line.
                                KeyDescription = new StringBuilder();

                                // Add "Key-Name" to the description.
                                if (!string.IsNullOrEmpty(key_name))
                                {
                                    KeyDescription.AppendLine($"Key: {key_name}");
                                }

                                // Add "Key-Description" to the description.
                                if (!string.IsNullOrEmpty(key_description))
                                {
                                    KeyDescription.AppendLine(string.Concat("Key-Description: ", key_description));
                                }

                                // Add "Key-Version" to the description.
                                if (!string.IsNullOrEmpty(key_version))
                                {
                                    KeyDescription.AppendLine(string.Concat("Build-Plan: ", key_version));
                                }

                                KeyDescription.AppendLine();

                                if (!string.IsNullOrEmpty(GetNodeValue<string>(root, "License-Name")))
                                {
                                    KeyDescription.AppendLine(GetNodeValue<string>(root, "License-Name"));
                                }

                                if (!string.IsNullOrEmpty(GetNodeValue<string>(root, "License-Email")))
                                {
                                    KeyDescription.AppendLine(GetNodeValue<string>(root, "License-Email"));
                                }

                                if (!string.IsNullOrEmpty(GetNodeValue<string>(root, "License-Phone")))
                                {
                                    KeyDescription.AppendLine(GetNodeValue<string>(root, "License-Phone"));
                                }

                                if (!string.IsNullOrEmpty(GetNodeValue<string>(root, "License-Company")))
                                {
                                    KeyDescription.AppendLine(GetNodeValue<string>(root, "License-Company"));
                                }

                                if (!string.IsNullOrEmpty(GetNodeValue<string>(root, "License-Street-1")))
                                {
                                    KeyDescription.AppendLine(GetNodeValue<string>(root, "License-Street-1"));
                                }

                                if (!string.IsNullOrEmpty(GetNodeValue<string>(root, "License-Street-2")))
                                {
                                    KeyDescription.AppendLine(GetNodeValue<string>(root, "License-Street-2"));
                                }

                                if (!string.IsNullOrEmpty(GetNodeValue<string>(root, "License-Street-3")))
                                {
                                    KeyDescription.AppendLine(GetNodeValue<string>(root, "License-Street-3"));
                                }

                                KeyDescription.AppendLine();

                                if (!string.IsNullOrEmpty(GetNodeValue<string>(root, "Purchase-Name")))
                                {
                                    KeyDescription.AppendLine(GetNodeValue<string>(root, "Purchase-Name"));
                                }

                                if (!string.IsNullOrEmpty(GetNodeValue<string>(root, "Purchase-Email")))
                                {
                                    KeyDescription.AppendLine(GetNodeValue<string>(root, "Purchase-Email"));
                                }

                                if (!string.IsNullOrEmpty(GetNodeValue<string>(root, "Valid-To")))
                                {
                                    KeyDescription.AppendLine(GetNodeValue<string>(root, "Valid-To"));
                                }

                                // The full multi-line description goes into the product code.
                                retval.SetProductCode(KeyDescription.ToString());

                                // Each child of Claims becomes one claim keyed by its ID
                                // attribute; a child without that attribute throws and falls into
                                // the catch block.
                                XmlNode node3 = document.SelectSingleNode("/License/Claims");

                                if (node3 != null)
                                {
                                    foreach (XmlNode node in node3)
                                    {
                                        retval.Claims().Add(new LicenseValidatorRequestClaim(node.Attributes["ID"].Value, node.OuterXml));
                                    }
                                }

                                return retval;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Without throwError the exception is swallowed and the method falls through to
                // return null.
                if (throwError)

                    throw;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Posts the product key with a machine-hash header and writes the response body over the
    /// license file, wherever GetLicensePath points.
    /// </summary>
    private void DownloadLicenseAndSave(string productKey, bool throwException)
    {
        try
        {
            // With no network interface up, the method returns quietly unless an exception is
            // asked for.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                if (throwException)
                    throw new ApplicationException(LicensingStrings.InternetConnectionRequiredForKey);
                return;
            }

            // Eight-second timeout; the user agent carries the assembly version and the OS version
            // string.
            var req = new HttpWebRequestHelper()
            {
                UserAgent = $"DataSync Studio {GetType().Assembly.GetName().Version.ToString(3)} on {Environment.OSVersion.VersionString}",
                Timeout = TimeSpan.FromMilliseconds(8000)
            };

            req.AddRequestHeader("proofkey", LicenseCache.ComputeMachineHash(productKey));
            // The response is stored as is; it is checked only when ParseLicense later loads it.
            File.WriteAllText(GetLicensePath(), req.PostRequestAsString(null, "ProductKey=" + productKey));
        }
        catch (System.SystemException)
        {
            // Only SystemException types are caught here; the ApplicationException thrown above
            // for a missing network is not one, so it always reaches the caller.
            if (throwException)
                throw;
        }
    }

    /// <summary>
    /// Missing files are ignored; delete errors are rethrown only when breakException is true.
    /// </summary>
    private void DeleteLicenseFile(string path, bool breakException)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (System.SystemException)
        {
            if (breakException)
                throw;
        }
    }

    /// <summary>
    /// Save Licence Key
    /// </summary>
    public bool TryInstallLicense(string filename, bool throwException)
    {
        // The key comes from the license file itself, so the parse checks that the file matches
        // its own encoded key.
        String licenceNumber = ReadLicenseText(filename);

        LicenseInfo keyInfo = ParseLicense(filename, licenceNumber, throwException);

        if (keyInfo != null)
        {
            if (!keyInfo.IsOutOfDate())
            {
                // The old key file and license files are removed first so the key file can be
                // rewritten and File.Copy, which does not overwrite, can succeed.
                DeleteLicenseFile(GetKeyFilePath(), throwException);
                DeleteLicenseFile(GetLicensePath(), throwException);
                DeleteLicenseFile(GetSharedLicensePath(), throwException);

                //Write
                using (StreamWriter productKeyFile = File.CreateText(GetKeyFilePath()))
                {
                    productKeyFile.Write(string.Format(LicensingStrings.ProductKeySettings, licenceNumber));
                }

                // Installed into the shared path, which GetLicensePath prefers from now on.
                File.Copy(filename, GetSharedLicensePath());
                
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Save Licence Key
    /// </summary>
    public bool TryRefreshLicense(String productKey, bool throwException)
    {
        // The product key is used as given, without NormalizeKey.
        try
        {
            // Downloads first, then parses whatever file GetLicensePath now names; only the key
            // file is rewritten on success.
            DownloadLicenseAndSave(productKey, throwException);
            if (File.Exists(GetLicensePath()))
            {
                LicenseInfo keyInfo = ParseLicense(GetLicensePath(), productKey, throwException);

                if (keyInfo != null)
                {
                    if (!keyInfo.IsOutOfDate())
                    {
                        DeleteLicenseFile(GetKeyFilePath(), throwException);

                        //Write
                        using (StreamWriter productKeyFile = File.CreateText(GetKeyFilePath()))
                        {
                            productKeyFile.Write(string.Format(LicensingStrings.ProductKeySettings, productKey));
                        }

                        return true;
                    }
                }
            }
        }
        catch (System.SystemException)
        {
            if (throwException)
                throw;

        }
        return false;
    }


    /// <summary>
    /// Get Product Key
    /// </summary>
    public string GetLicenseKey()
    {
        // Check the environment variable first
        var productKey = Environment.GetEnvironmentVariable("DATASYNC_LICENSE_KEY");

        if (!string.IsNullOrEmpty(productKey))
        {
            return productKey;
        }

        // Falls back to the key file only when the environment variable is unset or empty.
        if (File.Exists(GetKeyFilePath()))
        {
            XmlDocument document = new XmlDocument() { XmlResolver = null };

            document.Load(GetKeyFilePath());

            XmlNode node = document.SelectSingleNode("/ProductKey");

            if (node != null)
            {
                // The ProductKey root's text is trimmed but not normalized; LoadLicense normalizes
                // it.
                return node.InnerText.Trim();
            }
        }

        return null;
    }

    /// <summary>
    /// Normalize and trim Key
    /// </summary>
    public string NormalizeKey(string key)
    {
        // A null key throws here; callers check for null or blank first.
        return key.ToUpperInvariant().Trim();
    }

    /// <summary>
    /// Get Legacy License Key
    /// </summary>
    public string ReadStoredKey()
    {
        // Reads the encoded key from the current license file without checking its signature; load
        // errors give null.
        if (File.Exists(GetLicensePath()))
        {
            try
            {
                XmlDocument document = new XmlDocument() { XmlResolver = null };

                document.Load(GetLicensePath());

                XmlNode node = document.SelectSingleNode("/License/Product-Encoded-Key");

                if (node != null)
                {
                    return node.InnerText.Trim();
                }
            }
            catch (SystemException)
            {
            }
        }

        return null;
    }

    /// <summary>
    /// Gets a License Value as Type
    /// </summary>
    public static T GetNodeValue<T>(XmlNode root, string path)
    {
        // A missing node leaves val null, which each branch below handles differently.
        XmlNode node = root.SelectSingleNode(path);

        String val = null;

        if (node != null)
        {
            val = node.InnerText;
        }

        if (typeof(T) == typeof(string))
        {
            // For strings a missing node yields null, which callers replace with an empty string.
            return (T)(object)val;
        }
        else if (typeof(T) == typeof(int))
        {
            // Convert.ToInt32 turns null into 0 and throws FormatException on non-numeric text.
            return (T)(object)System.Convert.ToInt32(val);
        }
        else if (typeof(T) == typeof(DateTime))
        {
            // Parsed with the current culture; a missing node throws ArgumentNullException.
            return (T)(object)DateTime.Parse(val);
        }

        // For any other T the string is cast straight to T, which works only for types that can
        // hold a string.
        return (T)(object)val;
    }

    /// <summary>
    /// Checks to see if the license file is on not.
    /// </summary>
    public static bool VerifySignature(XmlDocument document, RSA rsa, bool throwException)
    {
        // Null arguments throw ArgumentException when throwException is set, and return false
        // otherwise.
        if (document == null)
        {
            if (throwException)
                throw new ArgumentException("document");
            return false;
        }

        if (rsa == null)
        {
            if (throwException)
                throw new ArgumentException("rsa");
            return false;
        }

        try
        {
            // A document with an Extension element under License is rejected before signature
            // checking.
            if(document.SelectSingleNode("/License/Extension") != null)
            {
                return false;
            }

            SignedXml signedXml = new SignedXml(document);

            // Searches the whole document, so exactly one Signature element must exist; none or
            // two or more fail.
            XmlNodeList nodeList = document.GetElementsByTagName("Signature");

            if (nodeList.Count <= 0)
            {
                return false;
            }

            if (nodeList.Count >= 2)
            {
                return false;
            }

            signedXml.LoadXml((XmlElement)nodeList[0]);

            // True only when the signature checks out against the given RSA key.
            return signedXml.CheckSignature(rsa);

        }
        catch
        {
            // Any load or check error is rethrown, or else reported as false.
            if (throwException)
                throw;
            return false;
        }
    }

    public string GetKeyFilePath()
    {
        return Path.Combine(ProductInfo.CommonApplicationDirectory, "productKey.xml");
    }

    public string GetLicensePath()
    {
        // A license in the shared directory wins over the per-user one whenever it exists.
        string legacyFile = GetSharedLicensePath();
        if (File.Exists(legacyFile))
        {
            return legacyFile;
        }

        return Path.Combine(ProductInfo.UserApplicationDirectory, "License.dsml");
    }

    public string GetSharedLicensePath()
    {
        // Shared location used by TryInstallLicense and preferred by GetLicensePath.
        return Path.Combine(ProductInfo.CommonApplicationDirectory, "License.dsml");
    }
}
