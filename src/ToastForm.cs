/*
 * A small borderless popup in the top-right corner of the screen's working area: a title, a line
 * of text and an accent strip whose colour tells its kind. It stays on top without taking focus,
 * closes itself after its duration, and a new toast replaces the one showing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FlOverlay
{
    public sealed class ToastForm : Form
    {
        public static readonly Color Good = Color.FromArgb(76, 175, 80);
        public static readonly Color Warn = Color.FromArgb(255, 152, 0);

        const int DefaultMs = 3500;
        const int ScreenGap = 12;
        static ToastForm _current;

        readonly Timer _timer = new Timer();

        ToastForm(string title, string text, Color kind, int ms)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            BackColor = Color.FromArgb(32, 32, 36);
            Size = new Size(340, 70);
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Location = new Point(area.Right - Width - ScreenGap, area.Top + ScreenGap);

            Controls.Add(new Label { Text = text, ForeColor = Color.Gainsboro, AutoEllipsis = true,
                                     Location = new Point(18, 38), Size = new Size(310, 22) });
            Controls.Add(new Label { Text = title, ForeColor = Color.White, AutoEllipsis = true,
                                     Font = new Font(Font.FontFamily, 10f, FontStyle.Bold),
                                     Location = new Point(18, 12), Size = new Size(310, 22) });
            Controls.Add(new Panel { BackColor = kind, Dock = DockStyle.Left, Width = 5 });

            _timer.Interval = ms;
            _timer.Tick += (s, e) => Close();
        }

        /// <summary>
        /// Shown without activation, so the window the user is typing in keeps the focus.
        /// </summary>
        protected override bool ShowWithoutActivation => true;

        public static void Notify(string title, string text, Color kind, int ms = DefaultMs)
        {
            _current?.Close();
            _current = new ToastForm(title, text, kind, ms);
            _current.Show();
            _current._timer.Start();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _timer.Dispose();
            if (_current == this) _current = null;
            base.OnFormClosed(e);
        }
    }
}
