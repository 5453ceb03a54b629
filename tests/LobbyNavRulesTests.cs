using Elbevan.Zion;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Zion.Tests;

/// <summary>The lobby's nav bar tabs, more button, tag badges and icons, and the global nav, run in
/// process on the engine stand-in. The message center is marked awake, so the plugin is not started.</summary>
public class LobbyNavRulesTests : IDisposable
{
    readonly bool wasAwake = ZionMessageCenter.isAwake;

    public LobbyNavRulesTests()
    {
        EngineHost.Reset();
        ZionMessageCenter.isAwake = true;
    }

    public void Dispose()
    {
        EngineHost.Reset();
        ZionMessageCenter.isAwake = wasAwake;
    }

    [Fact]
    public void HiddenHeaderTabTakesNoClickAtFullAlpha()
    {
        var tab = new GameObject("Tab", typeof(MeshRenderer), typeof(BoxCollider)).AddComponent<HeaderItem>();
        tab.SetActive(false, 0f);
        tab.SetAlpha(1f);
        Assert.False(tab.GetComponent<Collider>().enabled);
        tab.SetActive(true, 0f);
        tab.SetAlpha(1f);
        Assert.True(tab.GetComponent<Collider>().enabled);
    }
}
