/*
 * Expands a semicolon-separated list of patterns into FileListItem entries. Each part that parses
 * as a non-file URI is kept as a web entry without any check. Anything else, including paths that
 * parse as file URIs, is matched against the file system as a directory plus a file-name mask,
 * optionally through all subdirectories. The constructor can throw when nothing matched.
 */
using System.Collections.Generic;
using System.IO;

namespace Belverel.DataSync
{
    public class FileList
    {
        List<FileListItem> _files;
        string _searchPattern;
        bool _recurseDirectories;
        
        public FileList(string searchPattern, bool recurseDirectories, bool throwIfEmpty)
        {
            Files = new List<FileListItem>();

            SearchPattern = searchPattern;

            RecurseDirectories = recurseDirectories;

            if (!string.IsNullOrEmpty(searchPattern))
            {
                // An empty part, as in a;;b, fails URI parsing and then does nothing in
                // BuildFileList. Entries from overlapping patterns are not de-duplicated.
                var patterns = searchPattern.Split(';');

                foreach (string f in patterns)
                {
                    try
                    {
                        // Relative paths and plain masks throw UriFormatException here and fall
                        // through to the file-system branch.
                        var url = new System.Uri(f);

                        if (url.IsFile)
                        {
                            //Could be a UNC
                            BuildFileList(f, recurseDirectories);
                        }
                        else
                        {
                            Files.Add(new FileListItem() { IsWeb = true, FullName = url.AbsoluteUri });
                        }
                    }
                    catch (System.UriFormatException)
                    {
                        BuildFileList(f, recurseDirectories);
                    }
                }
            }

            // This check runs only after all parts are processed, so the exception reports the
            // whole pattern string. Web entries count toward the total.
            if (throwIfEmpty)
            {
                if (Files.Count == 0)
                {
                     throw new FileNotFoundException(string.Format("Couldn't find file matching search pattern: '{0}' ",
                        searchPattern));
                }
            }
        }

        public List<FileListItem> Files
        {
            get { return _files; }
            private set { _files = value; }
        }

        public string SearchPattern
        {
            get { return this._searchPattern; }
            private set { _searchPattern = value; }
        }

        public bool RecurseDirectories
        {
            get { return _recurseDirectories; }
            set { _recurseDirectories = value; }
        }

        /// <summary>
        /// For example, data\*.csv searches the data folder for *.csv and, when recursing, repeats
        /// the search as data\sub\*.csv for each subfolder sub. A pattern with no folder part uses
        /// the current directory. A folder that does not exist makes GetFiles throw
        /// DirectoryNotFoundException, which the constructor does not catch.
        /// </summary>
        private void BuildFileList(string searchPattern, bool recurseDirectories)
        {
            if (!string.IsNullOrEmpty(searchPattern))
            {
                var directoryPath = Path.GetDirectoryName(searchPattern);

                if (string.IsNullOrEmpty(directoryPath))
                {
                    directoryPath = System.Environment.CurrentDirectory;
                }

                var fileName = Path.GetFileName(searchPattern);

                if (!string.IsNullOrWhiteSpace(directoryPath))
                {
                    var di = new DirectoryInfo(directoryPath);

                    foreach (var currentFile in di.GetFiles(fileName))
                    {
                        Files.Add(new FileListItem() { IsFile = true, FullName = currentFile.FullName, DirectoryName = currentFile.DirectoryName, FileName = currentFile.Name });
                    }

                    if (recurseDirectories)
                    {
                        foreach (var directory in di.GetDirectories())
                        {
                            BuildFileList(Path.Combine(directoryPath, directory.Name, fileName), recurseDirectories);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// One matched entry. File entries fill all three path properties, while web entries set only
    /// IsWeb and FullName, which holds the absolute URI.
    /// </summary>
    public class FileListItem
    {
        private bool _isFile;
        private bool _isWeb;
        private string _fullname;
        private string _directoryName;
        private string _fileName;

        public FileListItem()
        {
            
        }

        public bool IsFile
        {
            get { return _isFile; }
            set { _isFile = value; }
        }

        public bool IsWeb
        {
            get { return _isWeb; }
            set { _isWeb = value; }
        }

        public string FullName
        {
            get { return _fullname; }
            set { _fullname = value; }
        }

        public string DirectoryName
        {
            get { return _directoryName; }
            set { _directoryName = value; }
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
    }
}
