using Xunit;

namespace Zion.Tests;

/// <summary>One test a job of DESIGN.md, each a run of the host program with a script.</summary>
public class JobTests
{
    [Fact]
    public void StartUpFetchesAndShowsTheHomeLobby()
    {
        var output = HostRun.Run("wait 6\nshow");
        Assert.Contains("\"MessageType\":\"configready\"", output);
        Assert.Matches("<- \\{\"params\":\\{\"server\":\"[^\"]*server\",\"lobby\":\"home\"", output);
        Assert.Contains("\"MessageType\":\"OnHomeLobbyReady\"", output);
        Assert.Contains("{\"LobbyID\":\"home\",\"MessageType\":\"EnterLobby\"}", output);
        Assert.Contains("lobby: home", HostRun.LastScreen(output));
    }
}
