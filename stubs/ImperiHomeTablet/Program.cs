// Plain stand-in for an ImperiHome tablet (the Android app's Control API), not the real app.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace ImperiHomeTablet
{
    /// <summary>
    /// Reads port=, name= and camera=DEVID:NAME arguments (a camera with no colon uses its id as
    /// its name), runs a Tablet with them until Ctrl+C or end of standard input, and exits 2 with
    /// usage on an unknown argument.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8080;
            string name = "Tablet";
            Dictionary<string, string> cameras = new Dictionary<string, string>();
            foreach (string arg in args)
            {
                if (arg.StartsWith("port=", StringComparison.Ordinal))
                {
                    port = int.Parse(arg.Substring(5), CultureInfo.InvariantCulture);
                }
                else if (arg.StartsWith("name=", StringComparison.Ordinal))
                {
                    name = arg.Substring(5);
                }
                else if (arg.StartsWith("camera=", StringComparison.Ordinal))
                {
                    string value = arg.Substring(7);
                    int colon = value.IndexOf(':');
                    if (colon < 0)
                    {
                        cameras[value] = value;
                    }
                    else
                    {
                        cameras[value.Substring(0, colon)] = value.Substring(colon + 1);
                    }
                }
                else
                {
                    Console.Error.WriteLine("Unknown argument: " + arg);
                    Console.Error.WriteLine("Usage: ImperiHomeTablet [port=PORT] [name=NAME] [camera=DEVID:NAME]...");
                    return 2;
                }
            }

            using (ManualResetEvent done = new ManualResetEvent(false))
            using (Tablet tablet = new Tablet(port, name, cameras, Console.Out))
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    done.Set();
                };
                tablet.Start();
                Console.WriteLine("ImperiHome tablet stand-in \"{0}\" listening on http://127.0.0.1:{1}/", name, port);
                Thread reader = new Thread(() =>
                {
                    while (Console.In.ReadLine() != null)
                    {
                    }
                    done.Set();
                });
                reader.IsBackground = true;
                reader.Start();
                done.WaitOne();
                tablet.Stop();
            }
            return 0;
        }
    }
}
