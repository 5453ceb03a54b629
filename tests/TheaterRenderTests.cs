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
        EngineHost.Reset();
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
        EngineHost.Reset();
        var surface = new GameObject("sphere").AddComponent<ZionRenderSurface>();
        surface.CreateVideoSphereGeometry(Layout.UNSPECIFIED);
        Assert.True(surface.transform.Find("$FenrelorScreenRoot/$UNSPECIFIED_surface").gameObject.activeSelf);
    }
}
