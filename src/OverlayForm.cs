/*
 * The main window, built from plain Windows Forms controls in code. It shows one view at a time:
 * the home view, or the detail view of a project file that LoadProject parsed. Its texts go through
 * Lang.T and are applied again once Program's Shown handler has set the saved language.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FlOverlay.Flp;

namespace FlOverlay
{
    public sealed class OverlayForm : Form
    {
        /// <summary>
        /// How many plugin names fit under the detail rows at the window's size; the rest are
        /// counted in "+N more".
        /// </summary>
        const int PluginRowsThatFit = 12;

        readonly Font _titleFont, _headFont;
        readonly Panel _home = new Panel { Dock = DockStyle.Fill };
        readonly Panel _detail = new Panel { Dock = DockStyle.Fill };
        readonly Panel _detailBody = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        readonly Button _detailBack = new Button { Location = new Point(12, 10), AutoSize = true };
        Control _view;

        // What the detail view shows, kept so that a change of language can fill it again.
        FlpProject _project;
        string _unreadable;    // file name of a project that failed to parse

        public OverlayForm()
        {
            Text = "FlOverlay";
            Size = new Size(900, 620);
            StartPosition = FormStartPosition.CenterScreen;
            _titleFont = new Font(Font.FontFamily, 16f, FontStyle.Bold);
            _headFont = new Font(Font.FontFamily, Font.Size, FontStyle.Bold);

            var detailBar = new Panel { Dock = DockStyle.Top, Height = 46 };
            detailBar.Controls.Add(_detailBack);
            _detailBack.Click += (s, e) => ShowView(_home);
            _detail.Controls.Add(_detailBody);
            _detail.Controls.Add(detailBar);

            Controls.Add(_detail);
            Controls.Add(_home);
            ShowView(_home);
            ApplyLanguage();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);    // Program's Shown handler sets Lang.Current from the settings here
            ApplyLanguage();
        }

        /// <summary>
        /// Parses a .flp, or a zip holding one, and shows its detail view; a file that doesn't
        /// parse shows the unreadable notice instead.
        /// </summary>
        public void LoadProject(string path)
        {
            try
            {
                _project = FlpParser.Parse(path);
                _unreadable = null;
            }
            catch (Exception)
            {
                _project = null;
                _unreadable = Path.GetFileName(path);
            }
            FillDetail();
            ShowView(_detail);
        }

        void ShowView(Control view)
        {
            _view = view;
            foreach (var v in new[] { _home, _detail })
                v.Visible = v == view;
        }

        void ApplyLanguage()
        {
            _detailBack.Text = Lang.T("btn_back");
            if (_view == _detail) FillDetail();
        }

        void FillDetail()
        {
            while (_detailBody.Controls.Count > 0) _detailBody.Controls[0].Dispose();
            int y = 8;
            var p = _project;
            if (p == null)
            {
                y = AddLine(_detailBody, Lang.T("d_unreadable"), 20, y, _titleFont);
                AddLine(_detailBody, _unreadable, 20, y);
                return;
            }

            y = AddLine(_detailBody, string.IsNullOrEmpty(p.Title) ? p.FileName : p.Title, 20, y, _titleFont);
            if (p.ArchiveName != null) y = AddLine(_detailBody, Lang.T("d_in", p.ArchiveName), 20, y, null, Color.Gray);
            if (!string.IsNullOrEmpty(p.Comment)) y = AddLine(_detailBody, p.Comment, 20, y);
            y += 8;
            var rows = new[]
            {
                ("d_tempo", p.Bpm.HasValue ? p.Bpm.Value.ToString("0.0") : ""),
                ("d_ppq", p.Ppq.ToString()),
                ("d_channels", p.ChannelCount.ToString()),
                ("d_patterns", p.PatternCount.ToString()),
                ("d_flver", p.Version),
                ("d_artist", p.Artist),
                ("d_genre", p.Genre),
                ("d_size", p.FileSizeDisplay),
                ("d_modified", p.LastModified.ToString("g")),
            };
            foreach (var (key, value) in rows)
            {
                AddLine(_detailBody, Lang.T(key), 20, y, null, Color.Gray);
                y = AddLine(_detailBody, value, 160, y);
            }

            y = AddLine(_detailBody, Lang.T("d_plugins"), 20, y + 12, _headFont);
            foreach (var plugin in p.Plugins.Take(PluginRowsThatFit))
                y = AddLine(_detailBody, plugin, 20, y);
            if (p.Plugins.Count > PluginRowsThatFit)
                AddLine(_detailBody, Lang.T("d_more", p.Plugins.Count - PluginRowsThatFit), 20, y, null, Color.Gray);
        }

        /// <summary>
        /// Adds a label at (x, y) and returns the y under it.
        /// </summary>
        int AddLine(Control parent, string text, int x, int y, Font font = null, Color? colour = null)
        {
            var label = new Label
            {
                Text = text, AutoSize = true, Location = new Point(x, y), MaximumSize = new Size(820, 0),
                Font = font ?? Font, ForeColor = colour ?? ForeColor,
            };
            parent.Controls.Add(label);
            return y + label.PreferredHeight + 4;
        }
    }
}
