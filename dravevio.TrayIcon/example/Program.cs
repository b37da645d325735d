using System;
using System.IO;
using System.Windows.Forms;
using dravevio.TrayIcon;

namespace dravevio.TrayIcon.Example
{
    /// <summary>
    /// Puts the tray icon up with a status tooltip, a balloon and two menu entries (Restore, Quit). It ends with
    /// the Quit entry, or after the number of seconds given as the first argument.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // The wrapper loads its icon from Resources/ under the working folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            var tray = new TrayIconWrapper("dravevio.io", "Telemetry client running in background.", "Resources/favicon_32x32.ico",
                () => Console.WriteLine("Tray icon clicked"),
                () => Console.WriteLine("Tray icon double-clicked"));
            tray.AddContextMenuEntry("Restore", (s, e) => Console.WriteLine("Restore chosen"));
            tray.AddContextMenuEntry("Quit", (s, e) => Application.Exit());
            tray.ToolTip = "Waiting for Game Data";
            tray.Show();
            tray.ShowBalloonTip(5, () => Console.WriteLine("Balloon clicked"));
            Console.WriteLine($"Tray icon shown: {tray.ToolTip}");

            if (args.Length > 0 && int.TryParse(args[0], out int seconds))
            {
                var timer = new Timer { Interval = seconds * 1000 };
                timer.Tick += (s, e) => Application.Exit();
                timer.Start();
            }

            Application.Run();
            tray.Hide();
            Console.WriteLine("Tray icon removed");
        }
    }
}
