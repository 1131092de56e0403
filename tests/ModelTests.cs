/*
 * Drives the menu and info models that the pages bind, after a launch with a chosen input list,
 * and checks the colour controls' ranges without a launch.
 */
using System;
using GarriRix;
using Xunit;

/// <summary>The models that the pages bind, and the card's colour controls.</summary>
public class ModelTests : AddInTest
{
    [Fact]
    public void TheMenuOffersTheCardsInputsAndRoutesTheChoice()
    {
        // A tuner, two composite inputs, then a component input, which goes with S-Video.
        Environment.SetEnvironmentVariable("AVERGRAPH_INPUTS", "1,2,2,5");
        Launch();
        NEWUI_XBarInfo menu = new NEWUI_XBarInfo();

        Assert.Equal(new[] { "Composite Video", "S-Video" }, menu.SourceCategory);

        menu.MainMenuChosen = "Composite Video";
        Assert.True(menu.IsSubMenuVisible);
        Assert.Equal(new[] { "Composite Video 1", "Composite Video 2", "Cancel" }, menu.SubMenuOptions);
        menu.SubMenuChosen = "Composite Video 2";
        Assert.Equal(2, Root.averGraphAPI.getRoutePin(0));
        // Cancel leaves the route as it was.
        menu.SubMenuChosen = "Cancel";
        Assert.Equal(2, Root.averGraphAPI.getRoutePin(0));

        // With one input in the category, choosing it routes straight to position 3.
        menu.MainMenuChosen = "S-Video";
        Assert.Equal(3, menu.XBarIndex);
        Assert.Equal(3, Root.averGraphAPI.getRoutePin(0));
    }

    [Fact]
    public void ACategoryWithNoInputIsNotOffered()
    {
        // With no code 2 in the list, Composite Video is not offered, and the two S-Video inputs
        // get numbered entries.
        Environment.SetEnvironmentVariable("AVERGRAPH_INPUTS", "1,3,3");
        Launch();

        NEWUI_XBarInfo menu = new NEWUI_XBarInfo();

        Assert.Equal(new[] { "S-Video" }, menu.SourceCategory);
        menu.MainMenuChosen = "S-Video";
        Assert.Equal(new[] { "S-Video 1", "S-Video 2", "Cancel" }, menu.SubMenuOptions);
    }

    [Fact]
    public void TheFullWindowPageShowsTheLargeViewWithoutTheKeyboardHook()
    {
        Launch();

        new AVerTVCinfo().EnterFullWindowPage = true;

        Assert.Contains("large=1", Card);
        // On the full-window page the keyboard hook refuses messages (0), while the mouse hook
        // still takes them (1).
        Assert.Equal(0, Deliver(0x101, 'A'));
        Assert.Equal(1, Deliver(0x200, 5, 5));
    }

    [Fact]
    public void TheInputNamesAreNumberedByKindAndUnknownOnesLeftOut()
    {
        Environment.SetEnvironmentVariable("AVERGRAPH_INPUTS", "1,2,2,3,99");
        Launch();

        // Traced: 1 is the tuner, the two 2s become Composite Video 1 and 2, the single 3 stays
        // unnumbered, and 99 is dropped.
        Assert.Equal(new[] { "TV Signal", "Composite Video 1", "Composite Video 2", "S-Video" }, new XBarInfo().Info);
    }

    [Fact]
    public void TheColourControlsKeepAValueWithinItsRange()
    {
        AVerColorAPI colour = new AVerColorAPI();
        colour.init();
        int min, max, def, value;

        // Channel 0's default must lie strictly inside its range. Its maximum is kept, while one
        // past it or unknown channel 99 throws.
        colour.getColorRange(0, out min, out max, out def);
        colour.setVideoColor(0, max);

        Assert.True(min < def && def < max);
        Assert.Equal(max, colour.getVideoColor(0, out value));
        Assert.Throws<ArgumentException>(() => colour.setVideoColor(0, max + 1));
        Assert.Throws<ArgumentException>(() => colour.getVideoColor(99, out value));
    }
}
