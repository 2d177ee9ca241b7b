/*
 * The detail job: LoadProject through the overlay on a .flp and on a zip holding it, then the
 * parser rules it rests on.
 */
using System.IO;
using System.Linq;
using FlOverlay.Flp;
using Xunit;
using static FlOverlay.Tests.TestFiles;

namespace FlOverlay.Tests
{
    public class ProjectDetailTests
    {
        [Fact]
        public void LoadProjectShowsTheFileAndTheZipHoldingIt()
        {
            string dir = NewFolder();
            string flp = Path.Combine(dir, "night.flp"), zip = Path.Combine(dir, "pack.zip");
            File.WriteAllBytes(flp, FlpBytes(Word(66, 120), Text(194, "Night Drive"), Text(207, "DJ Test"),
                                        Text(201, "Lead Synth"), Text(203, "Kick"), Text(203, "Clap")));
            Zip(zip, ("Backup/night.flp", Project("Old Drive", 100)), ("night.flp", File.ReadAllBytes(flp)));

            using (var form = new OverlayForm())
            {
                form.LoadProject(flp);
                var texts = Texts(form).ToList();
                Assert.Contains("Night Drive", texts);
                Assert.Contains(120.0.ToString("0.0"), texts);
                Assert.Contains("DJ Test", texts);
                Assert.Contains("Lead Synth", texts);
                Assert.Contains("2", texts);                 // channels, counted from their names
                Assert.DoesNotContain("in pack.zip", texts);

                form.LoadProject(zip);
                texts = Texts(form).ToList();
                Assert.Contains("Night Drive", texts);
                Assert.Contains("in pack.zip", texts);
                Assert.DoesNotContain("Old Drive", texts);

                File.WriteAllText(flp, "not a project");
                form.LoadProject(flp);
                Assert.Contains("Couldn't read that file", Texts(form));
            }
        }

        [Fact]
        public void ParserRules()
        {
            string dir = NewFolder(), path = Path.Combine(dir, "p.flp");

            // a bad header throws
            File.WriteAllText(path, "RIFF and some more bytes");
            Assert.Throws<InvalidDataException>(() => FlpParser.Parse(path));

            // a truncated event stream keeps what was read
            byte[] whole = FlpBytes(Text(194, "Kept"), Text(207, "Cut off"));
            File.WriteAllBytes(path, whole.Take(whole.Length - 4).ToArray());
            var cut = FlpParser.Parse(path);
            Assert.Equal("Kept", cut.Title);
            Assert.Null(cut.Artist);

            // the precise tempo wins over the coarse one, before or after it
            File.WriteAllBytes(path, FlpBytes(Word(66, 120), Dword(156, 128500)));
            Assert.Equal(128.5, FlpParser.Parse(path).Bpm);
            File.WriteAllBytes(path, FlpBytes(Dword(156, 128500), Word(66, 120)));
            Assert.Equal(128.5, FlpParser.Parse(path).Bpm);

            // a non-backup entry wins over a larger backup
            string zip = Path.Combine(dir, "p.zip");
            Zip(zip, ("backup/big.flp", Project("Backup", 90, "A", "B", "C")), ("songs/small.flp", Project("Real", 90)));
            Assert.Equal("Real", FlpParser.Parse(zip).Title);
        }
    }
}
