using System.Text.RegularExpressions;
using Xunit;

namespace Zion.Tests;

/// <summary>Jobs 3 (lobby), 4 (preview) and 8 (deep link) of DESIGN.md and the rules they rest on, each
/// a run of the host program with a script. A click is followed by looking away ("look 0 60") so the
/// gaze's dwell does not click the same button again during the wait.</summary>
public class LobbyTests
{
    const string Start = "wait 9\n";   // the lobby takes input once its entry transition has ended (about 7 s)
    const string Away = "look 0 60\n";
    const string Gallery = "Zion/Lobby/Gallery/ArcLayoutWidgetGroup(Clone)/";
    const string Mosaic = Gallery + "ZionContainerMosaic(Clone)/LocalTransform/";
    const string MoreGrid = "Zion/Lobby/MoreView/PlaylistViewRoot/ZionScrollGrid(Clone)/LocalTransform/";
    /// <summary>Hovers a tile (by its title, or by a "look" at it) and clicks the button its hover shows.</summary>
    static string Open(string tile) => (tile.StartsWith("look ") ? tile : "lookat " + tile) + "\nwait 0.5\nlookat TwoStateButton(Clone)\nclick\n" + Away;
    const string NatureWorldTile = "look 10 0";   // right of the centre; "Nature World" by name is the nav bar's button
    static string Press(string button, double wait) => "lookat " + button + "\nclick\n" + Away + "wait " + wait + "\n";
    const string GlobalNav = "lookat GlobalNavControls\nwait 1\n";
    const string Unlock = "lookat Secret0\nclick\nlookat Secret2\nclick\nlookat Secret1\nclick\nlookat Secret2\nclick\n" + Away;

    static string[] Screens(string output) => output.Split("== screen").Skip(1).ToArray();
    static int Count(string output, string text) => Regex.Matches(output, Regex.Escape(text)).Count;
    static string Sent(string json) => "<- " + json;
    static string EnterLobby(string id) => Sent("{\"LobbyID\":\"" + id + "\",\"MessageType\":\"EnterLobby\"}");
    static string Fetch(string url, string container) => Sent("{\"FetchURL\":\"" + url + "\",\"FetchContainerURL\":"
        + (container == null ? "null" : "\"" + container + "\"") + ",\"FetchIsPrefetch\":false,\"MessageType\":\"Fetch\"}");

    [Fact]
    public void LobbyLaysOutTheHomeTilesAndHoverOffersTheTileButton()
    {
        var output = HostRun.Run(Start + Away + "wait 1\nshow\nlookat Forest Walk\nwait 0.5\nshow");
        var screens = Screens(output);
        Assert.Contains(Mosaic + "TitleCanvas/Header [Text: Featured]", screens[0]);
        Assert.Contains(Mosaic + "Featured/Panel-Image(Clone)/ThumbCanvas/Title [Text: Forest Walk]", screens[0]);
        Assert.Contains(Mosaic + "Featured/Panel-Image(Clone)/ThumbCanvas/Title [Text: Nature World]", screens[0]);
        Assert.Contains(Mosaic + "MoreButton(Clone)/Count [Text: 3]", screens[0]);
        Assert.Contains(Gallery + "ZionContainerGrid(Clone)/LocalTransform/Places/Row(Clone)/Panel-Image(Clone)/ThumbCanvas/Title [Text: City Lights]", screens[0]);
        Assert.Contains(Gallery + "Worlds/Nature World [Button]", screens[0]);
        Assert.Equal(3, Count(screens[0], "Zion/Lobby/GalleryScroll/Dots/GalleryDot(Clone) [Button]"));
        Assert.Contains(Sent("{\"DownloadURL\":\"/images/thumb-forest.png\",\"ForceRefetch\":false,\"MessageType\":\"Download\"}"), output);
        Assert.DoesNotContain("TwoStateButton", screens[0]);
        Assert.Contains(Mosaic + "Featured/Panel-Image(Clone)/TwoStateButton(Clone) [Button]", screens[1]);
        Assert.Contains("gaze: " + Mosaic + "Featured/Panel-Image(Clone)", screens[1]);
    }

