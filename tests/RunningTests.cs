/*
 * Launches the add-in, then plays user and host while it runs: hook messages for keys and clicks,
 * a window size or foreground change picked up by the UI timer that RunUntil pumps, and schedule
 * changes. Each test checks the card log, the host output and the close count.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GarriRix;
using Microsoft.MediaCenter.TV.Scheduling;
using Xunit;

/// <summary>The add-in while it runs: the user's keys and clicks, the UI timer, the schedule.</summary>
public class RunningTests : AddInTest
{
    private const uint WM_KEYUP = 0x101;
    private const uint WM_LBUTTONDOWN = 0x201;

    [Fact]
    public void EscapeLeavesFullScreenAndBackCloses()
    {
        Launch();

        Deliver(WM_KEYUP, (int)Keys.Escape);
        Assert.Matches("AVerSetFullScreen graph=\\d+ on=0", Card);
        Assert.Equal(0, closes);

        // Back closes the application but leaves the graph running; stopping it and restoring the
        // window wait for Uninitialize.
        Deliver(WM_KEYUP, (int)Keys.Back);
        Assert.Equal(1, closes);
        Assert.DoesNotContain("AVerGraph_Stop", Card);

        root.Uninitialize();
        Assert.Contains("AVerGraph_Stop", Card);
        Assert.Contains("RestoreWMCPosition", Card);
    }

    /// <summary>
    /// With either device path the graph is stopped and destroyed at exit, but only the PCI path is
    /// routed back to input 0.
    /// </summary>
    [Theory]
    [InlineData(@"pci\ven_1a0a&dev_6200&subsys_0", true)]
    [InlineData(@"USB\VID_07CA&PID_0830\0", false)]
    public void TwoCardsAreStoppedAndDestroyedAtTheClose(string devicePath, bool routedBack)
    {
        Environment.SetEnvironmentVariable("AVERGRAPH_DEVPATH", devicePath);
        try
        {
            Launch();

            Root.exitPlugIn();

            Assert.Contains("AVerGraph_Stop graph=", Card);
            Assert.Contains("Destroy graph=", Card);
            Assert.Equal(routedBack, Regex.IsMatch(Card, @"SetRoutePin graph=\d+ output=0 input=0"));
        }
        finally
        {
            // The flags are static and outlive the test, so they go back to false here even when
            // an assertion fails.
            AVerGraphAPI.bNeedDestroyBeforeExit = AVerGraphAPI.bNeedStopWhileExit = false;
        }
    }

    [Fact]
    public void ALeftClickCloses()
    {
        Launch();

        Deliver(WM_LBUTTONDOWN, 100, 100);

        Assert.Equal(1, closes);
        // After the click closes the application, the keyboard hook no longer takes Back, so a
        // second close cannot follow.
        Assert.Equal(0, Deliver(WM_KEYUP, (int)Keys.Back));
    }

    [Fact]
    public void ANewWindowSizeMovesTheViewPort()
    {
        Launch();
        AVerTVCinfo info = new AVerTVCinfo();
        int moves = 0;
        info.PropertyChanged += (sender, property) => moves += property == "ViewPortLeftPosition" ? 1 : 0;
        // The first timer tick sets the view port. Counting from after that tick lets the size
        // change show as exactly one more move.
        RunUntil(() => moves > 0);
        Assert.Equal("Parent, 0.17", info.ViewPortLeftPosition);
        int before = moves;

        Environment.SetEnvironmentVariable("AVERGRAPH_WINDOW", "1024x768");
        RunUntil(() => moves > before);

        Assert.Equal(before + 1, moves);
        Assert.Equal("Parent, 0.07", info.ViewPortLeftPosition);
        Assert.Equal(0, closes);
    }

    [Fact]
    public void LeavingTheForegroundDestroysTheGraphAndCloses()
    {
        Launch();

        // On a later tick the timer sees the lost foreground, destroys the graph, clears
        // Root.averGraphAPI and closes.
        host.ApplicationContext.IsForegroundApplication = false;
        RunUntil(() => closes > 0);

        Assert.Contains("Destroy graph=", Card);
        Assert.Null(Root.averGraphAPI);
        Assert.NotEqual(0, closes);
    }

    [Fact]
    public void ARecordingWithinAMinuteStopsTheAddIn()
    {
        Launch();

        // An Active event 30 seconds ahead, added after the launch, is found on a timer tick and
        // makes the add-in warn and close.
        EventSchedule.Events.Add(new ScheduleEvent(DateTime.Now.AddSeconds(30), ScheduleEventStates.Active));
        RunUntil(() => closes > 0);

        Assert.Contains("Media Center is currently recording", Host);
        Assert.NotEqual(0, closes);
    }

    [Fact]
    public void AnEventMovingToActiveStopsTheAddIn()
    {
        Launch();

        // The state-changed event alone is enough; this event is never added to the schedule.
        EventSchedule.ChangeState(new ScheduleEvent(DateTime.Now.AddHours(1), ScheduleEventStates.Airing), ScheduleEventStates.Active);

        Assert.Contains("Media Center TV recording will start", Host);
        Assert.NotEqual(0, closes);
    }
}
