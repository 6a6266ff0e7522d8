/*
 * Finds and checks a licence for the component licensing system. GetLicense builds a list of
 * candidate files: every .lic file in this assembly's folder, followed by the preferred licence
 * path from Global.Instance. It loads each file as XML, wraps it in MySignedLicense, and accepts
 * it only after the signature, application, key and expiry checks pass. A newly found file may be
 * copied to the preferred path and its source deleted. The licence type then decides which licence
 * object is returned. When no file qualifies, the caller gets an exception if allowExceptions is
 * true, and null otherwise.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Security;
using System.Security.Cryptography;
using System.IO;
using System.Globalization;

using Belverel.SQLTools.Tasks;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// MyLicenseProvider Class
    /// 
    /// Provides Code for an individual License for a given License in the license dictionary.
    /// </summary>
    internal class MyLicenseProvider : LicenseProvider
    {
        /// <summary>
        /// Invalid Keys that cannot be used to generate valid license
        /// </summary>
        private string[] InvalidKeys = new string[]
		{
		    "396E-D2AC-4C73-1964-CB55", 
            "1432-47F6-265E-E58E-3E05"
		};

        /// <summary>
        /// Check for Invalid Key
        /// </summary>
        /// <param name="key">Raw Key String</param>
        /// <returns>Is a Valid Key.</returns>
        private bool IsValidKey(String key)
        {

            // Any match in the list rejects the key. With an empty list, every key passes.
            foreach (string invalidKey in InvalidKeys)
            {
                // The third argument makes the comparison ignore case, so a key differing only in
                // letter case is still rejected. A null key compares unequal to every entry, so it
                // passes.
                if (String.Compare(invalidKey, key, true) == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Create License
        /// </summary>
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            try
            {
                // Design-time use is refused before any file is read. The throw lands in the outer
                // catch, which rethrows only when allowExceptions is true and otherwise returns
                // null.
                if ((context != null) && (context.UsageMode == LicenseUsageMode.Designtime)) throw new Exception(String.Format("Class {0} does not have a valid licence", type.ToString()));

                /* Get Preferred Specified License Location */
                string AssemblyPath = this.GetType().Assembly.Location;
                // Candidates are searched in the folder of the assembly that holds this provider,
                // not the folder of the calling program.
                string AssemblyDir = Path.GetDirectoryName(AssemblyPath);
                // This path is both a candidate and the destination that accepted new licence
                // files are copied to.
                string preferredFilePath = Global.Instance.PreferredLicenseFileName;
                /* Get License Path Files */
                string[] files = Directory.GetFiles(AssemblyDir, "*.lic");
                /* Create License File List */
                string[] licenseFiles = new string[files.Length + 1];
                // The directory files keep their order from GetFiles and fill every slot but the
                // last.
                files.CopyTo(licenseFiles, 0);
                // The preferred file is tried last, so a qualifying .lic file in the assembly
                // folder wins over it.
                licenseFiles[licenseFiles.Length - 1] = preferredFilePath;


                /* For each License File Location */
                foreach (string licenceFile in licenseFiles)
                {
                    /* Check the file exists */
                    if (File.Exists(licenceFile))
                    {
                        /* Create Dom */
                        XmlDocument dom = new XmlDocument();

                        // The suffix test is case-sensitive and has no dot. A name ending in "LIC"
                        // is skipped, while one ending in "mytxt" passes.
                        if (licenceFile.EndsWith("txt") || licenceFile.EndsWith("xml") || licenceFile.EndsWith("lic"))
                        {
                            // Any failure in this block moves on to the next file without
                            // reporting it. This covers malformed XML, a bad Guid, a missing
                            // field, an unparsable date, or a failed copy.
                            try
                            {
                                /* Load and Verify License */
                                dom.Load(licenceFile);
                                // The licence is built from the reloaded document text, not from
                                // the file path.
                                MySignedLicense mySignLicense = new MySignedLicense(dom.OuterXml);

                                // Only a licence whose Verify call returns true is considered
                                // further.
                                if (mySignLicense.Verify())
                                {

                                    // The Guid is built before the suite test. A malformed AppID
                                    // therefore throws and skips the file, even when the type is
                                    // suite.
                                    if (new Guid(mySignLicense["AppID"]) == Global.Instance.APP_ID || String.Compare(mySignLicense["LicenseType"], "suite", true) == 0)
                                    {
                                        // Keys in InvalidKeys are refused here even when the
                                        // signature is good.
                                        if (IsValidKey(mySignLicense["Key"]))
                                        {
                                            /* Parse the DateTime */
                                            DateTime dt = DateTime.ParseExact(mySignLicense["Expires"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

                                            /* Check Has not Expired */
                                            if (dt > DateTime.Now)
                                            {

                                                /* Is it a new license ? */
                                                if (String.Compare(licenceFile, preferredFilePath, true) != 0)
                                                {
                                                    // This records whether the type-based copy happened,
                                                    // so the machine-bound copy below is not also
                                                    // applied.
                                                    bool bCopied = false;
                                                    // The type is lower-cased before matching, so "User"
                                                    // and "USER" take the same branch.
                                                    switch (Convert.ToString(mySignLicense["LicenseType"]).ToLower())
                                                    {
                                                        // These five types are copied without any
                                                        // fingerprint check.
                                                        case "free":
                                                        case "dist":
                                                        case "oem":
                                                        case "user":
                                                        case "site":
                                                            // The third argument overwrites any licence already
                                                            // at the preferred path.
                                                            File.Copy(licenceFile, preferredFilePath, true);
                                                            // Deleting the source is best effort. If it fails,
                                                            // the file stays and will be found again on the next
                                                            // call.
                                                            try
                                                            {
                                                                File.Delete(licenceFile);
                                                            }
                                                            catch
                                                            {

                                                            }
                                                            // The copy is done only for the five types above.
                                                            // Any other type falls through to the fingerprint
                                                            // test below.
                                                            bCopied = true;
                                                            break;
                                                    }

                                                    // For example, a trial file whose FingerPrint
                                                    // matches ComputeMachineHash (ignoring case) is
                                                    // copied to the preferred path. One that does not
                                                    // match is not copied.
                                                    if (!bCopied)
                                                    {
                                                        if (String.Compare(mySignLicense["FingerPrint"], Security.ComputeMachineHash(), true) == 0)
                                                        {
                                                            File.Copy(licenceFile, preferredFilePath, true);
                                                        }
                                                        /* Remove the new file so that it cannot be used again */
                                                        try
                                                        {
                                                            // The source is removed whether or not the
                                                            // fingerprint matched, so a mismatched file is lost
                                                            // after one attempt.
                                                            File.Delete(licenceFile);
                                                        }
                                                        catch
                                                        {

                                                        }
                                                    }
                                                }

                                                // This runs for both newly copied and already
                                                // preferred files. It decides the result from the
                                                // in-memory licence, not the copied file.
                                                switch (Convert.ToString(mySignLicense["LicenseType"]).ToLower())
                                                {

                                                    // These four types return a standard licence without
                                                    // checking the machine fingerprint.
                                                    case "dist":
                                                    case "oem":
                                                    case "user":
                                                    case "site":
                                                        /* If the License is not OEMKEY, is it a free distributable */
                                                        return new StdEditionLicence(mySignLicense["Name"],
                                                        mySignLicense["Email"],
                                                        mySignLicense["Key"],
                                                        mySignLicense["FingerPrint"],
                                                        DateTime.Parse(mySignLicense["Expires"]),
                                                        mySignLicense["LicenseType"]);
                                                }

                                                /* Check the key */
                                                if (String.Compare(mySignLicense["FingerPrint"], Security.ComputeMachineHash(), true) == 0)
                                                {

                                                    // Case is ignored when matching trial here, and
                                                    // likewise for full and suite below.
                                                    if (String.Compare(mySignLicense["LicenseType"], "trial", true) == 0)
                                                    {
                                                        // This is reached only when the fingerprint matches
                                                        // this machine. A mismatch falls through to the next
                                                        // candidate file.
                                                        return new TrialLicence(mySignLicense["Name"],
                                                            mySignLicense["Email"],
                                                            mySignLicense["Key"],
                                                            mySignLicense["FingerPrint"],
                                                            DateTime.Parse(mySignLicense["Expires"]),
                                                            mySignLicense["LicenseType"]);
                                                    }

                                                    if (String.Compare(mySignLicense["LicenseType"], "full", true) == 0)
                                                    {
                                                        // Full and suite both give a StdEditionLicence, but
                                                        // only after the fingerprint matches.
                                                        return new StdEditionLicence(mySignLicense["Name"],
                                                                mySignLicense["Email"],
                                                                mySignLicense["Key"],
                                                                mySignLicense["FingerPrint"],
                                                                DateTime.Parse(mySignLicense["Expires"]),
                                                                mySignLicense["LicenseType"]);
                                                    }

                                                    if (String.Compare(mySignLicense["LicenseType"], "suite", true) == 0)
                                                    {
                                                        return new StdEditionLicence(mySignLicense["Name"],
                                                                mySignLicense["Email"],
                                                                mySignLicense["Key"],
                                                                mySignLicense["FingerPrint"],
                                                                DateTime.Parse(mySignLicense["Expires"]),
                                                                mySignLicense["LicenseType"]);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {

                            }


                        }
                    }
                }

                // This is reached when no candidate produced a licence. The throw is caught just
                // below, so allowExceptions alone decides what the caller sees.
                throw new Exception("Invalid license for " + type.ToString());

            }
            catch (Exception ex)
            {
                // The rethrown exception carries the original error as its inner exception, so the
                // real cause stays visible.
                if (allowExceptions)
                    throw new Exception(String.Format("Class {0} does not have a valid licence", type.ToString()), ex);
            }

            // A null result means no valid licence was found and exceptions were not allowed.
            return null;
        }
    }
}