    [Fact]
    public void TileOpensThePreviewOfItsFetchedTitle()
    {
        var output = HostRun.Run(Start + Open("Forest Walk") + "wait 2\nshow");
        var screen = HostRun.LastScreen(output);
        Assert.Contains(Sent("{\"UsageAction\":\"UsageActionPlaylistItemTwoStateSelect\",\"UsageInfoItemID\":\"Forest Walk\",\"MessageType\":\"UsageEventClick\"}"), output);
        Assert.Contains(Fetch("title/forest", "playlist/Featured"), output);
        Assert.Contains(Sent("{\"DownloadURL\":\"images/poster.png\",\"ForceRefetch\":false,\"MessageType\":\"Download\"}"), output);
        Assert.Contains("PreviewDialog/Selected/Title/Text [Text: Forest Walk]", screen);
        Assert.Contains("PreviewDialog/Selected/Description [Text: Morning light between the trees.]", screen);
        Assert.Contains("PreviewDialog/Selected/Duration [Text: 00:12]", screen);
        Assert.Contains("PreviewDialog/Related/NextTitle [Text: City Lights]", screen);
        Assert.DoesNotContain(Gallery, screen);
    }

    [Fact]
    public void LaunchLinkToATitleOpensItsPreviewOverTheHomeLobby()
    {
        var output = HostRun.Run("wait 11\nshow", "--link", "title/forest");
        var screen = HostRun.LastScreen(output);
        Assert.True(output.IndexOf(EnterLobby("home")) < output.IndexOf("\"MessageType\":\"OnAppLaunchedWithDeepLink\""));
        Assert.Contains(Fetch("title/forest", null), output);
        Assert.Contains("PreviewDialog/Selected/Title/Text [Text: Forest Walk]", screen);
        Assert.Contains("lobby: home", screen);
    }

    /// <summary>Cancel closes the preview back to the gallery without playing; play next previews the
    /// next title in place; OK on that one plays it in the theater.</summary>
    [Fact]
    public void PreviewCancelReturnsAndPlayNextPreviewsTheNextTitleThatOkPlays()
    {
        var output = HostRun.Run(Start + Open("Forest Walk") + "wait 2\n" + Press("PreviewCancel", 1) + "show\n"
            + Open("Forest Walk") + "wait 2\n" + Press("PlayNext", 2) + "show\n" + Press("PreviewPlay", 4) + "show");
        var screens = Screens(output);
        Assert.Contains(Sent("{\"MessageType\":\"NavBack\"}"), output);
        Assert.DoesNotContain("PreviewDialog", screens[0]);
        Assert.Contains(Mosaic + "Featured/Panel-Image(Clone)/ThumbCanvas/Title [Text: Forest Walk]", screens[0]);
        Assert.Contains("lobby: home; theater: no", screens[0]);
        Assert.Contains(Sent("{\"UsageAction\":\"UsageActionNextVideo\",\"UsageInfoItemID\":\"City Lights\",\"MessageType\":\"UsageEventClick\"}"), output);
        Assert.Contains("PreviewDialog/Selected/Title/Text [Text: City Lights]", screens[1]);
        Assert.Contains("PreviewDialog/Related/NextTitle [Text: Ocean Dive]", screens[1]);
        Assert.Equal(1, Count(output, Sent("{\"MessageType\":\"PlayVideo\"}")));
        Assert.True(output.IndexOf(Sent("{\"MessageType\":\"PlayVideo\"}")) > output.IndexOf("> lookat PreviewPlay"));
        Assert.Contains("theater: playing", screens[2]);
        Assert.DoesNotContain("PreviewDialog", screens[2]);
    }

