/*
 * Launches the add-in on a fresh host and checks what the launch does: the card's graph is built
 * and run, both hooks are armed and the default page is shown. Other tests put playback, a coming
 * recording, a running copy or a card error in the way and check what the host is told and whether
 * the application closes. The last test reads the page markup from the add-in's resources and
 * checks each binding against the model types.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using GarriRix;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.TV.Scheduling;
using Xunit;

public class LaunchTests : AddInTest
{
    private const string DefaultPage = "resx://GarriRix/GarriRix.Resources/NEWUI_Default";

    [Fact]
    public void LaunchRunsTheCardAndShowsThePage()
    {
        Launch();

        Assert.Contains("BuildATVGraph -> 0", Card);
        Assert.Equal(1, Root.averGraphAPI.getRoutePin(0));
        Assert.Matches(@"AVerGraph_Run graph=\d+ -> 0", Card);
        // Deliver returns 1 only when an armed hook takes the message, so these two lines show the
        // keyboard and mouse hooks are both set after the launch.
        Assert.Equal(1, Deliver(0x100, 'A'));
        Assert.Equal(1, Deliver(0x200, 5, 5));
        Assert.Equal(DefaultPage, Root.s_session.CurrentPage);
        // The running-check form must stay open, since a later launch looks for its window to
        // refuse a second start.
        Assert.Contains(System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>(), form => form.Text == "Gaming Plug-IN");
        Assert.Equal(0, closes);
    }

    [Fact]
    public void LaunchWhileTVPlaysStopsThePlaybackAndGoesOn()
    {
        // Setting PlayRate here already writes a rate-1 line, so the check looks for the rate-0
        // line that the add-in causes.
        MediaTransport transport = new MediaTransport { PlayState = PlayState.Playing, PlayRate = 1f };
        host.MediaCenterEnvironment.MediaExperience = new MediaExperience { Transport = transport };

        Launch();

        Assert.Equal(0f, transport.PlayRate);
        Assert.Contains("Host: play rate 0", Host);
        Assert.Contains("BuildATVGraph -> 0", Card);
        Assert.Equal(DefaultPage, Root.s_session.CurrentPage);
    }

    [Fact]
    public void ASecondLaunchWhileRunningWarnsAndEnds()
    {
        Launch();
        AddInHost second = new AddInHost();
        bool secondClosed = false;
        second.ApplicationContext.Closed += delegate { secondClosed = true; };

        // The second launch finds the first one's form, so it warns, closes only its own
        // application and builds no graph.
        new Root().Launch(second);
        // Both launches share this process: the second one's mark would keep Uninitialize from
        // ending the first.
        typeof(Root).GetField("re_enter", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);

        Assert.Contains("Plug-in is already running", Host);
        Assert.True(secondClosed);
        Assert.Equal(1, Card.Split('\n').Count(line => line.StartsWith("BuildATVGraph")));
    }

    /// <summary>
    /// A Miss event half an hour ahead gets the currently-recording warning and the launch ends. An
    /// Active one gets the going-to-record warning, and only a Yes answer lets the launch reach its
    /// page.
    /// </summary>
    [Theory]
    [InlineData(ScheduleEventStates.Miss, DialogResult.None, "Media Center is currently recording", false)]
    [InlineData(ScheduleEventStates.Active, DialogResult.No, "Media Center is going to record TV", false)]
    [InlineData(ScheduleEventStates.Active, DialogResult.Yes, "Media Center is going to record TV", true)]
    public void ARecordingStopsOrAsksBeforeTheVideo(ScheduleEventStates state, DialogResult answer, string warning, bool goesOn)
    {
        EventSchedule.Events.Add(new ScheduleEvent(DateTime.Now.AddMinutes(30), state));
        host.MediaCenterEnvironment.DialogAnswer = answer;

        Launch();

        Assert.Contains(warning, Host);
        Assert.Equal(goesOn, closes == 0);
        Assert.Equal(goesOn ? DefaultPage : null, Root.s_session.CurrentPage);
    }

    [Fact]
    public void AScheduleThatCannotBeReadAtTheFirstQueryDoesNotStopTheLaunch()
    {
        // A broken entry in the host's schedule makes every query throw, and no query has
        // answered before.
        EventSchedule.Events.Add(null);
        typeof(Root).Assembly.GetType("GarriRix.MediaCenter").GetField("myScheduleEvents", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        Launch();

        // Even with a schedule that cannot be read, no dialog is shown and the launch still
        // reaches the default page.
        Assert.DoesNotContain("Host dialog", Host);
        Assert.Equal(DefaultPage, Root.s_session.CurrentPage);
    }

    /// <summary>
    /// Each build error code and the run error have their own warning. After any of them the
    /// application closes exactly once and no page is opened.
    /// </summary>
    [Theory]
    [InlineData("AVERGRAPH_BUILD_ERROR", "-103", "Current used card is not DorteRo TV Tuner Card")]
    [InlineData("AVERGRAPH_BUILD_ERROR", "-101", "Can't find DorteRo Snapshot filter")]
    [InlineData("AVERGRAPH_BUILD_ERROR", "-104", "Can't find DorteRo TV Tuner Card")]
    [InlineData("AVERGRAPH_RUN_ERROR", "-1", "Device can't run")]
    public void ACardErrorAtStartWarnsAndCloses(string setting, string code, string warning)
    {
        Environment.SetEnvironmentVariable(setting, code);

        Launch();

        Assert.Contains(warning, Host);
        Assert.Equal(1, closes);
        Assert.Null(Root.s_session.CurrentPage);
    }

    [Fact]
    public void ThePagesBindOnlyWhatTheModelsHold()
    {
        foreach (string page in new[] { "NEWUI_Default", "NEWUI_FullWindow" })
        {
            string markup = Encoding.UTF8.GetString((byte[])new ResourceManager("GarriRix.Resources", typeof(Root).Assembly).GetObject(page));
            // Each [XBar.Name] or [Info.Name] binding in the markup must name a member of
            // NEWUI_XBarInfo or AVerTVCinfo, so renaming a model property without changing its
            // page fails here.
            foreach (Match bound in Regex.Matches(markup, @"\[(XBar|Info)\.(\w+)\]"))
                Assert.NotEmpty((bound.Groups[1].Value == "XBar" ? typeof(NEWUI_XBarInfo) : typeof(AVerTVCinfo)).GetMember(bound.Groups[2].Value));
        }
    }
}
