/*
 * Entry point that sets process-wide networking and display options. It then either renders a
 * one-off preview of the main form from the given argument, or removes a leftover launcher
 * executable and runs the main form.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace StardevLauncher
{
    internal static class Program
    {
        [DllImport("user32.dll")] private static extern bool SetProcessDPIAware();

        [STAThread]
        private static void Main(string[] args)
        {
            // OR-ing in TLS 1.2 keeps any protocols already enabled while allowing HTTPS hosts
            // that require it.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            // Called before any window exists, so Windows does not bitmap-scale the forms on
            // high-DPI screens.
            SetProcessDPIAware();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Sadece görsel önizleme: StardevLauncher.exe --preview mod.png [gunduz|gece]
            if (args.Length >= 2 && args[0] == "--preview")
            {
                // A third argument of "gece" forces night, any other value forces day, and no
                // third argument passes null.
                bool? forceNight = args.Length >= 3 ? args[2] == "gece" : null;
                using (var form = new MainForm(forceNight))
                    form.RenderPreview(args[1]);
                return;
            }

            // Runs before the main form, so the .old copy left by a previous self-update is
            // removed at startup.
            SelfUpdater.CleanupOldVersion();
            Application.Run(new MainForm(null));
        }
    }
}