    /// <summary>A tile leads to another lobby (fetched, no gallery scroll, no secret buttons); F5 is
    /// ignored until the debug mode is unlocked, then re-enters the current lobby; back returns home
    /// from the cache; the nav bar enters the lobby again and the global nav's home re-fetches home.</summary>
    [Fact]
    public void TileLeadsToAnotherLobbyWhereRefreshBackNavBarAndHomeWork()
    {
        var output = HostRun.Run(Start + "key F5\nwait 1\n" + Unlock + "wait 1\n" + Open(NatureWorldTile) + "wait 5\nshow\n"
            + "key F5\nwait 5\nshow\nkey Escape\nwait 5\nshow\n" + Press("Nature World", 5) + GlobalNav + Press("Navhome", 5) + "show");
        var screens = Screens(output);
        Assert.Contains(Fetch("lobby/nature", "playlist/Featured"), output);
        Assert.Contains("lobby: nature", screens[0]);
        Assert.Contains("ZionScrollGrid(Clone)/LocalTransform/Nature/Row(Clone)/Panel-Image(Clone)/ThumbCanvas/Title [Text: Home]", screens[0]);
        Assert.DoesNotContain("Secret", screens[0]);
        Assert.DoesNotContain("GalleryDot", screens[0]);
        Assert.Equal(2, Count(output.Substring(0, output.IndexOf("> key Escape")), EnterLobby("nature")));
        Assert.Contains("lobby: nature", screens[1]);
        Assert.Contains(Sent("{\"MessageType\":\"NavBack\"}"), output);
        Assert.Contains("lobby: home", screens[2]);
        Assert.Contains("Zion/Lobby/SecretButtons/Secret0 [Button]", screens[2]);
        Assert.Equal(3, Count(output, EnterLobby("home")));   // start (not F5 while locked), back, home
        Assert.Contains(Fetch("lobby/nature", "playlist/AllWorlds"), output);
        Assert.Matches("<- \\{\"FetchURL\":\"[^\"]*server/home\",\"FetchContainerURL\":null", output);
        Assert.Contains("lobby: home", screens[3]);
        Assert.Contains(Mosaic + "Featured/Panel-Image(Clone)/ThumbCanvas/Title [Text: Ocean Dive]", screens[3]);
    }

    /// <summary>Prev does nothing on the first page; next turns the arc to the next container and
    /// focuses it (the mosaic loses its more button and gets its recenter button); a dot jumps to its
    /// page; the recenter button turns back to its container.</summary>
    [Fact]
    public void GalleryScrollTurnsAndFocusesByArrowsDotsAndRecenter()
    {
        var output = HostRun.Run(Start + Press("GalleryPrev", 0.5) + "look 10 0\nwait 0.3\nshow\n" + Press("GalleryNext", 2)
            + "look 10 0\nwait 0.3\nshow\nlook 2.75 -19.8\nwait 0.3\nclick\n" + Away + "wait 2.5\n"
            + Press(Mosaic + "ToCenterButton(Clone)", 2.5) + "look 0 0\nwait 0.5\nshow");
        var screens = Screens(output);
        Assert.DoesNotContain("UsageActionGalleryScrollPrevious", output);
        Assert.Contains("gaze: " + Gallery + "ZionContainerMosaic(Clone)", screens[0]);
        Assert.Contains(Mosaic + "MoreButton(Clone) [Button]", screens[0]);
        Assert.Contains("\"UsageAction\":\"UsageActionGalleryScrollNext\"", output);
        Assert.Contains("gaze: " + Gallery + "ZionContainerGrid(Clone)", screens[1]);
        Assert.DoesNotContain(Mosaic + "MoreButton(Clone) [Button]", screens[1]);
        Assert.Contains(Mosaic + "ToCenterButton(Clone) [Button]", screens[1]);
        Assert.Contains("\"UsageAction\":\"UsageActionGalleryScrollJump\",\"UsageInfoIndex\":2,", output);
        Assert.Contains("\"UsageAction\":\"UsageActionGalleryScrollJump\",\"UsageInfoIndex\":0,", output);
        Assert.Contains("gaze: " + Gallery + "ZionContainerMosaic(Clone)", screens[2]);
        Assert.Contains(Mosaic + "MoreButton(Clone) [Button]", screens[2]);
    }

