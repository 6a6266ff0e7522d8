using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml;

using SeriousBit.Licensing;
using Belverel.DataSync;

namespace Belverel.Licensing
{
	/// <summary>
	/// Resolves a license from a key file first and falls back to a trial. It returns null when
	/// neither is available.
	/// </summary>
	[DebuggerStepThrough()]
	class MyLicenseProvider : LicenseProvider
	{
        private Guid APP_ID = new Guid("{67ed7382-16ae-41ff-8b62-5b5465d40520}");
        private const int TRIAL_DAYS = 15;
        private const string PUBLIC_KEY = "WEUETQVWTCJ48VUCUC69A5XEB29J69XUZBYSX7DHUN3Z952";

        public static int TrialDays { get { return TRIAL_DAYS; } }

		/// <summary>
		/// The arguments are ignored. A null result here is what makes LicenseManager.Validate
		/// throw.
		/// </summary>
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
		    var lic = TryGetLicense();

			if (lic == null)
			{
                lic = TryGetTrialLicense();
			}

		    return lic;
		}

        // tries to create a license
        private License TryGetLicense()
        {
            var mgr = new SerialsManager("John Sample", "YOUR-SERIALS-MANAGER-KEY");
            mgr.PublicKey = MyLicenseProvider.PUBLIC_KEY;
            // set black list info (if any)
            mgr.BlackList = ProductInfo.BlackList;

            var searchGroup = new List<string>();

            // Scans the folder the assembly was loaded from.
            var licFilesSource = new DirectoryInfo(Path.GetDirectoryName(GetType().Assembly.Location));

            foreach (FileInfo fi in licFilesSource.GetFiles())
            {
                // add all txt, xml or lic files to search group
                string ext = fi.Extension;
                // The first file that holds a valid, unexpired key wins. GetFiles order is not
                // guaranteed, and the preferred file is tried last.
                if (ext.Equals(".txt", StringComparison.OrdinalIgnoreCase)
                    || ext.Equals(".xml", StringComparison.OrdinalIgnoreCase)
                    || ext.Equals(".lic", StringComparison.OrdinalIgnoreCase))
                    searchGroup.Add(fi.FullName);
            }

            // add also the default license file, in case therer are more than one file available
            searchGroup.Add(PreferredLicenseFileName);

            foreach (string fileName in searchGroup)
            {
                // Missing files are skipped. This matters for the preferred license file, which is
                // added whether or not it exists.
                if (!File.Exists(fileName)) continue;

                // Any load or parse error is swallowed, so an unrelated or malformed .txt or .xml
                // file is simply passed over.
                try
                {
                    var doc = new XmlDocument();
                    doc.Load(fileName);

                    var keyNode = doc.SelectSingleNode("License/Key");
                    if (keyNode == null) 
                        continue;

                    var key = keyNode.InnerText;
                    if (!mgr.IsValid(key)) 
                        continue;

                    // if the key has an expiration date, it is a time-limited licence
                    if (mgr.HasExpirationDate(key))
                    {
                        var expireDate = mgr.GetExpirationDate(key);
                        // An expired key does not end the search; the next file is tried.
                        if (expireDate <= DateTime.Now) 
                            continue;

                        // create standard (per-computer) licence
                        return new StdEditionLicense(key, expireDate, expireDate, 1);
                    }

                    // the license expected in the "standard variant" license info format
                    // 070407 - release day -  number of allowed computers (2)
                    var info = mgr.GetInfo(key);
                    // The info text needs at least seven characters: six yyMMdd digits plus at
                    // least one for the computer count.
                    if (info == null || info.Length < 7) 
                        continue;

                    // parse release day
                    var releaseDay = DateTime.ParseExact(info.Substring(0, 6), "yyMMdd", System.Globalization.CultureInfo.InvariantCulture);

                    // Keys dated before the product's release day are rejected.
                    if (releaseDay < ProductInfo.RELEASE_DAY) 
                        continue;

                    // try to parse maximum computers
                    // if the user manually removes this number from the end of the string
                    // an attempt to parse will fail and we can still continue successfully
                    int maximumComputers;
                    return int.TryParse(info.Substring(6), out maximumComputers) ? 
                        new StdEditionLicense(key, DateTime.MaxValue, releaseDay, maximumComputers) : 
                        new StdEditionLicense(key, DateTime.MaxValue, releaseDay, 1);
                }
                catch
                {
                }
            }
            // failed, no licence found
            return null;
        }

        // returns a trial lic if allowed
        private License TryGetTrialLicense()
        {
            // create the protection object
            var tb = new TimeBomb(TRIAL_DAYS, APP_ID);
            tb.Update();

            // Returns null once the trial is over, which leaves GetLicense without a license.
            return tb.IsTrialActive ? new TrialLicense(tb.EndDate) : null;
        }

        // validates key and creates a licence file
        public bool TryInstallKey(string key)
        {
            // create the key manager
            var mgr = new SerialsManager("John Sample", "YOUR-SERIALS-MANAGER-KEY");
            mgr.PublicKey = MyLicenseProvider.PUBLIC_KEY;
            // set black list info (if any)
            mgr.BlackList = ProductInfo.BlackList;
            // validate

            if (!mgr.IsValid(key)) 
                return false;

            // write the license document
            using (var writer = File.CreateText(PreferredLicenseFileName))
                writer.Write(string.Format("<License><Key>{0}</Key></License>", key));

            // Only a key that passes IsValid is written, and File.CreateText overwrites any
            // existing preferred file. Expiry and release day are checked only later, when
            // TryGetLicense reads the file.
            return true;
        }

        public string CommonApplicationDirectory
        {
            get
            {
                // Reading this property creates the shared folder under CommonApplicationData if
                // it is missing, so PreferredLicenseFileName does the same.
                var appDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Belverel\\DataSyncStudio30");
                if (!Directory.Exists(appDataDir))
                    Directory.CreateDirectory(appDataDir);
                return appDataDir;
            }
        }

        public string PreferredLicenseFileName
        {
            get { return Path.Combine(CommonApplicationDirectory, "Belverel.DataSync.Studio.lic"); }
        }
	}
}
