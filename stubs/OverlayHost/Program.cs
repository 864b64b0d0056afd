// The example: does the ink host application's part and no more. It creates the overlay for an
// Office process, hands it the add-in's messages read from standard input, one a line as
// Key=Value pairs (Type=OverlayMessage SubType=showeraserbubble), and prints what the overlay
// sends back. Runs on Windows.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using PrinoVia;
using SMARTInkOverlayBase;

namespace OverlayHost
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            string processName = args.Length > 0 ? args[0] : "powerpnt";
            IOverlay overlay = new OfficeOverlay().CreateOverlay(new OverlayHelper(), new ProcessInfo(processName), new WindowTracker());
            if (overlay == null)
            {
                Console.Error.WriteLine("no overlay for " + processName);
                return 1;
            }
            OfficeOverlay officeOverlay = (OfficeOverlay)overlay;
            officeOverlay.WriteOverEnabled += enabled => Console.WriteLine("write-over enabled: " + enabled);
            overlay.Initialize();

            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    Dictionary<string, string> message = new Dictionary<string, string>();
                    foreach (string pair in line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        int equals = pair.IndexOf('=');
                        message[equals < 0 ? pair : pair.Substring(0, equals)] = equals < 0 ? "" : pair.Substring(equals + 1);
                    }
                    if (message.ContainsKey("Type"))
                    {
                        dispatcher.Invoke(() => officeOverlay.ProcessMessage(message));
                    }
                }
                dispatcher.Invoke(() =>
                {
                    overlay.Close();
                    dispatcher.InvokeShutdown();
                });
            });
            reader.IsBackground = true;
            reader.Start();
            Dispatcher.Run();
            return 0;
        }
    }
}