    /// <summary>The more view shows the container's playlist; a preview opened from it returns to it
    /// on Cancel, and Close returns to the gallery; all worlds opens in the same view and its tile
    /// enters that lobby.</summary>
    [Fact]
    public void MoreViewAndAllWorldsStackOverTheGalleryAndLeadOn()
    {
        var output = HostRun.Run(Start + Press("MoreButton(Clone)", 2) + "show\n" + Open("Forest Walk") + "wait 2\n"
            + Press("PreviewCancel", 1) + "show\n" + Press("MoreViewClose", 1) + "show\n" + GlobalNav + Press("Navallworlds", 3) + "show\n"
            + Open("Nature World") + "wait 5\nshow");
        var screens = Screens(output);
        Assert.Contains(Sent("{\"UsageInfoItemID\":\"Featured\",\"UsageInfoPlaylistID\":\"Featured\",\"MessageType\":\"UsageEventPlaylistViewEnter\"}"), output);
        Assert.Contains(MoreGrid + "TitleCanvas/Header [Text: Featured]", screens[0]);
        Assert.Contains(MoreGrid + "Stream/Row(Clone)/Panel-Image(Clone)/ThumbCanvas/Title [Text: Nature World]", screens[0]);
        Assert.DoesNotContain(Gallery, screens[0]);
        Assert.Contains(Fetch("title/forest", "playlist/Featured"), output);
        Assert.DoesNotContain("PreviewDialog", screens[1]);
        Assert.Contains(MoreGrid + "Stream/Row(Clone)/Panel-Image(Clone)/ThumbCanvas/Title [Text: Forest Walk]", screens[1]);
        Assert.DoesNotContain("MoreView", screens[2]);
        Assert.Contains(Mosaic + "TitleCanvas/Header [Text: Featured]", screens[2]);
        Assert.Matches("<- \\{\"FetchURL\":\"[^\"]*server/playlist/AllWorlds\"", output);
        Assert.Contains(MoreGrid + "TitleCanvas/Header [Text: All Worlds]", screens[3]);
        Assert.Contains(MoreGrid + "Stream/Row(Clone)/Panel-Image(Clone)/ThumbCanvas/Title [Text: Home]", screens[3]);
        Assert.Contains(Fetch("lobby/nature", "playlist/AllWorlds"), output);
        Assert.Contains("lobby: nature", screens[4]);
        Assert.DoesNotContain("MoreView", screens[4]);
    }

    /// <summary>Info shows the fetched flat partial; the privacy button hides while its dialog shows,
    /// Decline only closes it, Accept also opens the policy page.</summary>
    [Fact]
    public void InfoShowsThePartialAndPrivacyOpensThePolicyOnlyOnAccept()
    {
        var output = HostRun.Run(Start + Press("InfoButton", 2) + "show\n" + Press("InfoClose", 1) + Press("PrivacyButton", 1) + "show\n"
            + Press("PrivacyDecline", 1) + "show\n" + Press("PrivacyButton", 1) + Press("PrivacyAccept", 1) + "show");
        var screens = Screens(output);
        Assert.Matches("<- \\{\"FetchURL\":\"[^\"]*server/flatpartials/Info\"", output);
        Assert.Contains("InfoDialog/InfoText [Text: Zion plays 360 degree videos.", screens[0]);
        Assert.Contains("PrivacyDialog/Header [Text: Privacy Policy]", screens[1]);
        Assert.Contains("PrivacyDialog/PrivacyAccept/Text [Text: Accept]", screens[1]);
        Assert.DoesNotContain("InfoDialog", screens[1]);
        Assert.DoesNotContain("Zion/Lobby/PrivacyButton [Button]", screens[1]);
        Assert.DoesNotContain("PrivacyDialog", screens[2]);
        Assert.Contains("Zion/Lobby/PrivacyButton [Button]", screens[2]);
        Assert.Single(Regex.Matches(output, "OpenURL [^\\n]*server/privacy/"));
        Assert.True(output.IndexOf("OpenURL") > output.IndexOf("> lookat PrivacyAccept"));
        Assert.Contains("Zion/Lobby/PrivacyButton [Button]", screens[3]);
    }

