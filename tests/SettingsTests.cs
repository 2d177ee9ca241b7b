/*
 * The language picker and the quick-search shortcut through the overlay, then the settings rules
 * they rest on.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static FlOverlay.Tests.TestFiles;

namespace FlOverlay.Tests
{
    /// <summary>
    /// Checks that picking Nederlands in the overlay's language box relabels its controls at once
    /// and is saved, and that a hotkey message sent straight to the form shows and focuses the
    /// search box with its text selected. It also checks how Settings.Load fills defaults and skips
    /// bad lines, and how a hotkey is written out. Tests that save settings delete SettingsFile in
    /// a finally block so each run starts from the defaults.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// The tests delete this file before or after use, so Settings.Load sees no file and falls
        /// back to its defaults.
        /// </summary>
        static readonly string SettingsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FlOverlay", "settings.txt");

        [Fact]
        public void ChoosingALanguageRelabelsTheFormAndSavesIt()
        {
            try
            {
                using (var form = new OverlayForm())
                {
                    Assert.Contains("Rescan", Texts(form));
                    // Setting SelectedIndex fires the same change as a user pick, so the texts
                    // checked next must already be translated.
                    Find<ComboBox>(form, "language").SelectedIndex = Array.IndexOf(Lang.Names, "Nederlands");
                    Assert.Contains("Opnieuw scannen", Texts(form));
                    Assert.Contains("0 projecten", Texts(form));
                }
                // Read after the form is disposed, so the choice must already be on disk.
                Assert.Equal("nl", Settings.Load().Language);
            }
            finally
            {
                // Restored so later tests find the English texts such as "Rescan".
                Lang.Current = "en";
                File.Delete(SettingsFile);
            }
        }

        [Fact]
        public void TheShortcutMessageFocusesTheSearchBox()
        {
            using (var form = new OverlayForm())
            {
                form.Show();
                // A path that does not exist; the search box is still expected to be hidden
                // afterwards.
                form.LoadProject(Path.Combine(NewFolder(), "missing.flp"));
                var search = Find<TextBox>(form, "search");
                search.Text = "beat";
                Assert.False(search.Visible);

                // 0x0312 is the Win32 WM_HOTKEY message; calling the protected Form.WndProc
                // through reflection delivers it without registering a system-wide hotkey.
                var message = Message.Create(form.Handle, 0x0312, IntPtr.Zero, IntPtr.Zero);
                typeof(Form).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance)
                            .Invoke(form, new object[] { message });
                Assert.True(PumpUntil(() => search.Visible && search.Focused));
                // 4 is the length of "beat", so the whole existing text is selected for replacing.
                Assert.Equal(4, search.SelectionLength);
                form.Close();
            }
        }

        [Fact]
        public void SettingsRules()
        {
            File.Delete(SettingsFile);
            var defaults = Settings.Load();
            Assert.Equal("en", defaults.Language);
            Assert.True(defaults.HotkeyEnabled);
            Assert.Equal("Ctrl+Alt+F", defaults.HotkeyDescription());

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
                // A line without '=', a value that is not a boolean and an unknown key name must
                // be ignored, leaving their defaults, while the valid Language line is still read.
                File.WriteAllLines(SettingsFile, new[] { "no equals sign", "HotkeyEnabled=maybe", "Hotkey=Banana", "Language=fr" });
                var read = Settings.Load();
                Assert.Equal("fr", read.Language);
                Assert.True(read.HotkeyEnabled);
                Assert.Equal("Ctrl+Alt+F", read.HotkeyDescription());
            }
            finally { File.Delete(SettingsFile); }

            // Modifiers come first, then the key: Control|Shift|K gives "Ctrl+Shift+K".
            Assert.Equal("Ctrl+Shift+K", new Settings { Hotkey = Keys.Control | Keys.Shift | Keys.K }.HotkeyDescription());
        }
    }
}
