/*
 * Installs a data connector packaged as a zip archive. A list of offered connectors is fetched and
 * passed to the picker dialog. The chosen address is used directly when it is a local file;
 * otherwise it is first downloaded into the temp folder. Either way it is then unpacked into the
 * connector folder, after any existing connector folder of the same name has been moved aside as a
 * backup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Windows.Forms;
using Belverel.DataSync.Studio.Properties;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionFileInstallDataConnector : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            using (FInstallDataConnector fInstallDataConnector = new FInstallDataConnector(this.GetConnectorList()))
            {
                // Cancelling, or an address that is not a valid absolute URI, reports Failure with
                // no message.
                if (fInstallDataConnector.ShowDialog(state.MainForm) == DialogResult.OK && Uri.TryCreate(fInstallDataConnector.ConnectorURL, UriKind.Absolute, out Uri result))
                {
                    if (result.IsFile)
                    {
                        this.InstallConnector(result.LocalPath);
                    } 
                    else
                    {
                        // The download keeps the last segment of the URL path as its name, e.g. a
                        // path ending /connectors/Foo.zip becomes Foo.zip in the temp folder.
                        // InstallConnector then names the connector folder after that file.
                        string downloadPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(result.LocalPath));
                        bool deleteDownload = false;

                        try
                        {
                            new WebClient().DownloadFile(result.AbsoluteUri, downloadPath);
                            this.InstallConnector(downloadPath);
                        }
                        finally
                        {
                            if (deleteDownload && File.Exists(downloadPath))
                            {
                                File.Delete(downloadPath);
                            }
                        }
                    }
                    
                    MessageBox.Show(state.MainForm, "Connector installed successfully. Please re-start Data Synchronisation Studio for changes to take effect.", Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return UIActionResult.Success;
                }
            }

            return UIActionResult.Failure;
        }

        /// <summary>
        /// For Foo.zip the target folder is ConnectorPath\Foo. An existing folder there is renamed
        /// to ConnectorPath\__Foo, replacing any older backup, so only one previous version is
        /// kept.
        /// </summary>
        private void InstallConnector(string path)
        {
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
            string connectorPath = Path.Combine(ProductInfo.ConnectorPath, fileNameWithoutExtension);

            if (Directory.Exists(connectorPath))
            {
                string backupPath = Path.Combine(ProductInfo.ConnectorPath, "__" + fileNameWithoutExtension);

                if (Directory.Exists(backupPath))
                {
                    Directory.Delete(backupPath, true);
                }

                Directory.Move(connectorPath, backupPath);
            }
            
            // Entries are extracted relative to the connector root, not to the folder computed
            // above. The backup therefore only clears the way when the archive's contents sit
            // under a folder named like the archive.
            ZipFile.ExtractToDirectory(path, ProductInfo.ConnectorPath);
        }

        /// <summary>
        /// A WebException while fetching yields an empty list, so the dialog still opens; other
        /// exceptions propagate.
        /// </summary>
        private List<Tuple<string, string>> GetConnectorList()
        {
            List<Tuple<string, string>> list = new List<Tuple<string, string>>();
            HttpWebRequestHelper webRequestHelper = new HttpWebRequestHelper();

            try
            {
                using (StringReader stringReader = new StringReader(webRequestHelper.GetRequestAsString(Global.Instance.ApplicationSettings.ConnectorListUrl)))
                {
                    string line;

                    while ((line = stringReader.ReadLine()) != null)
                    {
                        // Each line is handed to StringSplit with '|', and its Value1 and Value2
                        // become one pair.
                        StringSplit stringSplit = new StringSplit(line, '|');
                        list.Add(new Tuple<string, string>(stringSplit.Value1, stringSplit.Value2));
                    }
                }
            }
            catch (WebException)
            {
            }

            return list;
        }
    }
}