    /// <summary>A launch link to a lobby enters it, and back goes home; a link that fails to fetch
    /// (here one arriving while the app runs) shows the fetch-failed prompt, whose OK leaves the lobby usable.</summary>
    [Fact]
    public void LaunchLinkToALobbyEntersItAndAFailingLinkShowsTheFetchError()
    {
        var output = HostRun.Run("wait 13\nshow\nkey Escape\nwait 5\n"
            + "raise {\"MessageType\":\"OnAppLaunchedWithDeepLink\",\"FetchURL\":\"title/missing\"}\nwait 1\nshow\n" + Press("OkButton", 1) + "show",
            "--link", "lobby/nature");
        var screens = Screens(output);
        Assert.Contains(Fetch("lobby/nature", null), output);
        Assert.Contains("lobby: nature", screens[0]);
        Assert.Contains("ZionScrollGrid(Clone)/LocalTransform/TitleCanvas/Header [Text: Nature]", screens[0]);
        Assert.Equal(2, Count(output, EnterLobby("home")));
        Assert.Contains(Fetch("title/missing", null), output);
        Assert.Contains("DialogPrompt/Dialog/Background/Message [Text: Could not load this content. Please try again.]", screens[1]);
        Assert.Contains("lobby: home", screens[1]);
        Assert.DoesNotContain("DialogPrompt", screens[2]);
        Assert.Contains(Mosaic + "Featured/Panel-Image(Clone)/ThumbCanvas/Title [Text: Forest Walk]", screens[2]);
        Assert.Contains("input: enabled", screens[2]);
    }

    /// <summary>An older-format (1.0) lobby naming a widget type the pool has no template for: that
    /// widget is skipped, and leaving the lobby clears it and builds home again.</summary>
    [Fact]
    public void OlderLayoutWidgetThePoolLacksIsSkippedAndBackHomeBuildsTheLobby()
    {
        var output = HostRun.RunOnServerCopy(Path.Combine("lobby", "nature.json"), json =>
        {
            var doc = (Dictionary<string, object>)MiniJSON.Json.Deserialize(json);
            var display = (Dictionary<string, object>)doc["display"];
            display["layout_version"] = "1.0";
            display["layout"] = MiniJSON.Json.Deserialize("{\"layouts\":[{\"type\":\"arc\",\"widgets\":[{\"type\":\"Gone\",\"name\":\"Gone\"},{\"type\":\"NavBar\",\"name\":\"Worlds\"}]}]}");
            return MiniJSON.Json.Serialize(doc);
        }, Start + Open(NatureWorldTile) + "wait 5\nshow\nkey Escape\nwait 5\nshow");
        var screens = Screens(output);
        Assert.Contains("lobby: nature", screens[0]);
        Assert.DoesNotContain("Exception", output);
        Assert.Contains("lobby: home", screens[1]);
        Assert.Contains(Mosaic + "Featured/Panel-Image(Clone)/ThumbCanvas/Title [Text: Forest Walk]", screens[1]);
        Assert.Contains("input: enabled", screens[1]);
    }

    /// <summary>Nav bar tabs faded out by the debug fade key (W) take the gaze again once a container's
    /// focus has moved them back into place (1 s, with dwell selection), not while they move.</summary>
    [Fact]
    public void NavBarTabsTakeTheGazeOnlyOnceBackInPlace()
    {
        var output = HostRun.Run(Start + Unlock + "wait 1\nkey W\nwait 1.5\nlook 0 0\nwait 0.1\nlookat Nature World\nwait 0.1\nshow\nwait 1.2\nshow");
        var screens = Screens(output);
        Assert.DoesNotContain("gaze: " + Gallery + "Worlds/Nature World", screens[0]);
        Assert.Contains("gaze: " + Gallery + "Worlds/Nature World", screens[1]);
    }

    /// <summary>Nav bar tabs whose active thumbnail fails to download are laid out without an error.</summary>
    [Fact]
    public void NavBarTabsWhoseActiveThumbnailFailsAreShownWithoutError()
    {
        var output = HostRun.RunOnServerCopy(Path.Combine("playlist", "AllWorlds.json"),
            json => json.Replace("\"thumb_active\": \"/images/thumb-lobby.png\"", "\"thumb_active\": \"/images/missing.png\""), Start + "show");
        Assert.Contains("download failed /images/missing.png", output);
        Assert.DoesNotContain("Exception", output);
        Assert.Contains(Gallery + "Worlds/Nature World [Button]", HostRun.LastScreen(output));
    }
}
