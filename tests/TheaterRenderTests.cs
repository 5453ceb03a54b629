using Elbevan.Zion;
using UnityEngine;
using Xunit;
using Layout = Elbevan.Zion.ZionMedia.PanoramaLayout;

namespace Zion.Tests;

/// <summary>Job 5's video surface, players and subtitle loading, run in-process on the engine
/// stand-in (and, for the players, the plugin stand-in with the server folder beside the tests).</summary>
public class TheaterRenderTests
{
    /// <summary>Back on a layout built earlier, stereo changes reach that layout's eyes.</summary>
    [Fact]
    public void SurfaceSwitchedBackToALayoutTakesStereoChanges()
    {
        HostRun.ResetEngine();
        var surface = new GameObject("sphere").AddComponent<ZionRenderSurface>();
        surface.CreateVideoSphereGeometry(Layout.MERCATOR_STEREO);
        surface.CreateVideoSphereGeometry(Layout.ELBEVAN5_STEREO);
        surface.CreateVideoSphereGeometry(Layout.MERCATOR_STEREO);
        surface.EnableStereo(false);
        var shown = surface.transform.Find("$FenrelorScreenRoot/$MERCATOR_STEREO_surface");
        Assert.False(shown.Find("Right").gameObject.activeSelf);
        Assert.Equal(0, shown.Find("Left").gameObject.layer);
    }

    /// <summary>Media that names no layout can be the first one shown.</summary>
    [Fact]
    public void SurfaceShowsAnUnspecifiedLayoutFirst()
    {
        HostRun.ResetEngine();
        var surface = new GameObject("sphere").AddComponent<ZionRenderSurface>();
        surface.CreateVideoSphereGeometry(Layout.UNSPECIFIED);
        Assert.True(surface.transform.Find("$FenrelorScreenRoot/$UNSPECIFIED_surface").gameObject.activeSelf);
    }

    /// <summary>After a video played and was closed, a start whose open fails plays nothing, in the
    /// sphere and in the render without geometry (which starts at all).</summary>
    [Fact]
    public void PlayersStartOnlyWhatOpens()
    {
        HostRun.ResetEngine();
        var devices = new GameObject("ZionDeviceManager").AddComponent<ZionDeviceManager>();
        var device = new GameObject("ZionStereoDevice").AddComponent<ZionStereoDeviceInterface>();
        device.transform.parent = devices.transform;
        device.mLeftCamera = new GameObject("LeftCamera").AddComponent<Camera>();
        device.mRightCamera = new GameObject("RightCamera").AddComponent<Camera>();
        device.Initialize();
        var sphere = new GameObject("sphere", typeof(ZionRenderSurface)).AddComponent<ZionVideoSphere>();
        var render = new GameObject("render").AddComponent<ZionRender>();
        render.isGeometryNeeded = false;
        var server = Path.Combine(AppContext.BaseDirectory, "server");
        ZionComm.ZionCommSendMessageFromScript("{\"MessageType\":\"StartPlugin\",\"params\":{\"server\":\"" + server + "\"}}");
        ZionComm.ZionCommSendMessageFromScript("{\"MessageType\":\"Fetch\",\"FetchURL\":\"title/city\"}");
        ZionComm.ZionCommSendMessageFromScript("{\"MessageType\":\"PlayVideo\"}");

        sphere.StartPlay("city");
        render.StartPlay("city");
        Assert.True(sphere.IsPlaying() && render.IsPlaying());
        sphere.FinishPlay();
        render.FinishPlay();
        sphere.ShutdownMedia();
        render.ShutdownMedia();
        sphere.StartPlay("city");
        render.StartPlay("city");
        Assert.False(sphere.IsPlaying());
        Assert.False(render.IsPlaying());
    }

    /// <summary>A subtitle file that can't be read still ends the load, reported as failed.</summary>
    [Fact]
    public void MissingSubtitleFileIsReportedAsNotLoaded()
    {
        HostRun.ResetEngine();
        var subtitles = new GameObject("subtitles").AddComponent<ZionSubtitleProvider>();
        bool? loaded = null;
        subtitles.Parse(new Uri(Path.Combine(Path.GetTempPath(), "zion-no-such.srt")), (uri, ok) => loaded = ok);
        for (int i = 0; i < 200 && loaded == null; i++)
        {
            EngineHost.Step(0.02f);
            Thread.Sleep(10);
        }
        Assert.False(loaded);
    }
}
