/*
 * Drives the whole app through HostRun.Run with a newline-separated script (network, wait, show,
 * tap, raise, pause, resume, lookat, click, key, keydown, keyup) plus optional command-line flags,
 * then searches the returned text. Each "show" adds a block opening with "== screen", and Screens
 * cuts these out in order, so screen indexes follow the order of the show commands. JSON lines
 * marked "<-" and markers such as "Application.Quit" are matched against the full output. The
 * remembered-choices test shares one temporary prefs file across two runs.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Zion.Tests;

/// <summary>Jobs 2 (Doorman), 7 (status and prompts from the plugin) and 10 (back key, exit dialog,
/// pause and resume), each run through the host, and the rules they rest on.</summary>
public class DoormanStatusTests
{
    /// <summary>
    /// The text is escaped, so JSON quotes and braces match literally; Regex.Matches counts
    /// non-overlapping occurrences.
    /// </summary>
    static int Count(string output, string text) => Regex.Matches(output, Regex.Escape(text)).Count;
    /// <summary>What each "show" printed, in order.</summary>
    static string[] Screens(string output) => output.Split("== screen").Skip(1).Select(s => s.Substring(0, s.IndexOf("\n==\n", StringComparison.Ordinal))).ToArray();
    const string Accept = "tap RightButton\nwait 0.5\npause\nresume\nwait 0.5\n";  // policy accepted, then the storage permission prompt is left

    [Fact]
    public void DoormanChecksTheNetworkTakesThePolicyAndEntersTheAppInTheChosenViewer()
    {
        // The five shows give screens 0 (no network), 1 (policy, after the restore), 2 (chooser,
        // after Accept), 3 (get ready, half a second after choosing the viewer) and 4 (home, six
        // seconds later).
        var output = HostRun.Run("network none\nwait 4\nshow\ntap LeftButton\nnetwork wifi\n"
            + "raise {\"MessageType\":\"OnNetworkRestored\"}\nwait 3\nshow\n" + Accept
            + "show\ntap DoormanChooserViewerButton\nwait 0.5\nshow\nwait 6\nshow", "--device", "cardboard");
        var screens = Screens(output);
        Assert.Contains("HeadingText [Text: No Network Found]", screens[0]);
        Assert.Contains("LeftButton/Text [Text: Settings]", screens[0]);
        Assert.Contains("RightButton/Text [Text: Continue]", screens[0]);
        Assert.Contains("<- {\"MessageType\":\"OpenNetworkSettings\"}", output);
        Assert.Contains("HeadingText [Text: Privacy Policy]", screens[1]);
        Assert.Contains("DoormanChooserViewerLabel [Text: VR Viewer]", screens[2]);
        Assert.Contains("DoormanChooserDeviceLabel [Text: Phone Only]", screens[2]);
        // VRMode true follows from tapping the viewer button rather than the phone button.
        Assert.Contains("<- {\"VRMode\":true,\"MessageType\":\"SetVRMode\"}", output);
        Assert.Contains("{\"LobbyID\":\"ZionInternalDoormanEnterAppLobby\",\"MessageType\":\"EnterLobby\"}", output);
        Assert.Contains("DoormanGetReadyTitle [Text: Get Ready]", screens[3]);
        Assert.Contains("vr mode: on; lobby: home; theater: no; input: enabled", screens[4]);
        Assert.DoesNotContain("DoormanCanvas", screens[4]);
    }

    [Fact]
    public void WithoutNetworkContinueAsksAgainAndDecliningThePolicyQuits()
    {
        // Continue is tapped twice, once with no network and once after wifi returns, which is why
        // the no-network lobby ID is expected exactly twice; LeftButton on the policy then
        // declines it.
        var output = HostRun.Run("network none\nwait 4\ntap RightButton\nwait 0.5\nshow\nnetwork wifi\ntap RightButton\nwait 0.5\nshow\ntap LeftButton\nwait 1\nshow",
            "--device", "cardboard");
        Assert.Equal(2, Count(output, "\"LobbyID\":\"ZionInternalDoormanNoNetworkLobby\""));
        Assert.Contains("HeadingText [Text: No Network Found]", Screens(output)[0]);
        Assert.Contains("HeadingText [Text: Privacy Policy]", Screens(output)[1]);
        Assert.Contains("Application.Quit", output);
        // The script has three shows but only two screens appear, so the quit ended the run before
        // the third.
        Assert.Equal(2, Count(output, "== screen"));  // quit before the last show
    }

    [Fact]
    public void PolicyAndPhoneChoiceAreRememberedSoTheNextStartGoesStraightIn()
    {
        // A unique temp file keeps parallel runs from sharing prefs, and the finally removes it
        // even when an assertion fails.
        var prefs = Path.Combine(Path.GetTempPath(), "zion-doorman-" + Guid.NewGuid().ToString("N") + ".txt");
        try
        {
            var first = HostRun.Run("wait 4\n" + Accept + "tap DoormanChooserDeviceButton\nwait 5\nshow", "--device", "cardboard", "--prefs", prefs);
            Assert.Contains("<- {\"VRMode\":false,\"MessageType\":\"SetVRMode\"}", first);
            Assert.Contains("vr mode: off; lobby: home", HostRun.LastScreen(first));
            // The second run taps nothing, only pausing and resuming; reaching home with VR off
            // without the policy or chooser lobby shows that both choices were read back from the
            // prefs file.
            var second = HostRun.Run("wait 4\npause\nresume\nwait 5\nshow", "--device", "cardboard", "--prefs", prefs);
            Assert.DoesNotContain("Privacy Policy", second);
            Assert.DoesNotContain("ZionInternalDoormanHMDChooserLobby", second);
            Assert.Contains("vr mode: off; lobby: home", HostRun.LastScreen(second));
        }
        finally { File.Delete(prefs); }
    }

    [Fact]
    public void PluginStatusMessagesShowTheirStatusOrPrompt()
    {
        // Wraps a MessageType fragment (plus any extra fields) into a raise command followed by a
        // 0.3 s wait.
        string Raise(string json) => "raise {\"MessageType\":" + json + "}\nwait 0.3\n";
        // Screens are taken after the slow-internet status (0), the network failure (1), the
        // restore (2) and finally the admin message (3).
        var output = HostRun.Run("wait 5\n" + Raise("\"OnInternetIsSlow\"") + "show\n"
            + Raise("\"OnNetworkFailed\"") + "show\n" + Raise("\"OnNetworkRestored\"") + "show\n"
            + Raise("\"OnFetchFailed\",\"FetchURL\":\"title/none\"") + Raise("\"OnPlayerFailed\",\"OnPlayerFailedReason\":\"OnPlayerFailedVideoDownloadTimeout\"")
            + Raise("\"OnDiskFull\"") + Raise("\"OnStartupTestResultReady\",\"OnStartupTestResult\":{\"name\":\"decoder\",\"result\":false,\"required\":true}")
            + Raise("\"OnUserAlert\",\"alert_type\":0,\"message_content\":\"Hello from the server.\"")
            + Raise("\"OnAdminMessage\",\"message\":{\"message_id\":\"m1\",\"message_content\":\"Maintenance tonight.\",\"first_button_text\":\"OK\",\"first_button_action_type\":\"OK\",\"first_button_action_payload\":\"\",\"second_button_text\":\"Info\",\"second_button_action_type\":\"OpenURL\",\"second_button_action_payload\":\"https://info.example/\"}")
            + "show");
        var screens = Screens(output);
        Assert.Contains("StatusText [Text: Your internet connection is slow.]", screens[0]);
        Assert.Contains("Background/Message [Text: No network connection.]", screens[1]);
        // The restore removes the network prompt that screen 1 showed.
        Assert.DoesNotContain("Background/Message", screens[2]);
        // Collects every UsageInfoMessageType paired with UsageEventShowModalPrompt, in order; the
        // expected list of seven omits the slow-internet status and the restore, so neither of
        // them raised a modal prompt.
        string shown = string.Join("|", Regex.Matches(output, "\"UsageInfoMessageType\":\"([^\"]*)\",\"MessageType\":\"UsageEventShowModalPrompt\"").Select(m => m.Groups[1].Value));
        Assert.Equal("No network connection.|Could not load this content. Please try again.|The video is taking too long to load.|Your device is out of storage space."
            + "|This device is not supported.|Hello from the server.|Maintenance tonight.", shown);
        Assert.Contains("Background/Message [Text: Maintenance tonight.]", screens[3]);
        // The admin message's second button appears as the prompt's CancelButton.
        Assert.Contains("Background/CancelButton [Button]", screens[3]);
    }

    [Fact]
    public void APromptShownOverAnotherRunsOnlyItsOwnOk()
    {
        // the network prompt's OK would quit; the fetch prompt shown over it only closes
        var output = HostRun.Run("wait 7\nraise {\"MessageType\":\"OnNetworkFailed\"}\nwait 0.3\nraise {\"MessageType\":\"OnFetchFailed\",\"FetchURL\":\"title/none\"}\n"
            + "wait 0.3\nlookat OkButton\nclick\nwait 0.5\nshow");
        // Had the network prompt's OK run, Application.Quit would appear; the closed screen shows
        // the top prompt's OK handled the click alone.
        Assert.DoesNotContain("Application.Quit", output);
        Assert.DoesNotContain("Background/Message", HostRun.LastScreen(output));
    }

    [Fact]
    public void PlayerFailedPromptFollowsTheReason()
    {
        // A failure with no reason shows no prompt (screen 0), while OnPlayerFailedDecodeError
        // shows the playback message (screen 1).
        var output = HostRun.Run("wait 5\nraise {\"MessageType\":\"OnPlayerFailed\"}\nwait 0.3\nshow\n"
            + "raise {\"MessageType\":\"OnPlayerFailed\",\"OnPlayerFailedReason\":\"OnPlayerFailedDecodeError\"}\nwait 0.3\nshow");
        var screens = Screens(output);
        Assert.DoesNotContain("Background/Message", screens[0]);
        Assert.Contains("Background/Message [Text: Something went wrong during playback.]", screens[1]);
    }

    [Fact]
    public void AdminMessageButtonRunsTheActionTheServerNamed()
    {
        // The second button, with OpenURL and its payload, is reached through CancelButton; the
        // output must carry the usage action tagged with message id m1, the URL being opened, and
        // a quit.
        var output = HostRun.Run("wait 7\nraise {\"MessageType\":\"OnAdminMessage\",\"message\":{\"message_id\":\"m1\",\"message_content\":\"Maintenance tonight.\","
            + "\"first_button_text\":\"OK\",\"first_button_action_type\":\"OK\",\"first_button_action_payload\":\"\",\"second_button_text\":\"Info\","
            + "\"second_button_action_type\":\"OpenURL\",\"second_button_action_payload\":\"https://info.example/\"}}\nwait 0.3\nlookat CancelButton\nclick\nwait 0.5");
        Assert.Contains("{\"message\":\"m1\",\"UsageAction\":\"OpenURL\"", output);
        Assert.Contains("OpenURL https://info.example/", output);
        Assert.Contains("Application.Quit", output);
    }

    [Fact]
    public void BackKeyShowsTheExitDialogAndPauseAndResumeReachThePlugin()
    {
        // The first Escape opens the exit dialog (screen 0), the second closes it (screen 1),
        // pause and resume are sent on, and a third Escape followed by OK quits.
        var output = HostRun.Run("wait 7\nkey Escape\nwait 0.3\nshow\nkey Escape\nwait 0.3\nshow\npause\nresume\n"
            + "key Escape\nwait 0.3\nlookat OkButton\nclick\nwait 0.5");
        var screens = Screens(output);
        Assert.Contains("Background/Message [Text: Exit the app?]", screens[0]);
        Assert.Contains("Background/CancelButton [Button]", screens[0]);
        Assert.DoesNotContain("Exit the app?", screens[1]);
        Assert.Contains("<- {\"MessageType\":\"PauseAppActivity\"}", output);
        Assert.Contains("<- {\"MessageType\":\"ResumeAppActivity\"}", output);
        Assert.Contains("Application.Quit", output);
    }

    [Fact]
    public void BackKeyOnThePhoneViewerShowsTheExitDialog()
    {
        // After choosing the viewer, Backspace acts as the back key on this path.
        var output = HostRun.Run("wait 4\n" + Accept + "tap DoormanChooserViewerButton\nwait 7\nkey Backspace\nwait 0.3\nshow", "--device", "cardboard");
        Assert.Contains("Background/Message [Text: Exit the app?]", HostRun.LastScreen(output));
    }

    [Fact]
    public void LongBackPressActsWhileHeldAndBackOnAPromptThatCannotBeCancelledQuits()
    {
        // whileHeld keeps the output only up to the last "== screen", so its last screen is the
        // one shown during the one-second hold, before keyup.
        var held = HostRun.Run("wait 7\nkeydown Escape\nwait 1\nshow\nkeyup Escape\nwait 0.5\nshow");
        var whileHeld = held.Substring(0, held.LastIndexOf("== screen", StringComparison.Ordinal));
        Assert.Contains("Background/Message [Text: Exit the app?]", HostRun.LastScreen(whileHeld));
        // the release that ends a long press does not act again
        Assert.Contains("Background/Message [Text: Exit the app?]", HostRun.LastScreen(held));
        // An empty server directory makes the home page fail to load; Escape on that prompt quits
        // instead of cancelling it.
        var empty = Directory.CreateTempSubdirectory("zion-empty-server").FullName;
        try
        {
            var output = HostRun.Run("wait 5\nshow\nkey Escape\nwait 0.5", "--server", empty);
            Assert.Contains("Could not load the home page.", HostRun.LastScreen(output));
            Assert.Contains("Application.Quit", output);
        }
        finally { Directory.Delete(empty, true); }
    }
}
