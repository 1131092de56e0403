using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using GarriRix;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.TV.Scheduling;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Root and MediaCenter keep their state in statics, as in Media Center's process, so the tests
/// run one at a time in one collection. Each gets a new host, the card's default settings and a
/// log of what the card was told; at its end the add-in is closed and uninitialized.
/// </summary>
[Collection("Add-in")]
public abstract class AddInTest : IDisposable
{
    private readonly string log = Path.GetTempFileName();
    private readonly StringWriter output = new StringWriter();
    private readonly TextWriter console = Console.Out;
    protected readonly AddInHost host = new AddInHost();
    protected readonly Root root = new Root();
    protected int closes;

    [DllImport("libAVerGraphAPI.so")]
    private static extern int DeliverHookMessage(uint message, int a, int b);

    protected AddInTest()
    {
        foreach (string setting in new[] { "AVERGRAPH_INPUTS", "AVERGRAPH_DEVPATH", "AVERGRAPH_BUILD_ERROR", "AVERGRAPH_RUN_ERROR", "AVERGRAPH_WINDOW" })
            Environment.SetEnvironmentVariable(setting, null);
        Environment.SetEnvironmentVariable("AVERGRAPH_LOG", log);
        EventSchedule.Events.Clear();
        host.ApplicationContext.Closed += delegate { closes++; };
        Console.SetOut(output);
    }

    protected void Launch()
    {
        root.Initialize(new Dictionary<string, object>(), new Dictionary<string, object>());
        root.Launch(host);
    }

    /// <summary>What the card was told, a call a line.</summary>
    protected string Card
    {
        get { return File.ReadAllText(log); }
    }

    /// <summary>What the host showed: dialogs, pages, the close.</summary>
    protected string Host
    {
        get { return output.ToString(); }
    }

    /// <summary>Runs the UI thread, where the add-in's 500 ms timer ticks, until done or 5 s.</summary>
    protected static void RunUntil(Func<bool> done)
    {
        DateTime end = DateTime.Now.AddSeconds(5);
        while (!done() && DateTime.Now < end)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    /// <summary>Hands a message to the add-in's hook; 1 when an armed hook took it.</summary>
    protected static int Deliver(uint message, int a, int b = 0)
    {
        return DeliverHookMessage(message, a, b);
    }

    public void Dispose()
    {
        Root.exitPlugIn();
        root.Uninitialize();
        // The running-check form's window goes away once the UI thread runs.
        Application.DoEvents();
        Console.SetOut(console);
        File.Delete(log);
    }
}
