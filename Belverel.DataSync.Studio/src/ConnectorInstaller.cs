/*
 * Installs a connector package that the user picks. It fetches a remote list of name and URL
 * pairs, shows them in a picker, copies or downloads the chosen archive into the connector folder,
 * and extracts it there. ExecuteAsync drives these steps and uses the other methods. If the list
 * cannot be fetched, the picker opens empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Studio.Actions;

internal sealed class ConnectorInstaller : ActionBase
{
    public ConnectorInstaller()
    {
    }

    public override async System.Threading.Tasks.Task<ActionResult2> ExecuteAsync(IUIContext context)
    {
        var fileList = await GetPluginsList();

        using (var frmSelectPluginDownload = new UrlPickerForm(fileList))
        {
            if (frmSelectPluginDownload.ShowDialog(context.MainForm) == DialogResult.OK)
            {
                if (Uri.TryCreate(frmSelectPluginDownload.GetUrl(), UriKind.Absolute, out Uri uri))
                {
                    // The archive keeps the file name from the URI path, so a URL ending in
                    // /pkg.zip is saved as pkg.zip in the connector folder, replacing any earlier
                    // copy.
                    var zipFilePath = Path.Combine(ProductInfo.ConnectorPath,
                        Path.GetFileName(uri.LocalPath));

                    // Local file URIs are copied, and any other absolute URI is downloaded.
                    if (uri.IsFile)
                    {
                        File.Copy(uri.LocalPath, zipFilePath, true);
                    }
                    else
                    {
                        await DownloadFileAsync(uri.AbsoluteUri, zipFilePath);
                    }

                    // Only an IOException turns into a false result here; any other extraction
                    // error leaves this action as an exception.
                    if (ExtractZipFile(zipFilePath))
                    {
                        MessageBox.Show(context.MainForm, "Successfully installed package.", Resources2.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return ActionResult2.Successful;
                    }

                    MessageBox.Show(context.MainForm, "Install package failed.", Resources2.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return ActionResult2.Successful;
                }
            }
        }

        // Reached when the dialog closes without OK or the returned text is not an absolute URI.
        return ActionResult2.Cancelled;
    }
    private async System.Threading.Tasks.Task DownloadFileAsync(string uri, string path)
    {
        using (var memClient = new HttpClient())
        using (var response = await memClient.GetAsync(uri))
        {
            // A non-success status throws here, before the target file is created.
            response.EnsureSuccessStatusCode();

            using (var contentStream = await response.Content.ReadAsStreamAsync())
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                await contentStream.CopyToAsync(stream);
            }
        }
    }

    private bool ExtractZipFile(string zipFile)
    {
        try
        {
            // The folder name is the archive name without its extension, so pkg.zip gives pkg.
            var connectorName = Path.GetFileNameWithoutExtension(zipFile);

            var destination = Path.Combine(ProductInfo.ConnectorPath, connectorName);

            if (Directory.Exists(destination))
            {
                // An existing install is moved aside to an Upgrading_ folder, and any earlier
                // folder of that name is deleted first.
                var backup = Path.Combine(ProductInfo.ConnectorPath, "Upgrading_" + connectorName);
                if (Directory.Exists(backup))
                {
                    Directory.Delete(backup, true);
                }
                Directory.Move(destination, backup);
            }

            // Extraction targets the connector root, so the paths stored inside the archive decide
            // which folders appear.
            ZipFile.ExtractToDirectory(zipFile, ProductInfo.ConnectorPath);
            return true;
        }
        catch (IOException)
        {
        }
        return false;
    }

    private async System.Threading.Tasks.Task<List<Tuple<string, string>>> GetPluginsList()
    {
        var serverFiles = new List<Tuple<string, string>>();

        try
        {
            using (var httpClient = new HttpClient())
            using (var response = await httpClient.GetAsync("http://www.connectors.example/downloads/plugins/plugin_list.txt"))
            {
                // A non-success status returns an empty list without throwing.
                if (response.IsSuccessStatusCode)
                {
                    using (var reader = new StringReader(await response.Content.ReadAsStringAsync()))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // Each line is split on the pipe character into one pair for the
                            // picker.
                            var parts = new DelimitedSettings(line, '|');
                            serverFiles.Add(new Tuple<string, string>(parts.GetFirstPart(), parts.GetSecondPart()));
                        }
                    }
                }
            }

        }
        catch (System.Net.WebException)
        {
            // The list cannot be fetched; carry on with an empty one.
        }
        catch (HttpRequestException)
        {
        }

        return serverFiles;
    }
}
