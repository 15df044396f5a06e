/*
 * Watches one file path and raises a Changed event when that file, or the folder holding it,
 * changes, alongside small immutable value holders. CustomTitleFileWatcher derives the file's
 * folder and that folder's parent from the path. Start places two FileSystemWatcher instances on
 * the parent: one filtered to the file name for changes, creations, deletions and renames, and one
 * unfiltered for renames, so a rename of the containing folder is seen too. Both feed handlers
 * that compare full paths case-insensitively before raising Changed. Stop tears the watchers down,
 * and Start calls it first, so Start can be repeated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Finkit.ManicTime.Shared.Logging;
using JumpList.Automatic;

/// <summary>
/// Read-only two-value holder with value equality: two pairs are equal when both components are
/// equal under their types' default comparers.
/// </summary>
internal sealed class Pair<TFirst, TSecond>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TFirst first;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TSecond second;

    public TFirst First
    {
        get
        {
            return this.first;
        }
    }

    public TSecond Second
    {
        get
        {
            return this.second;
        }
    }

    [DebuggerHidden]
    public Pair(TFirst first, TSecond second)
    {
        this.first = first;
        this.second = second;
    }

    [DebuggerHidden]
    public override bool Equals(object obj)
    {
        // The as cast yields null when obj is null or of another type, so the null check below
        // returns false for those.
        Pair<TFirst, TSecond> other = obj as Pair<TFirst, TSecond>;
        // No == overload is declared, so this is a reference comparison: the same instance is
        // equal without comparing components.
        if (this == other)
        {
            return true;
        }
        return other != null
            && EqualityComparer<TFirst>.Default.Equals(this.first, other.first)
            && EqualityComparer<TSecond>.Default.Equals(this.second, other.second);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Hashes both components, so pairs that Equals treats as equal hash alike and can serve as
        // dictionary keys.
        return HashCode.Combine(this.first, this.second);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        string format = n.eu(21204);
        object[] values = new object[2];
        // The null-conditional call keeps a null component from throwing; string.Format renders a
        // null argument as empty text.
        values[0] = this.first?.ToString();
        values[1] = this.second?.ToString();
        return string.Format((IFormatProvider) null, format, values);
    }
}

/// <summary>
/// Four-value counterpart of Pair, with the same equality, hashing and formatting rules applied to
/// all four components.
/// </summary>
internal sealed class Quadruple<TFirst, TSecond, TThird, TFourth>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TFirst first;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TSecond second;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TThird third;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TFourth fourth;

    public TFirst First
    {
        get
        {
            return this.first;
        }
    }

    public TSecond Second
    {
        get
        {
            return this.second;
        }
    }

    public TThird Third
    {
        get
        {
            return this.third;
        }
    }

    public TFourth Fourth
    {
        get
        {
            return this.fourth;
        }
    }

    [DebuggerHidden]
    public Quadruple(TFirst first, TSecond second, TThird third, TFourth fourth)
    {
        this.first = first;
        this.second = second;
        this.third = third;
        this.fourth = fourth;
    }

    [DebuggerHidden]
    public override bool Equals(object obj)
    {
        Quadruple<TFirst, TSecond, TThird, TFourth> other = obj as Quadruple<TFirst, TSecond, TThird, TFourth>;
        if (this == other)
        {
            return true;
        }
        return other != null
            && EqualityComparer<TFirst>.Default.Equals(this.first, other.first)
            && EqualityComparer<TSecond>.Default.Equals(this.second, other.second)
            && EqualityComparer<TThird>.Default.Equals(this.third, other.third)
            && EqualityComparer<TFourth>.Default.Equals(this.fourth, other.fourth);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        return HashCode.Combine(this.first, this.second, this.third, this.fourth);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        string format = n.eu(21035);
        object[] values = new object[4];
        values[0] = this.first?.ToString();
        values[1] = this.second?.ToString();
        values[2] = this.third?.ToString();
        values[3] = this.fourth?.ToString();
        return string.Format((IFormatProvider) null, format, values);
    }
}

namespace Plugins.CustomTitle
{
    /// <summary>
    /// Immutable pairing of an AutomaticDestination with a DateTime, both fixed at construction.
    /// </summary>
    public class AutomaticDestinationWithTimestamp
    {
        private readonly AutomaticDestination automaticDestination;

        private readonly System.DateTime timestamp;

        public AutomaticDestination AutomaticDestination
        {
            get
            {
                return this.automaticDestination;
            }
        }

        public System.DateTime Timestamp
        {
            get
            {
                return this.timestamp;
            }
        }

        public AutomaticDestinationWithTimestamp(AutomaticDestination automaticDestination, System.DateTime timestamp)
        {
            this.automaticDestination = automaticDestination;
            this.timestamp = timestamp;
        }
    }

    public class CustomTitleFileWatcher
    {
        /// <summary>
        /// Guards the two watcher fields across Start, Stop and OnFileSystemChanged, which can run
        /// on different threads since watcher events arrive on thread-pool threads.
        /// </summary>
        private readonly object syncRoot = new object();

        private System.IO.FileSystemWatcher fileWatcher;

        private System.IO.FileSystemWatcher directoryWatcher;

        private readonly string filePath;

        private readonly string fileName;

        private readonly string directoryPath;

        private readonly string parentDirectoryPath;

        public event System.EventHandler Changed = delegate { };

        /// <summary>
        /// For a path such as C:\a\b\title.txt this gives directoryPath C:\a\b, parentDirectoryPath
        /// C:\a and fileName title.txt.
        /// </summary>
        public CustomTitleFileWatcher(string path)
        {
            this.filePath = path;
            this.directoryPath = System.IO.Path.GetDirectoryName(path);
            this.parentDirectoryPath = System.IO.Path.GetDirectoryName(this.directoryPath);
            this.fileName = System.IO.Path.GetFileName(path);
        }

        public void Start()
        {
            lock (this.syncRoot)
            {
                try
                {
                    // Disposes any watchers from an earlier Start so they stop raising events; the
                    // lock is reentrant, so Stop taking it again on this thread does not block.
                    this.Stop();

                    // Watching from the parent with IncludeSubdirectories keeps the watcher alive
                    // if the file's own folder is deleted, recreated or renamed, but the name
                    // filter then also matches same-named files in other subfolders, which
                    // OnFileSystemChanged screens out.
                    this.fileWatcher = new System.IO.FileSystemWatcher(this.parentDirectoryPath, this.fileName);
                    this.fileWatcher.IncludeSubdirectories = true;
                    this.fileWatcher.Changed += new System.IO.FileSystemEventHandler(this.OnFileSystemChanged);
                    this.fileWatcher.Created += new System.IO.FileSystemEventHandler(this.OnFileSystemChanged);
                    this.fileWatcher.Deleted += new System.IO.FileSystemEventHandler(this.OnFileSystemChanged);
                    this.fileWatcher.Renamed += new System.IO.RenamedEventHandler(this.OnRenamed);
                    this.fileWatcher.EnableRaisingEvents = true;

                    // Has no filter, so it reports renames of every file and folder under the
                    // parent, the file's folder included; OnRenamed decides which ones matter.
                    this.directoryWatcher = new System.IO.FileSystemWatcher(this.parentDirectoryPath);
                    this.directoryWatcher.IncludeSubdirectories = true;
                    this.directoryWatcher.Renamed += new System.IO.RenamedEventHandler(this.OnRenamed);
                    this.directoryWatcher.EnableRaisingEvents = true;
                }
                catch (System.Exception exception)
                {
                    // The exception is logged and not rethrown; a watcher created before the
                    // failure stays in place.
                    ApplicationLog.WriteError(exception);
                }
            }
        }

        public void Stop()
        {
            lock (this.syncRoot)
            {
                if (this.fileWatcher != null)
                {
                    // Events are switched off before the handlers are detached and the watcher
                    // disposed; setting the field to null is what OnFileSystemChanged reads as
                    // stopped.
                    this.fileWatcher.EnableRaisingEvents = false;
                    this.fileWatcher.Changed -= new System.IO.FileSystemEventHandler(this.OnFileSystemChanged);
                    this.fileWatcher.Created -= new System.IO.FileSystemEventHandler(this.OnFileSystemChanged);
                    this.fileWatcher.Deleted -= new System.IO.FileSystemEventHandler(this.OnFileSystemChanged);
                    this.fileWatcher.Renamed -= new System.IO.RenamedEventHandler(this.OnRenamed);
                    this.fileWatcher.Dispose();
                    this.fileWatcher = null;
                }

                if (this.directoryWatcher != null)
                {
                    this.directoryWatcher.EnableRaisingEvents = false;
                    this.directoryWatcher.Renamed -= new System.IO.RenamedEventHandler(this.OnRenamed);
                    this.directoryWatcher.Dispose();
                    this.directoryWatcher = null;
                }
            }
        }

        private void OnFileSystemChanged(object sender, System.IO.FileSystemEventArgs e)
        {
            lock (this.syncRoot)
            {
                // The null check drops events that arrive after Stop, and the full-path check
                // rejects same-named files elsewhere, such as C:\a\other\title.txt.
                if (this.fileWatcher != null
                    && string.Compare(e.FullPath, this.filePath, System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    this.OnChanged();
                }
            }
        }

        /// <summary>
        /// Receives renames from both watchers; unlike OnFileSystemChanged it neither takes
        /// syncRoot nor looks at whether watching was stopped.
        /// </summary>
        private void OnRenamed(object sender, System.IO.RenamedEventArgs e)
        {
            // Four cases count as a change: the file's folder was renamed away and the file
            // exists under the new name, another folder was renamed to the file's folder name and
            // holds the file, the file itself was renamed away, or another file was renamed onto
            // it.
            if ((string.Compare(e.OldFullPath, this.directoryPath, System.StringComparison.OrdinalIgnoreCase) == 0
                    && System.IO.File.Exists(System.IO.Path.Combine(e.FullPath, this.fileName)))
                || (string.Compare(e.FullPath, this.directoryPath, System.StringComparison.OrdinalIgnoreCase) == 0
                    && System.IO.File.Exists(System.IO.Path.Combine(e.FullPath, this.fileName)))
                || string.Compare(e.OldFullPath, this.filePath, System.StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(e.FullPath, this.filePath, System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.OnChanged();
            }
        }

        private void OnChanged()
        {
            // Changed starts as an empty delegate, so Invoke never meets null; handlers run on the
            // watcher's callback thread, and when reached from OnFileSystemChanged, while syncRoot
            // is held.
            this.Changed.Invoke(this, System.EventArgs.Empty);
        }
    }
}
