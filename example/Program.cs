// The host example: does Windows Media Center's part for the add-in, on the stand-ins. It loads
// GarriRix.Root, sets it going and hands it the user's keys and clicks typed on standard input.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using GarriRix;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.TV.Scheduling;
using DialogResult = Microsoft.MediaCenter.DialogResult;

namespace HostExample
{
    class Program
    {
        private const uint WM_KEYUP = 0x101;
        private const uint WM_LBUTTONDOWN = 0x201;

        // The card stand-in hands a message to the add-in's armed hook as Windows would.
        [DllImport("libAVerGraphAPI.so")]
        private static extern int DeliverHookMessage(uint message, int a, int b);

        // Usage: HostExample [--answer Yes|No] [--recording MINUTES]... [--playing]
        [STAThread]
        static void Main(string[] args)
        {
            AddInHost host = new AddInHost();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--playing")
                    host.MediaCenterEnvironment.MediaExperience = new MediaExperience { Transport = new MediaTransport { PlayState = PlayState.Playing, PlayRate = 1f } };
                else if (args[i] == "--answer" && i + 1 < args.Length)
                    host.MediaCenterEnvironment.DialogAnswer = (DialogResult)Enum.Parse(typeof(DialogResult), args[++i], true);
                else if (args[i] == "--recording" && i + 1 < args.Length)
                    EventSchedule.Events.Add(new ScheduleEvent(DateTime.Now.AddMinutes(double.Parse(args[++i])), ScheduleEventStates.Active));
            }

            Root root = new Root();
            bool closed = false;
            host.ApplicationContext.Closed += delegate { closed = true; Application.ExitThread(); };
            SynchronizationContext ui = new WindowsFormsSynchronizationContext();
            root.Initialize(new Dictionary<string, object> { { "Name", "GarriRix" } }, new Dictionary<string, object> { { "Title", "Gaming Plug-IN" } });
            root.Launch(host);
            if (!closed)
            {
                Console.WriteLine("Host: type Back, Escape or click X Y; end the input to leave");
                Thread input = new Thread(delegate ()
                {
                    string line;
                    while ((line = Console.ReadLine()) != null)
                        ui.Post(Deliver, line);
                    ui.Post(delegate { Application.ExitThread(); }, null);
                });
                input.IsBackground = true;
                input.Start();
                Application.Run();
            }
            root.Uninitialize();
            Console.WriteLine("Host: add-in uninitialized");
        }

        // A key name (Back, Escape) goes to the keyboard hook as a key-up, "click X Y" to the mouse
        // hook as a left-button-down.
        private static void Deliver(object line)
        {
            string[] words = ((string)line).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Keys key;
            int x, y;
            if (words.Length == 3 && words[0] == "click" && int.TryParse(words[1], out x) && int.TryParse(words[2], out y))
                DeliverHookMessage(WM_LBUTTONDOWN, x, y);
            else if (words.Length == 1 && Enum.TryParse(words[0], true, out key))
                DeliverHookMessage(WM_KEYUP, (int)key, 0);
            else
                Console.WriteLine("Host: not a key or a click: " + line);
        }
    }
}
