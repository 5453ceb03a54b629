using Elbevan.Zion;
using UnityEngine;
using Xunit;

namespace Zion.Tests;

/// <summary>The device's camera setup, the theater's spherical hotspots and the click whitelist, run
/// in process on the engine stand-in.</summary>
public class DevicesInputTests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so this reset runs before each one and no scene
    /// objects carry over between tests.
    /// </summary>
    public DevicesInputTests() => HostRun.ResetEngine();

    [Fact]
    public void CameraSetupGoesOnPastAMissingEyeCamera()
    {
        var manager = new GameObject("devices").AddComponent<ZionDeviceManager>();
        var device = Scenes.Add<ZionDeviceInterface>("device", manager.transform);
        var camera = Scenes.Add<Camera>("camera", device.transform);
        device.Initialize();
        Assert.Equal(CameraClearFlags.SolidColor, camera.clearFlags);
        Assert.NotNull(camera.GetComponent<BlackSmearCorrectionEffect>());
    }

    [Fact]
    public void TouchModeWithNoYawRangeKeepsTheViewStillWhileThePhoneTurns()
    {
        var manager = new GameObject("devices").AddComponent<ZionDeviceManager>();
        Transform parent = null;
        manager.transformStack = new Transform[4];
        // Chains four transforms, each the child of the one before, so stack0 is the root whose
        // yaw is checked below.
        for (int i = 0; i < 4; i++) parent = manager.transformStack[i] = Scenes.Go("stack" + i, parent).transform;
        var device = Scenes.Go("phone", null).Inactive().AddComponent<ZionDeviceInterface_googlevr>();
        device.Awake();
        device.Start();
        device.EnableStereo(false);
        device.ClampRotation = true;
        device.SetClampRotationDegrees(0);
        // The head turns 40 degrees of yaw. With a clamp of 0 degrees, the root must stay at 0,
        // within 0.01, after 20 frames of 1/60 s each.
        GvrViewer.HostHeadRotation = Quaternion.Euler(0, 40, 0);
        try
        {
            for (int i = 0; i < 20; i++) { EngineHost.Step(1 / 60f); device.LateUpdate(); }
            Assert.Equal(0f, manager.transformStack[0].localEulerAngles.y, 0.01f);
        }
        finally { GvrViewer.HostHeadRotation = Quaternion.identity; }
    }

    [Fact]
    public void HotspotPlacesAPointJustBelowTheXAxisNearFullCircle()
    {
        var hotspot = new ZionSphericalHotSpot(0, 180, 300, 360);
        // The first point sits 0.1 rad from +X towards -Z. The second mirrors it across the Z
        // axis, near -X, and must fall outside.
        Assert.True(hotspot.IsInside(new Vector3(Mathf.Cos(0.1f), 0, -Mathf.Sin(0.1f))));
        Assert.False(hotspot.IsInside(new Vector3(-Mathf.Cos(0.1f), 0, -Mathf.Sin(0.1f))));
    }

    [Fact]
    public void LayerThatBlocksNullClicksIsPushedOverAnEqualLayerThatAllowsThem()
    {
        var whitelist = new GameObject("whitelist").AddComponent<ZionWhitelist>();
        var id = whitelist.AddWhitelistLayer(new List<GameObject>(), false);
        Assert.False(whitelist.NullClickIsWhitelisted());
        whitelist.ClearWhitelistLayer(id);
        Assert.True(whitelist.NullClickIsWhitelisted());
        Assert.True(whitelist.IsWhitelistEnabled());
    }
}
