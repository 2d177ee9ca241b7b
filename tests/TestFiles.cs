/*
 * Helpers shared by the tests: writes small .flp files event by event (FLhd header, then an FLdt
 * chunk) and zips, makes temp folders, finds a form's controls and pumps its messages while waiting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Forms, Lang.Current and the settings file are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlOverlay.Tests
{
    static class TestFiles
    {
        public static byte[] FlpBytes(params byte[][] events)
        {
            byte[] data = events.SelectMany(e => e).ToArray();
            var bytes = new List<byte>(Encoding.ASCII.GetBytes("FLhd"));
            bytes.AddRange(BitConverter.GetBytes(6));
            bytes.AddRange(BitConverter.GetBytes((short)0));     // format
            bytes.AddRange(BitConverter.GetBytes((short)1));     // channels
            bytes.AddRange(BitConverter.GetBytes((short)96));    // ppq
            bytes.AddRange(Encoding.ASCII.GetBytes("FLdt"));
            bytes.AddRange(BitConverter.GetBytes(data.Length));
            bytes.AddRange(data);
            return bytes.ToArray();
        }

        /// <summary>
        /// A text event in UTF-16 with its terminator; lengths stay under 128, so one varint byte.
        /// </summary>
        public static byte[] Text(int id, string text)
        {
            byte[] s = Encoding.Unicode.GetBytes(text + "\0");
            return new[] { (byte)id, (byte)s.Length }.Concat(s).ToArray();
        }

        public static byte[] Word(int id, int value) => new[] { (byte)id }.Concat(BitConverter.GetBytes((ushort)value)).ToArray();
        public static byte[] Dword(int id, int value) => new[] { (byte)id }.Concat(BitConverter.GetBytes(value)).ToArray();

        /// <summary>
        /// A project with a title, a precise tempo and plugin names.
        /// </summary>
        public static byte[] Project(string title, double bpm, params string[] plugins) =>
            FlpBytes(new[] { Dword(156, (int)(bpm * 1000)), Text(194, title) }
                .Concat(plugins.Select(p => Text(201, p))).ToArray());

        public static void Zip(string path, params (string entry, byte[] bytes)[] entries)
        {
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
                foreach (var (entry, bytes) in entries)
                    using (var s = archive.CreateEntry(entry).Open())
                        s.Write(bytes, 0, bytes.Length);
        }

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "floverlay-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static List<string> Names(ListView list) => list.Items.Cast<ListViewItem>().Select(i => i.Text).ToList();

        /// <summary>
        /// A form whose scan, started on this folder, has listed these names. The walk goes on
        /// into the drives until the form closes.
        /// </summary>
        public static OverlayForm ScannedForm(string root, params string[] names)
        {
            var form = new OverlayForm();
            Assert.NotEqual(IntPtr.Zero, form.Handle);    // finds reach the list through the window's messages
            form.Scan(new[] { root });
            var list = Find<ListView>(form, "list");
            Assert.True(PumpUntil(() => names.All(Names(list).Contains)));
            return form;
        }

        public static T Find<T>(Control root, string name) where T : Control => (T)root.Controls.Find(name, true).Single();

        public static IEnumerable<string> Texts(Control root) =>
            root.Controls.Cast<Control>().SelectMany(c => new[] { c.Text }.Concat(Texts(c)));

        /// <summary>
        /// Runs the form's messages until the condition holds or the time is up.
        /// </summary>
        public static bool PumpUntil(Func<bool> done, int ms = 10000)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                if (clock.ElapsedMilliseconds > ms) return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
