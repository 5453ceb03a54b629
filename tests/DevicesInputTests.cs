using Elbevan.Zion;
using UnityEngine;
using Xunit;

namespace Zion.Tests;

/// <summary>The device's camera setup, the theater's spherical hotspots and the click whitelist, run
/// in process on the engine stand-in.</summary>
public class DevicesInputTests
{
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
}
