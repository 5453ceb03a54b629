/*
 * Builds lobby widgets on fresh GameObjects in-process, drives their layout, focus and fade
 * methods directly, and asserts on child transforms or on recorded flags instead of running the
 * host program with a script.
 */
using System.Reflection;
using DG.Tweening;
using Elbevan.Zion;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Zion.Tests;

/// <summary>The lobby's layout and widgets on the engine stand-in, in-process: the arc layout, a
/// scroll grid's focus and a mosaic's fade.</summary>
public class LobbyWidgetTests
{
    /// <summary>
    /// xUnit makes a new instance for every test, so each test starts from a freshly reset engine.
    /// </summary>
    public LobbyWidgetTests() => HostRun.ResetEngine();

    /// <summary>
    /// Parents the given number of empty children under a centre-aligned arc; zero children gives a
    /// bare arc that serves as a parent arc.
    /// </summary>
    static ArcLayout Arc(int children, float radius, float spread)
    {
        var arc = new GameObject("arc").AddComponent<ArcLayout>();
        // Passing false keeps each child's local transform, so every child starts at the arc's
        // local origin until the layout moves it.
        for (int i = 0; i < children; i++) new GameObject("child" + i).transform.SetParent(arc.transform, false);
        arc.radius = radius;
        arc.spread = spread;
        arc.layoutAlignment = LayoutAlignment.CENTER;
        return arc;
    }

    [Fact]
    public void ArcLayoutOutsideArcRotationFacesItsChildrenForward()
    {
        var arc = Arc(3, 4, 2);
        arc.layoutRotation = LayoutRotation.PARENT;
        arc.UpdateLayout();
        foreach (var child in arc.children)
            Assert.True(Vector3.Angle(child.forward, arc.transform.forward) < 0.01f);
    }

    [Fact]
    public void ArcLayoutRotationOffsetCentresTheIndexOnTheParentArcsRadius()
    {
        var arc = Arc(5, 4, 2);
        arc.parentArc = Arc(0, 8, 2);
        arc.UpdateLayout();
        arc.SetRotationOffsetIndex(0);
        // Completes any tween targeting the arc at once, so the offset is final rather than
        // mid-animation when positions are recomputed.
        DOTween.Complete(arc);
        arc.UpdatePositions();
        Assert.Equal(0f, arc.children[0].position.x, 3);
    }

    [Fact]
    public void ScrollGridWithHeaderGraphicsAndNoRollerTakesFocus()
    {
        var grid = new GameObject("grid").AddComponent<ZionScrollGrid>();
        grid.headerGraphics.Add(new GameObject("header").AddComponent<Image>());
        // No assertion: the test passes as long as focusing and unfocusing a grid with a header
        // image and no roller throws nothing.
        grid.OnWidgetFocus();
        grid.OnWidgetUnfocus();
    }

    /// <summary>
    /// Records the last value passed to SetActive so the test can read what the mosaic asked of its
    /// item.
    /// </summary>
    class ActiveProbe : ZionNavItem
    {
        public bool active = true;
        public override void SetActive(bool a) => active = a;
    }

    [Fact]
    public void MosaicFadeDeactivatesItsItemsUntilFullyShown()
    {
        var mosaic = new GameObject("mosaic").AddComponent<StreamMosaic>();
        var tile = new GameObject("tile").AddComponent<ActiveProbe>();
        // Reflection fills the mosaic's private list with the tile's GameObject, since the test
        // has no public way to add items.
        typeof(StreamMosaic).GetField("childGameObjects", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(mosaic, new List<object> { tile.gameObject });
        mosaic.SetFade(0.5f);
        Assert.False(tile.active);
        mosaic.SetFade(1f);
        Assert.True(tile.active);
    }
}
