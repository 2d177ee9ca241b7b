/*
 * Gathers tempo and plugin statistics for a list of found projects on a background thread, using
 * an on-disk cache. StatsData holds the counters, the labelled BPM bins and the top-plugin list,
 * which a reader can watch while Complete is false. StatsEngine.Run asks LoadCache for per-path
 * results first. It parses a file only when there is no cached entry or when the entry's ticks
 * differ from the project's modification time, and it feeds each bpm and plugin list into the
 * StatsData counters. When anything new was parsed, SaveCache rewrites the whole tab-separated
 * file once at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using FlOverlay.Flp;

namespace FlOverlay
{
    /// <summary>
    /// Producer analytics over everything the scanner found: BPM histogram, activity per
    /// day, a time streak, and the most-used plugins. BPM + plugins need a full .flp
    /// parse, which isn't free, so the results (bpm + plugin list per file, keyed by
    /// modification ticks) go into a cache and anything already in it comes back
    /// instantly on later opens.
    /// </summary>
    public sealed class StatsData
    {
        public int TotalProjects, TotalBackups;
        public long TotalSize;
        public readonly Dictionary<DateTime, int> ActivityByDay = new Dictionary<DateTime, int>();

        public int ActiveDays30, StreakWeeks;

        public static readonly string[] BpmLabels = { "<100", "100", "110", "120", "130", "140", "150", "160", "170", "180+" };
        public readonly int[] BpmBins = new int[BpmLabels.Length];
        public int WithBpm;

        public List<KeyValuePair<string, int>> TopPlugins = new List<KeyValuePair<string, int>>();

        public int ParsedDone, ParsedTotal;
        public volatile bool Complete;

        /// <summary>
        /// A fresh StatsData holding the totals, the activity per day and the streaks of these
        /// projects, counted back from today; Run then adds the tempo and plugin figures. Backups
        /// are told by FlpParser.IsBackup, as the parser tells them inside a zip.
        /// </summary>
        public static StatsData Count(IEnumerable<ProjectItem> projects, DateTime today)
        {
            var data = new StatsData();
            today = today.Date;
            foreach (var p in projects)
            {
                if (FlpParser.IsBackup(p.Path)) data.TotalBackups++;
                else data.TotalProjects++;
                data.TotalSize += p.SizeBytes;
                data.ActivityByDay.TryGetValue(p.Modified.Date, out int n);
                data.ActivityByDay[p.Modified.Date] = n + 1;
            }
            for (int i = 0; i < 30; i++)
                if (data.ActivityByDay.ContainsKey(today.AddDays(-i))) data.ActiveDays30++;
            // Span k is the 7 days that end 7 * k days before today; the streak ends at the
            // first span with no active day.
            while (Enumerable.Range(0, 7).Any(i => data.ActivityByDay.ContainsKey(today.AddDays(-7 * data.StreakWeeks - i))))
                data.StreakWeeks++;
            return data;
        }

        /// <summary>
        /// Example: 125 gives (int)12.5 - 9 = 3, which is the "120" label. 100 gives bin 1, 179.9
        /// gives bin 8 and anything below 100, including negatives, gives bin 0. NaN passes both
        /// tests, so callers must filter it out first, as Run does.
        /// </summary>
        public static int BpmBin(double bpm)
        {
            if (bpm < 100) return 0;
            if (bpm >= 180) return 9;
            return (int)(bpm / 10) - 9;
        }
    }

    public sealed class StatsEngine
    {
        static readonly string CacheFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FlOverlay", "stats-cache.txt");

        CancellationTokenSource _cancel = new CancellationTokenSource();

        public void Cancel() { _cancel.Cancel(); }

        /// <summary>
        /// Run adds to data.BpmBins and data.WithBpm without resetting them, so each call needs a
        /// fresh StatsData or counts add up across runs. onProgress and onDone run on the worker
        /// thread.
        /// </summary>
        public void AnalyzeAsync(List<ProjectItem> projects, StatsData data, Action onProgress, Action onDone)
        {
            // A new stop signal once the last one has fired, so a run still stopping stays stopped.
            if (_cancel.IsCancellationRequested) _cancel = new CancellationTokenSource();
            var cancel = _cancel;
            new Thread(() => Run(projects, data, onProgress, onDone, cancel))
                { IsBackground = true, Priority = ThreadPriority.BelowNormal, Name = "flp-stats" }.Start();
        }

        void Run(List<ProjectItem> projects, StatsData data, Action onProgress, Action onDone, CancellationTokenSource cancel)
        {
            Dictionary<string, CacheEntry> cache = null;
            bool dirty = false;
            try
            {
                cache = LoadCache();   // key = path, + ticks of the parsed file, + bpm + plugins ('|'-joined)

                var pluginCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                data.ParsedTotal = projects.Count;
                int done = 0;

                foreach (var item in projects)
                {
                    // Returning here skips TopPlugins and Complete, but the finally block still
                    // saves newly parsed entries and calls onDone.
                    if (cancel.IsCancellationRequested) return;

                    long ticks = item.Modified.Ticks;
                    double bpm; string[] plugins;
                    // An entry is reused only when its ticks equal the project's current
                    // modification time, so any change to the file forces a reparse.
                    if (cache.TryGetValue(item.Path, out var cached) && cached.Ticks == ticks)
                    {
                        bpm = cached.Bpm; plugins = cached.Plugins;
                    }
                    else
                    {
                        try
                        {
                            var p = FlpParser.Parse(item.Path);
                            bpm = p.Bpm ?? double.NaN;
                            plugins = p.Plugins.ToArray();
                        }
                        catch { bpm = double.NaN; plugins = new string[0]; }
                        // A failed parse is also cached, as NaN with no plugins, so it is not
                        // retried until the file's modification time changes.
                        cache[item.Path] = new CacheEntry { Ticks = ticks, Bpm = bpm, Plugins = plugins };
                        dirty = true;
                    }

                    if (!double.IsNaN(bpm)) { data.BpmBins[StatsData.BpmBin(bpm)]++; data.WithBpm++; }
                    if (plugins != null)
                        foreach (var pl in plugins)
                        {
                            pluginCounts.TryGetValue(pl, out int c);
                            pluginCounts[pl] = c + 1;
                        }

                    data.ParsedDone = ++done;
                    // With 40 projects, progress fires after 15 and 30. The last partial batch is
                    // announced only by onDone.
                    if (done % 15 == 0) onProgress?.Invoke();
                }

                // Keeps the seven highest counts. A plugin counts once for each time it appears in
                // a project's list.
                data.TopPlugins = pluginCounts.OrderByDescending(kv => kv.Value).Take(7).ToList();
                data.Complete = true;
            }
            catch { /* analytics are a bonus, never crash the app over them */ }
            finally
            {
                // The cache only gains or replaces entries here and never drops paths missing from
                // this run. It is written only when at least one file was parsed.
                if (dirty && cache != null) SaveCache(cache);
                onDone?.Invoke();
            }
        }

        struct CacheEntry { public long Ticks; public double Bpm; public string[] Plugins; }

        static Dictionary<string, CacheEntry> LoadCache()
        {
            var map = new Dictionary<string, CacheEntry>(StringComparer.OrdinalIgnoreCase);
            try
            {
                if (!File.Exists(CacheFile)) return map;
                foreach (var line in File.ReadAllLines(CacheFile))
                {
                    var parts = line.Split('\t');
                    if (parts.Length < 3) continue;
                    // A line that fails to parse throws out of the loop and ends the load. Entries
                    // read before it stay in the returned map, and a later line for the same path
                    // replaces an earlier one.
                    long ticks = long.Parse(parts[1]);
                    double bpm = parts[2].Length == 0 ? double.NaN
                                 : double.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture);
                    string[] plugins = parts.Length > 3 && parts[3].Length > 0
                                 ? parts[3].Split('|') : new string[0];
                    map[parts[0]] = new CacheEntry { Ticks = ticks, Bpm = bpm, Plugins = plugins };
                }
            }
            catch { }
            return map;
        }

        static void SaveCache(Dictionary<string, CacheEntry> cache)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(CacheFile));
                var lines = new List<string>(cache.Count);
                foreach (var kv in cache)
                {
                    // NaN is written as an empty field, which LoadCache reads back as NaN.
                    // Invariant culture keeps the decimal point the same on every machine.
                    string bpm = double.IsNaN(kv.Value.Bpm) ? ""
                                 : kv.Value.Bpm.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    string plugins = string.Join("|", kv.Value.Plugins ?? new string[0]);
                    lines.Add(kv.Key + "\t" + kv.Value.Ticks + "\t" + bpm + "\t" + plugins);
                }
                File.WriteAllLines(CacheFile, lines);
            }
            catch { }
        }
    }
}
