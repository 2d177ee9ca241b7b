/*
 * Walks folder trees on a background thread and reports each project file, or zip holding one,
 * through a callback. ScanAsync takes a new stop signal once the last one has fired, resets the
 * idle flag and starts the thread. Run then walks the caller's existing priority folders first and
 * every ready fixed drive after them, each through ScanRoot. The stop signal is the only signal
 * between threads: Cancel sets it from outside, and IdleExpired sets it once two minutes pass with
 * no new project. _known holds paths the caller already has, so they are skipped. The seen set
 * stops one path being reported twice within a run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace FlOverlay
{
    /// <summary>
    /// Finds every .flp (and project-containing .zip) on the machine.
    ///
    /// Priority folders are walked first, then every ready fixed drive. Each folder tree is
    /// walked depth-first, skipping system/tool folders and junctions, and only files with a
    /// .flp or .zip extension are looked at. Zips only count when they hold a .flp at some
    /// entry. Files already known to the caller are skipped.
    /// </summary>
    public sealed class ProjectScanner
    {
        // import directories (zip downloads, Splice packs, …) go first so those projects
        // show up early instead of behind a whole-drive walk
        public void ScanAsync(IEnumerable<string> priorityRoots, HashSet<string> known,
                              Action<ProjectItem> onFound, Action onDone)
        {
            // A new stop signal once the last one has fired, and a reset idle flag, so the same
            // scanner can be started again after a Cancel or an idle stop while an earlier run
            // that is still stopping stays stopped. The caller's _known set is then read from the
            // scan thread without locking for the whole walk.
            if (_cancel.IsCancellationRequested) _cancel = new CancellationTokenSource();
            var cancel = _cancel;
            StoppedIdle = false;
            _known = known;
            // As a background thread it does not keep the process alive on exit. onFound and
            // onDone run on this thread, not on the caller's.
            var th = new Thread(() => Run(priorityRoots, onFound, onDone, cancel)) { IsBackground = true, Name = "flp-scan" };
            th.Priority = ThreadPriority.BelowNormal;   // never slow the DAW down
            th.Start();
        }

        // A full walk of every drive on every launch is wasteful once everything's indexed,
        // so we stop after 2 minutes with nothing new.
        private static readonly TimeSpan IdleTimeout = TimeSpan.FromMinutes(2);
        private DateTime _lastNew;

        /// <summary>
        /// Becomes true only when IdleExpired ends the scan. It stays false after Cancel or after a
        /// walk that runs out of folders, so onDone can read it to tell those cases apart.
        /// </summary>
        public bool StoppedIdle { get; private set; }

        public void Cancel() { _cancel.Cancel(); }

        /// <summary>
        /// Checked once per directory taken off the stack, so the limit is noticed between folders
        /// and not in the middle of a long file list. Cancelling the run also stops Run from starting
        /// the remaining roots.
        /// </summary>
        private bool IdleExpired(CancellationTokenSource cancel)
        {
            if (DateTime.UtcNow - _lastNew > IdleTimeout) { StoppedIdle = true; cancel.Cancel(); return true; }
            return false;
        }

        CancellationTokenSource _cancel = new CancellationTokenSource();
        HashSet<string> _known;


        // ---------------------------------------------------------------- orchestration

        void Run(IEnumerable<string> priorityRoots, Action<ProjectItem> onFound, Action onDone, CancellationTokenSource cancel)
        {
            // Shared by every root of one run, with case ignored as in Windows paths. A priority
            // folder that also lies on a fixed drive is walked twice, but each file is reported
            // once.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            _lastNew = DateTime.UtcNow;    // start the idle clock when the scan actually runs, not at construction
            try
            {
                var roots = new List<string>();
                if (priorityRoots != null)
                    foreach (var r in priorityRoots)
                        if (!string.IsNullOrEmpty(r) && Directory.Exists(r)) roots.Add(r);
                // Drives are appended after the priority roots, so list order is walk order. A
                // drive that throws while being queried is left out, and the other drives are
                // still scanned.
                foreach (var d in DriveInfo.GetDrives())
                {
                    try { if (d.DriveType == DriveType.Fixed && d.IsReady) roots.Add(d.RootDirectory.FullName); }
                    catch { }
                }

                foreach (var root in roots)
                {
                    if (cancel.IsCancellationRequested) break;
                    ScanRoot(root, seen, onFound, cancel);
                }
            }
            catch { /* never let a scanner crash the app */ }
            finally { onDone?.Invoke(); }
        }

        void ScanRoot(string root, HashSet<string> seen, Action<ProjectItem> onFound, CancellationTokenSource cancel)
        {
            // plain depth-first directory walk, skipping system/tool folders and reparse points
            var stack = new Stack<string>();
            stack.Push(root);
            // The stack makes the walk LIFO: subfolders are pushed in enumeration order, so the
            // last one listed is visited first. A folder's own files are handled before any of its
            // subfolders.
            while (stack.Count > 0 && !cancel.IsCancellationRequested)
            {
                if (IdleExpired(cancel)) break;
                string dir = stack.Pop();

                IEnumerable<string> files = null;
                try { files = Directory.EnumerateFiles(dir); } catch { /* access denied etc */ }
                if (files != null)
                {
                    foreach (var f in files)
                    {
                        if (cancel.IsCancellationRequested) break;
                        string ext = Path.GetExtension(f);
                        bool isFlp = ext.Equals(".flp", StringComparison.OrdinalIgnoreCase);
                        bool isZip = ext.Equals(".zip", StringComparison.OrdinalIgnoreCase);
                        if (!(isFlp || isZip)) continue;
                        // Runs before the zip check so that known zips are not opened again on
                        // every run.
                        if (_known != null && _known.Contains(f)) continue;   // already cached & unchanged
                        if (isZip && !ZipContainsFlp(f)) continue;
                        // Comes after ZipContainsFlp, so a zip reached from two roots is opened
                        // twice but reported only once.
                        if (!seen.Add(f)) continue;

                        try
                        {
                            var fi = new FileInfo(f);
                            var item = new ProjectItem
                            {
                                Path = f,
                                IsArchive = isZip,
                                SizeBytes = fi.Length,
                                Modified = fi.LastWriteTime
                            };
                            // Only a project that is actually reported resets the idle clock.
                            // Known or duplicate files do not count as something new.
                            _lastNew = DateTime.UtcNow;
                            onFound?.Invoke(item);
                        }
                        catch { /* file vanished / unreadable */ }
                    }
                }

                IEnumerable<string> subdirs = null;
                try { subdirs = Directory.EnumerateDirectories(dir); } catch { }
                if (subdirs != null)
                {
                    foreach (var sub in subdirs)
                    {
                        if (cancel.IsCancellationRequested) break;
                        string name = Path.GetFileName(sub);
                        // Matched by folder name at any depth and ignoring case. A user folder
                        // named "temp" or "tmp" anywhere is skipped along with everything under
                        // it.
                        if (SkipDirs.Contains(name)) continue;
                        try
                        {
                            // never descend into junctions/symlinks (avoids loops into OneDrive etc.)
                            if ((File.GetAttributes(sub) & FileAttributes.ReparsePoint) != 0) continue;
                        }
                        catch { continue; }
                        stack.Push(sub);
                    }
                }
            }
        }

        // ---------------------------------------------------------------- helpers

        // only reads the zip's entry list — never extracts anything
        static bool ZipContainsFlp(string path)
        {
            try
            {
                using (var archive = ZipFile.OpenRead(path))
                {
                    foreach (var e in archive.Entries)
                        if (e.Name.EndsWith(".flp", StringComparison.OrdinalIgnoreCase)) return true;
                }
            }
            catch { }
            return false;
        }

        static readonly HashSet<string> SkipDirs = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Windows", "Program Files", "Program Files (x86)", "ProgramData", "$Recycle.Bin",
            "AppData", "node_modules", ".git", "System Volume Information", "Temp", "tmp",
            "Recovery", "PerfLogs", "Config.Msi", ".nuget", ".vs"
        };
    }
}
