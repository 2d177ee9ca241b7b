/*
 * Paints the producer stats that the overlay gathers: the totals, the tempo histogram, the top
 * plugins and the last 30 days of activity with the streak line. Its StatsData is filled on the
 * stats thread while it shows, so the overlay repaints it at each progress call and at the end.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace FlOverlay
{
    sealed class StatsView : Control
    {
        static readonly Color Accent = Color.FromArgb(255, 120, 40);

        public StatsView()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        public StatsData Data { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            StatsData d = Data;
            if (d == null) return;
            Graphics g = e.Graphics;
            using (var big = new Font(Font.FontFamily, 16f, FontStyle.Bold))
            using (var bold = new Font(Font.FontFamily, Font.Size, FontStyle.Bold))
            using (var text = new SolidBrush(ForeColor))
            using (var accent = new SolidBrush(Accent))
            {
                int x = 20, y = 8;
                g.DrawString(Lang.T("s_title"), big, text, x, y);
                y += 44;

                var tiles = new[]
                {
                    ("s_projects", d.TotalProjects.ToString()),
                    ("s_backups", d.TotalBackups.ToString()),
                    ("s_size", OverlayForm.SizeText(d.TotalSize)),
                    ("s_streak", d.StreakWeeks.ToString()),
                };
                for (int i = 0; i < tiles.Length; i++)
                {
                    g.DrawString(Lang.T(tiles[i].Item1), Font, Brushes.Gray, x + 200 * i, y);
                    g.DrawString(tiles[i].Item2, big, text, x + 200 * i, y + 16);
                }
                y += 60;
                if (!d.Complete)
                    g.DrawString(Lang.T("s_analysing") + "  " + d.ParsedDone + " / " + d.ParsedTotal, Font, Brushes.Gray, x, y);
                y += 26;

                // TEMPO: a bar per bin, with its count above and its label under it.
                g.DrawString(Lang.T("s_tempo"), bold, text, x, y);
                int top = y + 40, height = 100, most = Math.Max(1, d.BpmBins.Max());
                for (int i = 0; i < d.BpmBins.Length; i++)
                {
                    int bx = x + 42 * i, h = height * d.BpmBins[i] / most;
                    g.FillRectangle(accent, bx, top + height - h, 34, h);
                    if (d.BpmBins[i] > 0) g.DrawString(d.BpmBins[i].ToString(), Font, text, bx, top + height - h - 16);
                    g.DrawString(StatsData.BpmLabels[i], Font, Brushes.Gray, bx, top + height + 4);
                }

                // TOP PLUGINS, beside the tempo bars.
                int px = x + 460, py = y;
                g.DrawString(Lang.T("s_topplugins"), bold, text, px, py);
                foreach (var kv in d.TopPlugins)
                {
                    py += 20;
                    g.DrawString(kv.Key, Font, text, px, py);
                    g.DrawString(kv.Value.ToString(), Font, Brushes.Gray, px + 280, py);
                }

                // ACTIVITY: the last 30 days, today at the right.
                y = top + height + 34;
                g.DrawString(Lang.T("s_activity"), bold, text, x, y);
                int atop = y + 24, aheight = 60;
                int busiest = Math.Max(1, d.ActivityByDay.Values.DefaultIfEmpty(0).Max());
                for (int i = 0; i < 30; i++)
                {
                    d.ActivityByDay.TryGetValue(DateTime.Today.AddDays(i - 29), out int n);
                    int h = n == 0 ? 2 : Math.Max(4, aheight * n / busiest);
                    g.FillRectangle(n == 0 ? Brushes.LightGray : accent, x + 14 * i, atop + aheight - h, 10, h);
                }
                g.DrawString(Lang.T("s_streakline", d.StreakWeeks, d.ActiveDays30), Font, Brushes.Gray, x, atop + aheight + 8);
            }
        }
    }
}
