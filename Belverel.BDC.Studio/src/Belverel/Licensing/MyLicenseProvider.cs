using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;

using SeriousBit.Licensing;
using Belverel.BDC.Studio;

namespace Belverel.Licensing
{
    /// <summary>
    /// Grants a StdEditionLicense for a valid serial found in a licence file (the files beside the
    /// program and the preferred licence file), else a TrialLicense while the trial runs, else
    /// nothing. Serials and the trial are checked by SeriousBit.Licensing.
    /// </summary>
    class MyLicenseProvider : LicenseProvider
    {
        private const int TRIAL_DAYS = 15;

        public static int TrialDays { get { return TRIAL_DAYS; } }

        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            License lic = TryGetLicense();

            if (lic == null)
            {
                lic = TryGetTrialLicense();
            }

            if (lic == null && allowExceptions)
            {
                throw new LicenseException(type, instance, "No valid licence was found.");
            }

            return lic;
        }

        private static SerialsManager CreateSerialsManager()
        {
            return new SerialsManager(Global.Instance.ApplicationName, string.Empty);
        }

        private License TryGetLicense()
        {
            SerialsManager mgr = CreateSerialsManager();

            List<string> searchGroup = new List<string>();

            DirectoryInfo licFilesSource = new DirectoryInfo(Global.Instance.ApplicationDirectory);

            foreach (FileInfo fi in licFilesSource.GetFiles())
            {
                string ext = fi.Extension;
                if (ext.Equals(".txt", StringComparison.OrdinalIgnoreCase)
                    || ext.Equals(".xml", StringComparison.OrdinalIgnoreCase)
                    || ext.Equals(".lic", StringComparison.OrdinalIgnoreCase))
                    searchGroup.Add(fi.FullName);
            }

            searchGroup.Add(Global.Instance.PreferredLicenseFileName);

            foreach (string fileName in searchGroup)
            {
                if (!File.Exists(fileName)) continue;

                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(fileName);

                    XmlNode keyNode = doc.SelectSingleNode("License/Key");
                    if (keyNode == null)
                        continue;

                    string key = keyNode.InnerText;
                    if (!mgr.IsValid(key))
                        continue;

                    if (mgr.HasExpirationDate(key))
                    {
                        DateTime expireDate = mgr.GetExpirationDate(key);
                        if (expireDate <= DateTime.Now)
                            continue;

                        return new StdEditionLicense(key, expireDate);
                    }

                    return new StdEditionLicense(key, DateTime.MaxValue);
                }
                catch
                {
                }
            }

            return null;
        }

        private License TryGetTrialLicense()
        {
            TimeBomb tb = new TimeBomb(TRIAL_DAYS, Global.Instance.APP_ID);
            tb.Update();

            return tb.IsTrialActive ? new TrialLicense(tb.EndDate) : null;
        }

        /// <summary>
        /// Validates a serial and, when valid, writes it to the preferred licence file.
        /// </summary>
        public bool TryInstallKey(string key)
        {
            SerialsManager mgr = CreateSerialsManager();

            if (!mgr.IsValid(key))
                return false;

            using (StreamWriter writer = File.CreateText(Global.Instance.PreferredLicenseFileName))
            {
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement("License");
                XmlElement keyElement = doc.CreateElement("Key");
                keyElement.InnerText = key;
                root.AppendChild(keyElement);
                doc.AppendChild(root);
                writer.Write(doc.OuterXml);
            }

            return true;
        }
    }
}
