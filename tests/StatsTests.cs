/*
 * The stats job as the overlay runs it, then the counting rules and the stats cache it rests on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using static FlOverlay.Tests.TestFiles;

namespace FlOverlay.Tests
{
    /// <summary>
    /// Runs the stats job through the overlay and through StatsEngine directly, and checks the
    /// counting rules of StatsData.Count on dated ProjectItem lists. The form test scans a temp
    /// folder, opens the stats view and pumps messages until the background run marks its data
    /// Complete. The engine tests wait on a ManualResetEventSlim set by the completion callback.
    /// They check that cached results are keyed on each item's Modified time, and that a cancelled
    /// run stays stopped after the engine starts another.
    /// </summary>
    public class StatsTests
    {
        [Fact]
        public void StatsViewGathersTemposAndTopPlugins()
        {
            string root = NewFolder();
            File.WriteAllBytes(Path.Combine(root, "stats-slow.flp"), Project("Slow", 90, "Lead Synth", "Reverb"));
            File.WriteAllBytes(Path.Combine(root, "stats-fast.flp"), Project("Fast", 128, "Lead Synth"));

            // Returns only once both projects are listed, so the stats run sees both.
            using (var form = ScannedForm(root, "stats-slow.flp", "stats-fast.flp"))
            {
                form.OpenStats();
                var view = Find<StatsView>(form, "stats");
                Assert.True(PumpUntil(() => view.Data.Complete));
                // 90 BPM falls in the first of the ten tempo bins and 128 BPM in the fourth.
                Assert.Equal(new[] { 1, 0, 0, 1, 0, 0, 0, 0, 0, 0 }, view.Data.BpmBins);
                // Lead Synth is used by both projects, so it ranks first with 2, ahead of Reverb
                // with 1.
                Assert.Equal(new KeyValuePair<string, int>("Lead Synth", 2), view.Data.TopPlugins[0]);
                Assert.Equal(2, view.Data.TotalProjects);
                form.Close();
            }
        }

        /// <summary>
        /// Noon on the day daysAgo days back keeps each item well inside its calendar day.
        /// </summary>
        static ProjectItem Item(string path, int daysAgo, long size = 0) =>
            new ProjectItem { Path = path, Modified = DateTime.Today.AddDays(-daysAgo).AddHours(12), SizeBytes = size };

        [Fact]
        public void CountRules()
        {
            // Active in the spans of 0-6 and 7-13 days ago, none in 14-20: a two-week streak.
            var data = StatsData.Count(new[]
            {
                Item("/p/a.flp", 0, 100), Item("/p/b.flp", 0, 50), Item("/p/Backup/a.flp", 10, 25),
                Item("/p/old-BACKUPS.zip", 22), Item("/p/c.flp", 40),
            }, DateTime.Today);
            Assert.Equal(2, data.StreakWeeks);
            // Days 0, 10 and 22 fall within the last 30 days; the 40-day-old item does not.
            Assert.Equal(3, data.ActiveDays30);
            Assert.Equal(2, data.ActivityByDay[DateTime.Today]);
            // Paths with a Backup folder or a name containing "BACKUPS" count as backups whatever
            // their case: three projects and two backups.
            Assert.Equal(3, data.TotalProjects);
            Assert.Equal(2, data.TotalBackups);
            // 100 + 50 + 25; the backup's size counts too, and items without a size add 0.
            Assert.Equal(175, data.TotalSize);

            // With nothing in the last 0-6 days the streak is 0, even though the week before was
            // active.
            Assert.Equal(0, StatsData.Count(new[] { Item("/p/a.flp", 8) }, DateTime.Today).StreakWeeks);
        }

        static StatsData Analyse(ProjectItem item)
        {
            var data = new StatsData();
            var done = new ManualResetEventSlim();
            // No progress callback; done.Set runs when the run finishes.
            new StatsEngine().AnalyzeAsync(new List<ProjectItem> { item }, data, null, done.Set);
            Assert.True(done.Wait(10000));
            return data;
        }

        [Fact]
        public void CacheIsReusedUntilTheModificationTimeChanges()
        {
            string path = Path.Combine(NewFolder(), "cached.flp");
            File.WriteAllBytes(path, Project("Cached", 90));
            var item = new ProjectItem { Path = path, Modified = new DateTime(2026, 1, 1) };
            Assert.Equal(1, Analyse(item).BpmBins[0]);

            File.WriteAllBytes(path, Project("Cached", 145));
            // The file now holds 145 BPM, but Modified is unchanged, so the cached first-bin
            // result is returned.
            Assert.Equal(1, Analyse(item).BpmBins[0]);
            item.Modified = new DateTime(2026, 1, 2);
            // A new Modified time forces a fresh parse, which puts 145 BPM in the sixth bin.
            Assert.Equal(1, Analyse(item).BpmBins[5]);
        }

        [Fact]
        public void ACancelledRunStaysStoppedWhenTheEngineStartsAgain()
        {
            string path = Path.Combine(NewFolder(), "many.flp");
            File.WriteAllBytes(path, Project("Many", 120));
            var item = new ProjectItem { Path = path, Modified = new DateTime(2026, 1, 1) };
            var engine = new StatsEngine();
            var data = new StatsData();
            var progress = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            var done = new ManualResetEventSlim();
            // Progress after 15 projects holds the run while it is cancelled and the engine restarted.
            engine.AnalyzeAsync(Enumerable.Repeat(item, 16).ToList(), data, () => { progress.Set(); release.Wait(); }, done.Set);
            Assert.True(progress.Wait(10000));
            engine.Cancel();
            // A second run on the same engine must not undo the first run's cancellation.
            engine.AnalyzeAsync(new List<ProjectItem>(), new StatsData(), null, null);
            release.Set();
            Assert.True(done.Wait(10000));
            // The 16th project is never parsed, and the cancelled run is not marked Complete,
            // though done is still called.
            Assert.Equal(15, data.ParsedDone);
            Assert.False(data.Complete);
        }
    }
}
