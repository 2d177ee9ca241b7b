/*
 * Starts the overlay by building the main form and loading the first command-line argument as a
 * project if that file exists. When the form is first shown, it reads the saved settings, sets the
 * language and shows a startup notice, then runs the message loop.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace FlOverlay
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var form = new OverlayForm();

            // A file passed on the command line loads straight away.
            var args = Environment.GetCommandLineArgs();
            // Index 0 holds the program's own path, so the project path is index 1; a path to a
            // missing file is silently ignored.
            if (args.Length > 1 && File.Exists(args[1]))
                form.LoadProject(args[1]);

            form.Shown += (s, e) =>
            {
                Settings st = Settings.Load();
                // This must run before the Lang.T calls below so the notice text uses the saved
                // language.
                Lang.Current = st.Language;
                // The hotkey notice stays up for 6000 ms; the ready notice passes no duration.
                if (st.HotkeyEnabled)
                    ToastForm.Notify(Lang.T("n_press", st.HotkeyDescription()),
                                     Lang.T("n_opensearch"), ToastForm.Warn, 6000);
                else
                    ToastForm.Notify(Lang.T("n_ready"),
                                     Lang.T("n_scanningfor"), ToastForm.Good);
            };
            Application.Run(form);
        }
    }
}
