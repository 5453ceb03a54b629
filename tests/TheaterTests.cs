using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace Zion.Tests;

/// <summary>Jobs 5 (theater) and 6 (finished page) of DESIGN.md and the rules they rest on, each a run
/// of the host program started with a launch link to a title (its preview opens over the home lobby)
/// whose OK plays it: ocean (20 s, subtitles), forest (12 s, Atmos logo), city (8 s, next is ocean).
/// A click is followed by looking away ("look 0 60") so the gaze's dwell does not click again.</summary>
public class TheaterTests
{
    const string Away = "look 0 60\n";
    /// <summary>OK on the preview; the video is about 2 s in when the script goes on.</summary>
    const string Play = "wait 10\nlookat PreviewPlay\nclick\n" + Away + "wait 4\n";
    /// <summary>Clicks the hotspot below the gaze, which opens the controls.</summary>
    const string Open = "look 0 -60\nclick\nwait 0.7\n";
    const string Close = "lookat CloseButton\nclick\nwait 1.2\n";
    static string Press(string button, double wait) => "lookat " + button + "\nclick\n" + Away + "wait " + wait.ToString(CultureInfo.InvariantCulture) + "\n";

    /// <summary>What each "show" printed, in order.</summary>
    static string[] Screens(string output) => output.Split("== screen").Skip(1).Select(s => s.Substring(0, s.IndexOf("\n==\n", StringComparison.Ordinal))).ToArray();
    static int Count(string output, string text) => Regex.Matches(output, Regex.Escape(text)).Count;
    static string Sent(string json) => "<- " + json;
    static string Click(string action) => Sent("{\"UsageAction\":\"" + action + "\",\"MessageType\":\"UsageEventClick\"}");
    static readonly string PlayVideo = Sent("{\"MessageType\":\"PlayVideo\"}");
    static int After(string output, string text, string marker) => output.IndexOf(text, output.IndexOf(marker, StringComparison.Ordinal), StringComparison.Ordinal);
    /// <summary>The numbers sent under a key in messages of a type, in order.</summary>
    static double[] Values(string output, string key, string type) =>
        Regex.Matches(output, "<- \\{\"" + key + "\":([0-9.Ee-]+),\"MessageType\":\"" + type + "\"\\}")
            .Select(m => double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
    const string Row = "Zion/Theater/VideoControls/Controls/Row/";
    const string Hotspot = "Zion/Theater/PlaybackHotspot/HotspotTarget [Button]";   // shown while the controls are closed
    const string Finished = "Zion/Theater/VideoFinished/FinishedPanel/";

    /// <summary>OK plays the title on the sphere with the loading page until it is ready; the hotspot
    /// opens the controls; play/pause pauses (with its status) and resumes; the seek bar's hover
    /// shows the thumbnail with its time and clicking it seeks there.</summary>
    [Fact]
    public void TheaterPlaysTheTitleAndItsControlsPauseResumeAndSeekByTheThumbnail()
    {
        var output = HostRun.Run(Play + "show\n" + Open + Press("PlayPauseButton", 1) + "show\n" + Press("PlayPauseButton", 1.2)
            + Open + "lookat SeekButton\nclick\nwait 0.7\nlookat SeekBar\nwait 0.2\nlookat SeekPreview\nshow\nclick\n" + Away + "wait 1\nshow",
            "--link", "title/ocean");
        var screens = Screens(output);
        Assert.True(After(output, PlayVideo, "> lookat PreviewPlay") > 0);
        Assert.Contains("VideoLoadingPage ShowLoading Ocean Dive", output);
        Assert.Contains("theater: playing", screens[0]);
        Assert.Matches(Regex.Escape(Row + "PlayTime [Text: 00:0") + "[0-4]/00:20]", screens[0]);
        Assert.Contains(Hotspot, screens[0]);
        Assert.Contains(Click("UsageActionPlaybackUIActivate"), output);

        Assert.Equal(1, Count(output, Sent("{\"MessageType\":\"PauseVideo\"}")));
        Assert.Contains("Zion/ZionStatusManager/Status/StatusText [Text: Paused]", screens[1]);
        Assert.Contains("theater: paused", screens[1]);
        Assert.True(After(output, Sent("{\"MessageType\":\"ResumeVideo\"}"), "[Text: Paused]") > 0);

        Assert.Contains(Row + "SeekParent/SeekThumbnailBar/SeekPreview/SeekTime [Text: 00:10/00:20]", screens[2]);
        Assert.Contains("gaze: " + Row + "SeekParent/SeekThumbnailBar/SeekPreview", screens[2]);
        var seek = Values(output, "SeekPercentage", "Seek");
        Assert.Single(seek);
        Assert.InRange(seek[0], 0.49, 0.51);
        Assert.Matches(Regex.Escape(Row + "PlayTime [Text: 00:1") + "[0-2]/00:20]", screens[3]);
        Assert.Contains("theater: playing", screens[3]);
    }

    /// <summary>The volume bar sets the level where it is clicked (unmuting) and its far left mutes
    /// with the muted status and no level; quality sends the chosen value; the recenter button
    /// recenters and closes the controls.</summary>
    [Fact]
    public void VolumeBarSetsTheLevelOrMutesAtItsLeftEndQualityIsSentAndRecenterClosesTheControls()
    {
        var output = HostRun.Run(Play + Open + "lookat VolumeButton\nclick\nwait 0.7\nlookat VolumeBar\nwait 0.2\nlookat VolumeSet\nclick\nwait 0.3\n"
            + "look -13.8 -40.5\nwait 0.3\nlookat VolumeSet\nclick\n" + Away + "wait 0.5\nshow\n" + Close
            + Open + "lookat QualityButton\nclick\nwait 0.7\n" + Press("High", 0.5) + Close
            + Open + Press("RecenterButton", 1.2) + "show", "--link", "title/ocean");
        var screens = Screens(output);
        var levels = Values(output, "SetVolumeValue", "SetVolume");
        Assert.Single(levels);
        Assert.InRange(levels[0], 0.49, 0.51);
        Assert.True(output.IndexOf(Sent("{\"MessageType\":\"Unmute\"}")) < output.IndexOf("\"MessageType\":\"SetVolume\""));
        Assert.True(After(output, Sent("{\"MessageType\":\"Mute\"}"), "> look -13.8 -40.5") > 0);
        Assert.Contains("Zion/ZionStatusManager/Status/StatusText [Text: Muted]", screens[0]);
        Assert.Contains(Sent("{\"SetQualityValue\":\"SetQualityValueHigh\",\"MessageType\":\"SetQuality\"}"), output);
        Assert.True(After(output, Click("UsageActionRecenter"), "> lookat RecenterButton") > 0);
        Assert.Contains(Hotspot, screens[1]);
        Assert.Contains("theater: playing", screens[1]);
    }

    /// <summary>Subtitles on show the .srt line of the moment and tell the plugin the preference; off
    /// hides them, and a later line does not bring them back.</summary>
    [Fact]
    public void SubtitlesOnShowTheLineOfTheMomentAndOffHidesThem()
    {
        var output = HostRun.Run("wait 10\nlookat PreviewPlay\nclick\n" + Away + "wait 3\n" + Open + "lookat SubtitlesButton\nclick\n" + Away + Close
            + "wait 4\nshow\n" + Open + "lookat SubtitlesButton\nclick\n" + Away + Close + "wait 4.5\nshow", "--link", "title/ocean");
        var screens = Screens(output);
        Assert.Contains(Sent("{\"SubtitlePreference\":true,\"MessageType\":\"SetSubtitlePreference\"}"), output);
        Assert.Contains("Zion/Theater/Subtitles/SubtitleText [Text: Fish gather near the surface.]", screens[0]);
        Assert.Contains(Sent("{\"SubtitlePreference\":false,\"MessageType\":\"SetSubtitlePreference\"}"), output);
        Assert.Matches(Regex.Escape(Row + "PlayTime [Text: 00:1") + "[2-7]/00:20]", screens[1]);
        Assert.DoesNotContain("SubtitleText", screens[1]);
    }

    /// <summary>Exit asks first: cancel keeps the video playing, OK stops it and returns to the lobby.
    /// A title without subtitles has no subtitles button.</summary>
    [Fact]
    public void ExitAsksFirstCancelKeepsPlayingAndOkStopsBackToTheLobby()
    {
        var output = HostRun.Run(Play + Open + Press("ExitButton", 0.5) + "show\n" + Press("Cancel", 0.5) + "show\n"
            + Open + Press("ExitButton", 0.5) + Press("OK", 3) + "show", "--link", "title/forest");
        var screens = Screens(output);
        Assert.Contains("DialogPrompt/Dialog/Background/Message [Text: Exit this video?]", screens[0]);
        Assert.Contains(Row + "ExitButton [Button]", screens[0]);
        Assert.DoesNotContain("SubtitlesButton", screens[0]);
        Assert.DoesNotContain("Exit this video?", screens[1]);
        Assert.Contains("theater: playing", screens[1]);
        Assert.Equal(1, Count(output, Sent("{\"MessageType\":\"StopVideo\"}")));
        Assert.True(After(output, Sent("{\"MessageType\":\"StopVideo\"}"), "> lookat OK") > 0);
        Assert.Contains(Sent("{\"MessageType\":\"NavBackToLobby\"}"), output);
        Assert.Contains("lobby: home; theater: no", screens[2]);
    }

    /// <summary>While the video buffers, play/pause does not answer; once buffering stops it pauses.</summary>
    [Fact]
    public void BufferingLocksPlayPauseUntilItStops()
    {
        var output = HostRun.Run(Play + Open + "raise {\"MessageType\":\"OnBufferStarted\"}\nwait 0.3\n" + Press("PlayPauseButton", 1.2)
            + "raise {\"MessageType\":\"OnBufferStopped\"}\nwait 0.3\n" + Open + Press("PlayPauseButton", 1) + "show", "--link", "title/ocean");
        int stopped = output.IndexOf("> raise {\"MessageType\":\"OnBufferStopped\"}");
        Assert.True(stopped > 0);
        Assert.DoesNotContain("\"MessageType\":\"PauseVideo\"", output.Substring(0, stopped));
        Assert.Equal(1, Count(output, Sent("{\"MessageType\":\"PauseVideo\"}")));
        Assert.Contains("theater: paused", HostRun.LastScreen(output));
    }

    /// <summary>After the end the finished page offers replay, play next (counting down) and stop;
    /// replay plays the title again; stop returns to the lobby and the countdown plays nothing.</summary>
    [Fact]
    public void FinishedPageReplaysAndStopReturnsToTheLobbyWithoutPlayingNext()
    {
        var output = HostRun.Run(Play + "wait 7\nshow\n" + Press("Replay", 2) + "show\nwait 7.5\nshow\n" + Press("Stop", 7) + "show",
            "--link", "title/city");
        var screens = Screens(output);
        Assert.Contains(Finished + "ReplayButton/Label [Text: Replay]", screens[0]);
        Assert.Contains(Finished + "PlayNextButton/Label [Text: Play Next]", screens[0]);
        Assert.Contains(Finished + "StopButton/Label [Text: Stop]", screens[0]);
        Assert.Contains(Finished + "NextTitle/Text [Text: Ocean Dive]", screens[0]);
        Assert.Matches(Regex.Escape(Finished + "TimeToPlayNext [Text: In ") + "[1-5] sec]", screens[0]);
        Assert.Contains(Click("UsageActionReplay"), output);
        Assert.True(After(output, PlayVideo, "> lookat Replay") > 0);
        Assert.DoesNotContain(Finished, screens[1]);
        Assert.Matches(Regex.Escape(Row + "PlayTime [Text: 00:0") + "[0-3]/00:08]", screens[1]);
        Assert.Contains("sphere: $MERCATOR_STEREO_surface", screens[1]);
        Assert.Contains(Finished + "StopButton [Button]", screens[2]);
        Assert.Contains(Sent("{\"MessageType\":\"NavBackToLobby\"}"), output);
        Assert.Contains("lobby: home; theater: no", screens[3]);
        Assert.Equal(2, Count(output, PlayVideo));
        Assert.DoesNotContain("UsageActionPlayNext", output);
    }

    /// <summary>Left alone, the finished page's countdown plays the next title in the theater.</summary>
    [Fact]
    public void FinishedPageCountdownPlaysTheNextTitle()
    {
        var output = HostRun.Run(Play + "wait 14\nshow", "--link", "title/city");
        int finished = output.IndexOf("\"MessageType\":\"OnVideoFinished\"");
        Assert.True(finished > 0);
        Assert.True(output.IndexOf(Sent("{\"UsageAction\":\"UsageActionPlayNext\","), finished) > 0);
        Assert.True(output.IndexOf(Sent("{\"FetchURL\":\"title/ocean\",\"FetchContainerURL\":\"playlist/Places\",\"FetchIsPrefetch\":false,\"MessageType\":\"Fetch\"}"), finished) > 0);
        Assert.True(output.IndexOf("VideoLoadingPage ShowLoading Ocean Dive", finished) > 0);
        Assert.True(output.IndexOf(PlayVideo, finished) > 0);
        var screen = HostRun.LastScreen(output);
        Assert.DoesNotContain(Finished, screen);
        Assert.Matches(Regex.Escape(Row + "PlayTime [Text: 00:0") + "\\d/00:20]", screen);
        Assert.Contains("theater: playing", screen);
        // the sphere takes the next title's layout (ocean: 5)
        Assert.Contains("sphere: $" + (Elbevan.Zion.ZionMedia.PanoramaLayout)5 + "_surface", screen);
    }

    /// <summary>A video over an hour long shows its hours in the play time, as minutes.</summary>
    [Fact]
    public void PlayTimeCountsTheHoursOfALongVideo()
    {
        var output = HostRun.RunOnServerCopy(Path.Combine("title", "city.json"),
            json => json.Replace("\"duration\": 8.0", "\"duration\": 3725.0"), Play + "show", "--link", "title/city");
        Assert.Matches(Regex.Escape(Row + "PlayTime [Text: 00:0") + "[0-4]/62:05]", HostRun.LastScreen(output));
    }

    /// <summary>Job 10 in the theater: pausing the app pauses the playing video.</summary>
    [Fact]
    public void PausingTheAppPausesThePlayingVideo()
    {
        var output = HostRun.Run(Play + "pause\nwait 0.5\nshow\nresume", "--link", "title/ocean");
        Assert.True(After(output, Sent("{\"MessageType\":\"PauseVideo\"}"), "> pause") > 0);
        Assert.Contains(Sent("{\"MessageType\":\"PauseAppActivity\"}"), output);
        Assert.Contains("theater: paused", HostRun.LastScreen(output));
    }

    /// <summary>The transition into the theater reports each of its steps, the end of the fade-out too.</summary>
    [Fact]
    public void TransitionToTheVideoReportsEveryStep()
    {
        var output = HostRun.Run(Play, "--link", "title/city");
        var steps = Regex.Matches(output, "OnTransitionWorldToVideo (\\w+) Time").Select(m => m.Groups[1].Value);
        Assert.Equal("OnTransitionOutStart OnTransitionOut OnTransitionOutEnd OnTransitionMiddle OnTransitionInStart OnTransitionIn OnTransitionInEnd",
            string.Join(" ", steps));
    }
}
