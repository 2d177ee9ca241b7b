/*
 * The list jobs: a scan started by the overlay fills its list, and the search box filters it;
 * then the scanner's and the scorer's rules they rest on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static FlOverlay.Tests.TestFiles;

namespace FlOverlay.Tests
{
    public class ProjectListTests
    {
        [Fact]
        public void ScanListsProjectsAndZipsHoldingOne()
        {
            // Files in the root are looked at before its subfolders, so once both projects in
            // "songs" are listed, the zip with no project has been passed over.
            string root = NewFolder(), songs = Path.Combine(root, "songs"), hidden = Path.Combine(root, "node_modules");
            Directory.CreateDirectory(songs);
            Directory.CreateDirectory(hidden);
            File.WriteAllBytes(Path.Combine(songs, "scan-song.flp"), Project("Song", 120));
            Zip(Path.Combine(songs, "scan-pack.zip"), ("pack/inner.flp", Project("Inner", 120)));
            Zip(Path.Combine(root, "scan-empty.zip"), ("readme.txt", new byte[] { 1, 2, 3 }));
            File.WriteAllBytes(Path.Combine(hidden, "scan-hidden.flp"), Project("Hidden", 120));

            using (var form = ScannedForm(root, "scan-song.flp", "scan-pack.zip"))
            {
                var names = Names(Find<ListView>(form, "list"));
                Assert.Contains("found", Find<Label>(form, "count").Text);
                Assert.DoesNotContain("scan-empty.zip", names);
                Assert.DoesNotContain("scan-hidden.flp", names);
                form.Close();
            }
        }

        [Fact]
        public void SearchRanksAPrefixAboveAScatteredMatch()
        {
            string root = NewFolder();
            // The scattered match is the newer one and comes first by name, so only the score
            // puts the prefix match above it.
            var mine = new[] { "beat tape.flp", "a big electro anthem track.flp", "chill.flp" };
            for (int i = 0; i < mine.Length; i++)
            {
                File.WriteAllBytes(Path.Combine(root, mine[i]), Project(mine[i], 120));
                File.SetLastWriteTime(Path.Combine(root, mine[i]), DateTime.Now.AddDays(i - 3));
            }

            using (var form = ScannedForm(root, mine))
            {
                Find<TextBox>(form, "search").Text = "beat";
                Assert.Equal(new[] { "beat tape.flp", "a big electro anthem track.flp" },
                             Names(Find<ListView>(form, "list")).Where(mine.Contains));
                form.Close();
            }
        }

        [Fact]
        public void ScannerSkipsKnownPathsAndACancelIsNoIdleStop()
        {
            string root = NewFolder(), sub = Path.Combine(root, "sub"), deeper = Path.Combine(sub, "deeper");
            Directory.CreateDirectory(deeper);
            string known = Path.Combine(root, "known.flp"), fresh = Path.Combine(sub, "fresh.flp");
            File.WriteAllBytes(known, Project("Known", 120));
            File.WriteAllBytes(fresh, Project("Fresh", 120));
            File.WriteAllBytes(Path.Combine(deeper, "later.flp"), Project("Later", 120));

            var scanner = new ProjectScanner();
            var found = new List<string>();
            var done = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            scanner.ScanAsync(new[] { root }, new HashSet<string>(StringComparer.OrdinalIgnoreCase) { known },
                              item => { lock (found) found.Add(item.Path); release.Wait(); }, done.Set);
            Assert.True(PumpUntil(() => { lock (found) return found.Contains(fresh); }));
            scanner.Cancel();
            Assert.False(scanner.StoppedIdle);
            // Started again while the cancelled walk is still inside its callback: that walk stays stopped.
            scanner.ScanAsync(new string[0], null, null, null);
            release.Set();
            Assert.True(done.Wait(10000));
            scanner.Cancel();
            Assert.Equal(new[] { fresh }, found);
        }

        [Fact]
        public void FuzzyScoreRules()
        {
            Assert.Equal(-1, Fuzzy.Score("chill.flp", "beat"));
            Assert.True(Fuzzy.Score("beattape.flp", "beat tape") > 0);
        }
    }
}
