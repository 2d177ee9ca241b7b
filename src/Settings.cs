/*
 * The saved settings: a plain key=value text file, settings.txt, kept in the same folder as the
 * stats cache (ApplicationData/FlOverlay). Load reads it over the defaults, so a missing file, an
 * unknown key or a line that doesn't parse leaves the default for that value; Save writes every
 * key back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace FlOverlay
{
    public sealed class Settings
    {
        static readonly string SettingsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FlOverlay", "settings.txt");

        public string Language { get; set; } = "en";
        public bool HotkeyEnabled { get; set; } = true;
        /// <summary>
        /// The quick-search shortcut: a key code with its modifier flags, written to the file as
        /// the Keys name, e.g. "F, Control, Alt".
        /// </summary>
        public Keys Hotkey { get; set; } = Keys.Control | Keys.Alt | Keys.F;

        public static Settings Load()
        {
            var st = new Settings();
            try
            {
                if (!File.Exists(SettingsFile)) return st;
                foreach (var line in File.ReadAllLines(SettingsFile))
                {
                    int eq = line.IndexOf('=');
                    if (eq <= 0) continue;
                    string key = line.Substring(0, eq).Trim(), value = line.Substring(eq + 1).Trim();
                    if (key == "Language" && value.Length > 0) st.Language = value;
                    else if (key == "HotkeyEnabled" && bool.TryParse(value, out bool on)) st.HotkeyEnabled = on;
                    else if (key == "Hotkey" && Enum.TryParse(value, out Keys k) && (k & Keys.KeyCode) != Keys.None) st.Hotkey = k;
                }
            }
            catch { /* an unreadable file keeps the defaults */ }
            return st;
        }

        public void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
                File.WriteAllLines(SettingsFile, new List<string>
                {
                    "Language=" + Language,
                    "HotkeyEnabled=" + HotkeyEnabled,
                    "Hotkey=" + Hotkey,
                });
            }
            catch { /* settings are a convenience, never crash the app over them */ }
        }

        /// <summary>
        /// The shortcut as the user reads it, modifiers first: Ctrl+Alt+F.
        /// </summary>
        public string HotkeyDescription()
        {
            string text = "";
            if ((Hotkey & Keys.Control) != 0) text += "Ctrl+";
            if ((Hotkey & Keys.Alt) != 0) text += "Alt+";
            if ((Hotkey & Keys.Shift) != 0) text += "Shift+";
            return text + (Hotkey & Keys.KeyCode);
        }
    }
}
