/*
 * The main window, built from plain Windows Forms controls in code. Once shown it starts the
 * scanner on the user's Downloads and Documents folders and lists what it finds; the search box
 * filters that list with the fuzzy scorer. It shows one view at a time: the list, the detail view
 * of a project file that LoadProject parsed, or the stats of the projects listed. Its texts go
 * through Lang.T and are applied again once Program's Shown handler has set the saved language;
 * the language picker changes and saves that language. The quick-search shortcut from the settings
 * is registered as a system-wide hotkey that brings the window up with its search box focused.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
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
        const int WmHotkey = 0x0312, HotkeyId = 1;
        /// <summary>
        /// Program's shortcut notice stays up this long; a failed-shortcut notice follows it.
        /// </summary>
        const int ShortcutNoticeMs = 6000;

        [DllImport("user32.dll")]
        static extern bool RegisterHotKey(IntPtr hWnd, int id, int modifiers, int key);
        [DllImport("user32.dll")]
        static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        readonly Settings _settings = Settings.Load();
        bool _hotkeyRegistered;

        readonly Font _titleFont, _headFont;
        readonly Button _rescan = new Button { AutoSize = true };
        readonly Button _statsButton = new Button { AutoSize = true };
        readonly Label _count = new Label { Name = "count", AutoSize = true, Margin = new Padding(12, 8, 12, 0) };
        readonly Label _languageLabel = new Label { AutoSize = true, Margin = new Padding(24, 8, 4, 0) };
        readonly ComboBox _language = new ComboBox { Name = "language", DropDownStyle = ComboBoxStyle.DropDownList, Width = 130 };
        readonly Panel _home = new Panel { Dock = DockStyle.Fill };
        readonly TextBox _search = new TextBox { Name = "search", Dock = DockStyle.Top };
        readonly Label _searchHint = new Label { Dock = DockStyle.Fill, ForeColor = Color.Gray };
        readonly ListView _list = new ListView
        {
            Name = "list", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true,
            MultiSelect = false, HideSelection = false,
        };
        readonly Panel _detail;
        readonly Panel _detailBody = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        readonly Button _detailBack = new Button { AutoSize = true };
        readonly Panel _stats;
        readonly StatsView _statsView = new StatsView { Name = "stats", Dock = DockStyle.Fill };
        readonly Button _statsBack = new Button { AutoSize = true };
        readonly StatsEngine _statsEngine = new StatsEngine();
        Control _view;

        readonly ProjectScanner _scanner = new ProjectScanner();
        readonly List<ProjectItem> _projects = new List<ProjectItem>();
        readonly List<ProjectItem> _pending = new List<ProjectItem>();    // found, not yet listed
        List<ProjectItem> _shown = new List<ProjectItem>();                 // the list's rows, in order
        bool _scanning, _closed;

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

            var topBar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 42, Padding = new Padding(8, 6, 8, 0) };
            topBar.Controls.Add(_rescan);
            topBar.Controls.Add(_statsButton);
            topBar.Controls.Add(_count);
            topBar.Controls.Add(_languageLabel);
            topBar.Controls.Add(_language);
            _language.Items.AddRange(Lang.Names);
            _language.SelectedIndexChanged += (s, e) => ChooseLanguage(_language.SelectedIndex);
            _rescan.Click += (s, e) => Scan(PriorityFolders());
            _statsButton.Click += (s, e) => OpenStats();

            _search.Controls.Add(_searchHint);
            _searchHint.Click += (s, e) => _search.Focus();
            _search.TextChanged += (s, e) =>
            {
                _searchHint.Visible = _search.TextLength == 0;
                RefreshList();
            };
            _search.KeyDown += (s, e) =>
            {
                if (e.KeyCode != Keys.Enter) return;
                e.SuppressKeyPress = true;
                OpenRow(_list.SelectedIndices.Count > 0 ? _list.SelectedIndices[0] : 0);
            };
            _list.Columns.Add("", 440);
            _list.Columns.Add("", 160);
            _list.Columns.Add("", 100);
            _list.ItemActivate += (s, e) => OpenRow(_list.SelectedIndices[0]);
            _home.Controls.Add(_list);
            _home.Controls.Add(_search);

            _detail = WithBackBar(_detailBody, _detailBack);
            _stats = WithBackBar(_statsView, _statsBack);

            Controls.Add(_stats);
            Controls.Add(_detail);
            Controls.Add(_home);
            Controls.Add(topBar);
            ShowView(_home);
            ApplyLanguage();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);    // Program's Shown handler sets Lang.Current from the settings here
            ApplyLanguage();
            _search.Focus();
            Scan(PriorityFolders());
            if (_settings.HotkeyEnabled && !_hotkeyRegistered)
            {
                var later = new Timer { Interval = ShortcutNoticeMs };
                later.Tick += (s, ev) =>
                {
                    later.Dispose();
                    ToastForm.Notify(Lang.T("n_hotkeybusy"), Lang.T("n_hotkeybusy_d", _settings.HotkeyDescription()), ToastForm.Warn);
                };
                later.Start();
            }
        }

        /// <summary>
        /// Registers the shortcut from the settings as a system-wide hotkey. Where that fails,
        /// taken by another program or with no user32 at all (as under Mono), the window goes on
        /// without it and says so once it is shown.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (!_settings.HotkeyEnabled) return;
            Keys key = _settings.Hotkey;
            int modifiers = ((key & Keys.Alt) != 0 ? 1 : 0) | ((key & Keys.Control) != 0 ? 2 : 0) | ((key & Keys.Shift) != 0 ? 4 : 0);
            try { _hotkeyRegistered = RegisterHotKey(Handle, HotkeyId, modifiers, (int)(key & Keys.KeyCode)); }
            catch (Exception) { _hotkeyRegistered = false; }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WmHotkey) BringUpSearch();
            base.WndProc(ref m);
        }

        void BringUpSearch()
        {
            if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
            Show();
            Activate();
            ShowView(_home);
            _search.Focus();
            _search.SelectAll();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _closed = true;
            if (_hotkeyRegistered) UnregisterHotKey(Handle, HotkeyId);
            _scanner.Cancel();
            _statsEngine.Cancel();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// The user's Downloads and Documents folders, those that exist: zips and projects land
        /// there first, so they are walked before the drives.
        /// </summary>
        static IEnumerable<string> PriorityFolders() =>
            new[]
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"),
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            }.Where(Directory.Exists).ToList();

        /// <summary>
        /// Walks these folders, then the fixed drives, skipping the projects already listed. It
        /// does nothing while a walk runs, since a second walk would list its finds again.
        /// </summary>
        internal void Scan(IEnumerable<string> priorityFolders)
        {
            if (_scanning) return;
            _scanning = true;
            UpdateCount();
            // The scanner reads this set from its own thread for the whole walk, so it gets a copy.
            var known = new HashSet<string>(_projects.Select(p => p.Path), StringComparer.OrdinalIgnoreCase);
            _scanner.ScanAsync(priorityFolders, known, OnFound, () => Post(ScanDone));
        }

        /// <summary>
        /// Runs on the scan thread. Finds are gathered, and one flush at a time is handed to the UI
        /// thread, so a burst of finds redraws the list once.
        /// </summary>
        void OnFound(ProjectItem item)
        {
            lock (_pending)
            {
                _pending.Add(item);
                if (_pending.Count > 1) return;    // a flush is already on its way
            }
            Post(FlushFound);
        }

        void FlushFound()
        {
            lock (_pending)
            {
                _projects.AddRange(_pending);
                _pending.Clear();
            }
            RefreshList();
        }

        void ScanDone()
        {
            _scanning = false;
            UpdateCount();
            if (_scanner.StoppedIdle)
                ToastForm.Notify(Lang.T("n_scanstopped"), Lang.T("n_scanidle", _projects.Count), ToastForm.Warn);
            else
                ToastForm.Notify(Lang.T("n_scandone"), Lang.T("n_scanfound", _projects.Count), ToastForm.Good);
        }

        /// <summary>
        /// Runs an action on the UI thread, and never once the form has closed.
        /// </summary>
        void Post(Action action)
        {
            try
            {
                if (!_closed) BeginInvoke((MethodInvoker)(() => { if (!_closed) action(); }));
            }
            catch (InvalidOperationException) { /* the window is gone */ }
        }

        /// <summary>
        /// Fills the list: every project newest first, or with a query the names that match it,
        /// best score first.
        /// </summary>
        void RefreshList()
        {
            string query = _search.Text;
            _shown = string.IsNullOrEmpty(query)
                ? _projects.OrderByDescending(p => p.Modified).ToList()
                : _projects.Select(p => new { p, score = Fuzzy.Score(Path.GetFileName(p.Path), query) })
                           .Where(x => x.score >= 0)
                           .OrderByDescending(x => x.score).ThenByDescending(x => x.p.Modified)
                           .Select(x => x.p).ToList();
            _list.BeginUpdate();
            _list.Items.Clear();
            _list.Items.AddRange(_shown.Select(p => new ListViewItem(new[]
                { Path.GetFileName(p.Path), p.Modified.ToString("g"), SizeText(p.SizeBytes) })).ToArray());
            _list.EndUpdate();
            UpdateCount();
        }

        void UpdateCount()
        {
            int n = _projects.Count;
            _count.Text = _scanning ? Lang.T("count_scanning", n) : Lang.T(n == 1 ? "count_one" : "count_many", n);
        }

        void OpenRow(int row)
        {
            if (row < _shown.Count) LoadProject(_shown[row].Path);
        }

        /// <summary>
        /// Counts the projects listed so far, then has the stats engine add their tempos and
        /// plugins, repainting as it goes.
        /// </summary>
        internal void OpenStats()
        {
            _statsEngine.Cancel();
            _statsView.Data = StatsData.Count(_projects, DateTime.Today);
            _statsEngine.AnalyzeAsync(new List<ProjectItem>(_projects), _statsView.Data,
                                      () => Post(_statsView.Invalidate), () => Post(_statsView.Invalidate));
            ShowView(_stats);
        }

        /// <summary>
        /// A byte count in KB or MB, written as the detail view writes a project's size.
        /// </summary>
        internal static string SizeText(long bytes) => new FlpProject { FileSizeBytes = bytes }.FileSizeDisplay;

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

        /// <summary>
        /// A view of the body under a bar holding its Back button, which returns to the list.
        /// </summary>
        Panel WithBackBar(Control body, Button back)
        {
            var view = new Panel { Dock = DockStyle.Fill };
            var bar = new Panel { Dock = DockStyle.Top, Height = 46 };
            back.Location = new Point(12, 10);
            back.Click += (s, e) => ShowView(_home);
            bar.Controls.Add(back);
            view.Controls.Add(body);
            view.Controls.Add(bar);
            return view;
        }

        /// <summary>
        /// Shows one view; leaving the stats view stops its analysis.
        /// </summary>
        void ShowView(Control view)
        {
            if (view != _stats) _statsEngine.Cancel();
            _view = view;
            foreach (var v in new[] { _home, _detail, _stats })
                v.Visible = v == view;
        }

        /// <summary>
        /// Sets, saves and applies the language picked at this index; picking the language in use,
        /// as ApplyLanguage does when it shows it, changes nothing.
        /// </summary>
        void ChooseLanguage(int index)
        {
            if (index < 0 || Lang.Codes[index] == Lang.Current) return;
            Lang.Current = _settings.Language = Lang.Codes[index];
            _settings.Save();
            ApplyLanguage();
            ToastForm.Notify(Lang.T("n_langset"), Lang.Names[index], ToastForm.Good);
        }

        void ApplyLanguage()
        {
            _languageLabel.Text = Lang.T("set_language");
            _language.SelectedIndex = Array.IndexOf(Lang.Codes, Lang.Current);
            _rescan.Text = Lang.T("btn_rescan");
            _statsButton.Text = Lang.T("btn_stats");
            _searchHint.Text = Lang.T("search_ph");
            _list.Columns[0].Text = Lang.T("sort_Name");
            _list.Columns[1].Text = Lang.T("sort_Date");
            _list.Columns[2].Text = Lang.T("sort_Size");
            UpdateCount();
            _detailBack.Text = _statsBack.Text = Lang.T("btn_back");
            if (_view == _detail) FillDetail();
            _statsView.Invalidate();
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
