/*
 * Keeps a recent-files list in a text file that holds one path per line, and watches the file's
 * directory so that a change to that file reloads the list and reports it through the callback.
 * Add and remove hold a lock shared by every instance while they read the current lines, drop
 * blanks, duplicates and paths that no longer exist, then truncate the file and write it back. The
 * constructor creates a missing file and reloads once, so the callback runs before construction
 * ends whenever the file is readable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// The program's RecentFileManager (joined from the other version's RecentFileList). Mirrors a recent-files text file, one path per line, and reports the list through onChanged when
/// it is reloaded.
/// </summary>
internal sealed class RecentFileManager : IDisposable
{
    /// <summary>
    /// Watches the whole directory; OnWatcherChanged narrows events to this one file. Dispose
    /// clears it.
    /// </summary>
    private FileSystemWatcher watcher;
    private string filePath;
    /// <summary>
    /// May be null, in which case Reload reads the file but reports nothing.
    /// </summary>
    private readonly Action<IList<string>> onChanged;

    public RecentFileManager(string path, Action<IList<string>> onChanged)
    {
        this.SetFilePath(path);
        this.onChanged = onChanged;
        if (!System.IO.File.Exists(path))
        {
            this.EnsureFileExists();
        }

        // The directory is watched rather than the file itself, so the handler must compare full
        // paths.
        this.watcher = new FileSystemWatcher(Path.GetDirectoryName(this.GetFilePath()))
        {
            EnableRaisingEvents = true
        };
        this.watcher.Changed += new FileSystemEventHandler(this.OnWatcherChanged);
        this.Reload();
    }

    /// <summary>
    /// Static, so the lock serialises file access across all instances, even ones holding different
    /// paths.
    /// </summary>
    private static readonly object syncRoot = new object();

    private string GetFilePath()
    {
        return this.filePath;
    }

    private void SetFilePath(string path)
    {
        this.filePath = path;
    }

    private void OnWatcherChanged(object sender, FileSystemEventArgs e)
    {
        // Changes to other files in the directory are ignored, and the path match ignores case.
        if (e.ChangeType == WatcherChangeTypes.Changed && e.FullPath.Equals(this.GetFilePath(), StringComparison.OrdinalIgnoreCase))
        {
            this.Reload();
        }
    }

    /// <summary>
    /// Rewrites the file without path. The read pass skips exact matches, and the write pass also
    /// drops case variants. Example: with lines C:\A.dsp and C:\b.dsp, removing C:\a.dsp keeps
    /// C:\A.dsp when reading, then drops it when writing, leaving only C:\b.dsp.
    /// </summary>
    public void RemoveProjectFile(string path)
    {
        lock (RecentFileManager.syncRoot)
        {
            List<string> entries = new List<string>();
            try
            {
                using (StreamReader streamReader = new StreamReader(new FileStream(this.GetFilePath(), FileMode.Open, FileAccess.Read)))
                {
                    string line;
                    for (line = string.Empty; (line = streamReader.ReadLine()) != null;)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(line))
                            {
                                // Earlier copies that match ignoring case are removed before the
                                // line is added, so a repeated path moves to the position of its
                                // last occurrence: A, B, a becomes B, a.
                                while (entries.Exists((string entry) => entry.Equals(line, StringComparison.OrdinalIgnoreCase)))
                                {
                                    entries.RemoveAll((string entry) => entry.Equals(line, StringComparison.OrdinalIgnoreCase));
                                }

                                if (!line.Equals(path) && System.IO.File.Exists(line))
                                {
                                    entries.Add(line);
                                }
                            }
                        }
                        catch (ArgumentException)
                        {
                            // Ignore bad paths.
                        }
                    }
                }
            }
            catch (IOException)
            {
            }

            // If the read threw, entries is empty and a successful truncate leaves the file empty.
            // A missing file makes both opens throw IOException, so nothing is written.
            try
            {
                using (StreamWriter streamWriter = new StreamWriter(new FileStream(this.GetFilePath(), FileMode.Truncate, FileAccess.Write, FileShare.Read)))
                {
                    // Only the first twenty collected entries are kept, in file order.
                    foreach (string text in entries.Take(20))
                    {
                        if (string.Compare(text, path, StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            streamWriter.WriteLine(text);
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// Rewrites the file with path as the first line, followed by up to twenty earlier entries, so
    /// it can hold twenty-one lines. Example: adding C:\c.dsp to a file of C:\a.dsp and C:\c.dsp
    /// gives C:\c.dsp then C:\a.dsp, because the old copy is skipped while reading.
    /// </summary>
    public void AddProjectFile(string path)
    {
        lock (RecentFileManager.syncRoot)
        {
            List<string> entries = new List<string>();
            try
            {
                using (StreamReader streamReader = new StreamReader(new FileStream(this.GetFilePath(), FileMode.Open, FileAccess.Read)))
                {
                    string line;
                    for (line = string.Empty; (line = streamReader.ReadLine()) != null;)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(line))
                            {
                                // Unlike RemoveProjectFile, duplicates here are matched
                                // case-sensitively, so paths differing only in case both survive.
                                while (entries.Exists((string entry) => entry.Equals(line)))
                                {
                                    // Remove deletes one exact match per pass, so the loop repeats
                                    // until no copy remains.
                                    entries.Remove(line);
                                }

                                // The new path is skipped here because it is written first below.
                                // A copy that differs only in case is kept.
                                if (!line.Equals(path) && System.IO.File.Exists(line))
                                {
                                    entries.Add(line);
                                }
                            }
                        }
                        catch (ArgumentException)
                        {
                            // Ignore bad paths.
                        }
                    }
                }
            }
            catch (IOException)
            {
            }

            try
            {
                using (StreamWriter streamWriter = new StreamWriter(new FileStream(this.GetFilePath(), FileMode.Truncate, FileAccess.Write, FileShare.Read)))
                {
                    // Written even when the file at path does not exist, unlike the entries that
                    // follow it.
                    streamWriter.WriteLine(path);
                    foreach (string value in entries.Take(20))
                    {
                        streamWriter.WriteLine(value);
                    }
                }
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// Creates an empty file if none exists. An IOException, such as one for a missing directory,
    /// is swallowed and the file stays absent.
    /// </summary>
    public void EnsureFileExists()
    {
        lock (RecentFileManager.syncRoot)
        {
            try
            {
                if (!System.IO.File.Exists(this.GetFilePath()))
                {
                    System.IO.File.CreateText(this.GetFilePath()).Dispose();
                }
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// Builds a de-duplicated list of existing paths and hands it to onChanged while the static
    /// lock is still held. It never writes the file and does not cap the list at twenty. When the
    /// watcher triggers it, the callback runs on the watcher's event thread.
    /// </summary>
    public void Reload()
    {
        lock (RecentFileManager.syncRoot)
        {
            List<string> entries = new List<string>();
            try
            {
                using (StreamReader streamReader = new StreamReader(new FileStream(this.GetFilePath(), FileMode.Open, FileAccess.Read)))
                {
                    string line;
                    for (line = string.Empty; (line = streamReader.ReadLine()) != null;)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(line) && System.IO.File.Exists(line))
                            {
                                // A repeated path takes the place of its last occurrence: A, B, A
                                // yields B, A.
                                while (entries.Exists((string entry) => entry.Equals(line)))
                                {
                                    entries.Remove(line);
                                }

                                entries.Add(line);
                            }
                        }
                        catch (ArgumentException)
                        {
                            // Ignore bad paths.
                        }
                    }
                }

                // Reached only after the whole file is read, because an IOException skips the
                // callback.
                if (this.onChanged != null)
                {
                    this.onChanged(entries);
                }
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// Releases the watcher and nulls the field, so a second call does nothing. Add and remove
    /// still work on the file afterwards.
    /// </summary>
    public void Dispose()
    {
        if (this.watcher != null)
        {
            this.watcher.Dispose();
            this.watcher = null;
        }
    }
}
