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
        HostRun.ResetEngine();
        ZionMessageCenter.isAwake = true;
    }

    public void Dispose()
    {
        EngineHost.Reset();
        ZionMessageCenter.isAwake = wasAwake;
    }

    static RenderableObject.Tag Tag(string cls) => new RenderableObject.Tag { zionAsset = new Dictionary<string, object> { { "class", cls } } };
    static Dictionary<string, object> Style(string json) => (Dictionary<string, object>)MiniJSON.Json.Deserialize(json);

    static GameObject Baked(string name, params string[] children)
    {
        var root = new GameObject(name);
        foreach (var child in children)
        {
            var g = new GameObject(child, typeof(RectTransform), typeof(Image), typeof(LayoutElement));
            g.transform.SetParent(root.transform);
            ((RectTransform)g.transform).sizeDelta = new Vector2(40, 20);
            g.GetComponent<LayoutElement>().minHeight = 10;
        }
        return root;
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

    [Fact]
    public void PlaylistStyleMoreButtonShowsItsCount()
    {
        var go = new GameObject("MoreButton", typeof(MeshRenderer), typeof(ZionButton));
        go.SetActive(false);
        var more = go.AddComponent<ZionMoreButton>();
        more.button = go.GetComponent<ZionButton>();
        more.textLabel = new GameObject("Label", typeof(TextMesh), typeof(MeshRenderer)).GetComponent<TextMesh>();
        more.countLabel = new GameObject("Count", typeof(TextMesh), typeof(MeshRenderer)).GetComponent<TextMesh>();
        more.buttonStyle = ZionMoreButton.MoreButtonStyle.playlistview;
        Assert.True(more.countLabel.GetComponent<Renderer>().enabled);
        more.buttonStyle = ZionMoreButton.MoreButtonStyle.world;
        Assert.False(more.countLabel.GetComponent<Renderer>().enabled);
    }

    /// <summary>Two tags of one class give one badge; a prebuilt badge whose class has no style is not copied.</summary>
    [Fact]
    public void BadgesPlaceOneCopyPerImageAndNoUnusedCopy()
    {
        var badges = new GameObject("Badges").AddComponent<TagBadges>();
        badges.badgePrototype = new GameObject("Badge");
        badges.bakedBadges = Baked("BakedBadges", "hd", "vr");
        badges.PopulateBadges(new List<RenderableObject.Tag> { Tag("hd"), Tag("vr"), Tag("hd") }, TagBadges.BadgeParentType.previewThumb,
            MarkupVersion.v1d2, Style("{\":tag\":{\".hd\":{\"preview-thumb\":{\"src\":\"hd.png\"}}}}"), true);
        Assert.Equal(1, badges.transform.childCount);
        Assert.Equal("hd(Clone)", badges.transform.GetChild(0).name);
        Assert.DoesNotContain(EngineHost.SceneObjects, g => g.name == "vr(Clone)");
    }

    /// <summary>A prebuilt icon keeps its own aspect (40 x 20 at height 10 is 20 wide); one whose class
    /// has no preview-icon is not copied.</summary>
    [Fact]
    public void PrebuiltIconKeepsItsAspectAndAnUnusedOneIsNotCopied()
    {
        var icons = new GameObject("Icons").AddComponent<TagIcons>();
        icons.iconPrototype = new GameObject("Icon");
        icons.bakedIcons = Baked("BakedIcons", "hd", "vr");
        icons.PopulateIcons(new List<RenderableObject.Tag> { Tag("hd"), Tag("vr") }, MarkupVersion.v1d2,
            Style("{\":tag\":{\".hd\":{\"preview-icon\":{\"src\":\"hd.png\"}}}}"));
        Assert.Equal(1, icons.transform.childCount);
        Assert.Equal(20f, icons.transform.GetChild(0).GetComponent<LayoutElement>().minWidth);
        Assert.DoesNotContain(EngineHost.SceneObjects, g => g.name == "vr(Clone)");
    }

    /// <summary>The mono sideload button hides its image on a VR-mode message that comes before its
    /// Start; the VR nav's controls and the stereo and mono buttons, once destroyed, no longer take
    /// VR-mode messages (the message center's test message, with no mode in it, would make a
    /// registered handler throw).</summary>
    [Fact]
    public void GlobalNavTakesVRModeFromAwakeUntilDestroyed()
    {
        var sideload = new GameObject("Sideload", typeof(Image)).AddComponent<GlobalNavButtonMono>();
        sideload.buttonType = GlobalNavButtonMono.GlobalNavButtonType.Sideload;
        sideload.OnVRMode(ZionMessageFormat.OnVRMode, new Dictionary<string, object> { { ZionMessageFormat.VRMode, true } });
        Assert.False(sideload.GetComponent<Image>().enabled);

        var top = new GameObject("GlobalNavControls", typeof(MeshRenderer), typeof(BoxCollider)).AddComponent<GlobalNavControls>();
        UnityEngine.Object.DestroyImmediate(sideload.gameObject);
        UnityEngine.Object.DestroyImmediate(top.gameObject);
        UnityEngine.Object.DestroyImmediate(new GameObject("StereoButton", typeof(Image)).AddComponent<StereoButton>().gameObject);
        UnityEngine.Object.DestroyImmediate(new GameObject("MonoButton", typeof(Image)).AddComponent<MonoButton>().gameObject);
        ZionMessageCenter.Instance.ReceiveTestMessage(ZionMessageFormat.OnVRMode);
        ZionMessageCenter.Instance.ProcessMessagesFromPlugin();
    }

    /// <summary>In positional VR a second Expand while expanded leaves one null-click handler, which
    /// one Collapse removes.</summary>
    [Fact]
    public void PositionalGlobalNavExpandedTwiceCollapsesWithOneCollapse()
    {
        var top = new GameObject("GlobalNavControls", typeof(MeshRenderer), typeof(BoxCollider)).AddComponent<GlobalNavControls>();
        var control = new GameObject("Navhome", typeof(MeshRenderer), typeof(BoxCollider));
        control.transform.SetParent(top.transform);
        top.controls.Add(control);
        EngineHost.Step(0.02f);   // Start records the controls' places
        var controller = new GameObject("Controller").AddComponent<ZionController>();
        controller.zionInputModule = new GameObject("Input").AddComponent<ZionGazeInputModule>();
        top.SetPositionalVRMode();
        top.Expand();
        top.Expand();
        top.Collapse();
        Assert.Null(controller.zionInputModule.onNullClick);
    }
}
