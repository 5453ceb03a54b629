using Xunit;

namespace Zion.Tests;

/// <summary>Jobs 9, 11, 12 and 13 of DESIGN.md (VR/2D mode, recenter, debug tools, localized strings)
/// and the rules they rest on, each a run of the host program with a script.</summary>
public class ModesDebugTests
{
    // The lobby takes input once its entry transition has ended.
    const string Start = "wait 8\n";
    const string OpenDebugMenu = "lookat CallDebugMenuTarget\nclick\nwait 0.5\n";

    static string[] Screens(string output) => output.Split("== screen").Skip(1).ToArray();

    [Fact]
    public void VKeyTouchTapsAndStereoButtonSwitchVRMode()
    {
        var output = HostRun.Run(Start + OpenDebugMenu + "key V\nwait 0.5\nshow\ntap GlobalNavMono\nwait 0.5\ntap MonoInfo\nwait 1\nshow\ntap StereoButton\nwait 0.5\nshow", "--debug");
        var screens = Screens(output);
        Assert.Contains("{\"VRMode\":false,\"MessageType\":\"SetVRMode\"}", output);
        Assert.Contains("vr mode: off", screens[0]);
        Assert.Contains("InfoDialog/InfoText [Text: Zion plays 360", screens[1]);
        Assert.Contains("\"UsageAction\":\"UsageActionChooseHMD\"", output);
        Assert.Contains("vr mode: on", screens[2]);
    }

    [Fact]
    public void RecenterKeyAndTheIconAtTheFeetTurnTheViewBackToTheGallery()
    {
        // The icon shows only when looked down at with the view turned away from the front.
        var output = HostRun.Run(Start + "look 100 -20\nwait 0.3\nshow\nkey R\nwait 0.3\nshow\nlook 60 0\nwait 0.5\nlook 60 -55\nwait 1.2\n"
            + "lookat ResetOrientationLobby\nclick\nwait 0.3\nshow");
        var screens = Screens(output);
        Assert.Contains("gaze: nothing", screens[0]);
        Assert.Contains("gaze: Zion/Lobby/Gallery/", screens[1]);
        Assert.Contains("{\"UsageAction\":\"UsageActionRecenter\",\"MessageType\":\"UsageEventClick\"}", output);
        Assert.Contains("gaze: Zion/Lobby/Gallery/", screens[2]);
    }

    [Fact]
    public void DebugButtonOpensTheMenuWhoseToolsReachThePlugin()
    {
        var output = HostRun.Run(Start + OpenDebugMenu + "wait 1\nlookat ReportDiagnosticsTarget\nclick\nlookat DebugCrashAppNowTarget\nclick\nwait 0.3\nshow", "--debug");
        var screen = HostRun.LastScreen(output);
        Assert.Contains("{\"UsageAction\":\"UsageActionDebugMenuUnlock\",\"MessageType\":\"UsageEventClick\"}", output);
        Assert.Contains("DebugMenu/Canvas/CurrentURL [Text: home]", screen);
        Assert.Contains("User agent: ZionPluginStandIn", screen);
        Assert.Matches(@"DebugCanvas/FPS \[Text: FPS: \d+\.\d\]", screen);
        Assert.DoesNotContain("DebugButtons/CallDebugMenuTarget", screen);
        Assert.Contains("<- {\"MessageType\":\"SendDiagnosticInfo\"}", output);
        Assert.Contains("<- {\"MessageType\":\"DebugCrashAppNow\"}", output);
        Assert.Contains("== quit", output);
    }

    [Fact]
    public void LocalizationTestShowsEveryStringInTurnAndTheLobbyShowsItsStrings()
    {
        var output = HostRun.Run(Start + "lookat DebugLocalization\nclick\nwait 1\nshow\nwait 3\nshow", "--debug");
        var screens = Screens(output);
        Assert.Contains("DialogPrompt/Dialog/Background/Message [Text: Get Ready]", screens[0]);
        Assert.Contains("ResetOrientation/Label [Text: Reset View]", screens[0]);
        Assert.Contains("DialogPrompt/Dialog/Background/Message [Text: Put on your headphones.]", screens[1]);
    }

    /// <summary>Release build: no debug button, debug keys ignored; a wrong press resets the secret
    /// sequence without counting as a new start; the full sequence unlocks the menu and the keys.</summary>
    [Fact]
    public void SecretSequenceUnlocksOnlyInOrderAndDebugKeysWaitForIt()
    {
        string Press(params int[] seq) => string.Concat(seq.Select(i => "lookat Secret" + i + "\nclick\n"));
        var output = HostRun.Run(Start + "key V\nwait 0.3\n" + Press(0, 2, 1, 0, 2, 1, 2) + "wait 0.3\nshow\n"
            + Press(0, 2, 1, 2) + "wait 1\nkey V\nwait 0.3\nshow");
        var screens = Screens(output);
        Assert.DoesNotContain("CallDebugMenuTarget", screens[0]);
        Assert.DoesNotContain("DebugMenu/", screens[0]);
        Assert.Contains("vr mode: on", screens[0]);
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(output, "UsageActionDebugMenuUnlock"));
        Assert.Contains("DebugMenu/Canvas/CurrentURL [Text: home]", screens[1]);
        Assert.Contains("DebugCanvas/FPS [Text: FPS:", screens[1]);
        Assert.Contains("vr mode: off", screens[1]);
    }
}
