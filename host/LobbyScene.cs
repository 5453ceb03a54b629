// The lobby part of the Zion scene, as code doing what the scene and its prefabs do: ZionLobbyManager
// with its gallery (WidgetRoot), gallery scroll, dialogs (preview, more view, info, privacy), the
// global nav (VR hub and mono panel), VR toggle, privacy/info/reset/secret buttons, and the templates
// ZionObjectPool hands out by name to the layout (layouts, containers with their streams, tiles, nav,
// more, recenter and second-state buttons). Sizes are metres around the camera at the origin (the
// gallery at 16 m); an object's local +z points away from the camera, so a button sits at negative z
// in front of what holds it, and a container's collider behind its tiles. Art is blank.
using System.Collections.Generic;
using Elbevan.Zion;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Each call makes a new Material on the built-in "Unlit/Texture" shader, which is found by
    /// name and given no texture. Because every quad, tile and material slot gets its own instance,
    /// setting a texture on one never changes another.
    /// </summary>
    static Material BlankMaterial() => new Material(Shader.Find("Unlit/Texture"));

    static partial void BuildLobby(GameObject zionRoot)
    {
        var lm = Add<ZionLobbyManager>("Lobby", zionRoot.transform);
        var lt = lm.transform;
        // FindObjectOfType returns null when no active ZionVideoSphere exists yet. The sphere must
        // be built before the lobby for this field to be set.
        lm.videoSphere = Object.FindObjectOfType<ZionVideoSphere>();
        // Only the size is given here; no pixels are written.
        lm.blackTexture = new Texture2D(2, 2);
        lm.canvas = UICanvas("LobbyCanvas", lt);
        lm.galleryObject = Go("Gallery", lt, typeof(WidgetRoot));
        lm.galleryScroll = BuildGalleryScroll(lt);
        Go("BakedNavItems", zionRoot.transform);   // HeaderItem's thumbnails look here first (none baked)

        // The preview: the title's panel (thumb, texts, Play and Cancel) and the next title's panel.
        var preview = Add<ZionModalPreview>("PreviewDialog", lt);
        // Go adds the BoxCollider first, because the GameObject overload of Box reads it back with
        // GetComponent.
        var selected = Go("Selected", preview.transform, typeof(BoxCollider));
        // The 1.3 x 0.9 m panel's collider is 0.05 deep and centred at z 0.05, so it spans z 0.025
        // to 0.075. That puts it just behind the texts and thumb at z 0, and behind the buttons at
        // z -0.03.
        Box(selected, 1.3f, 0.9f, 0.05f).center = new Vector3(0, 0, 0.05f);
        preview.selectedGameobject = selected;
        preview.thumb = Quad("Thumb", selected.transform, 0.8f, 0.45f).At(-0.2f, 0.1f, 0);
        var box = Add<ZionScrollingTextbox>("Title", selected.transform);
        // The textbox needs a RectTransform for its size. Its 600 x 60 canvas units, scaled by
        // 0.001 below, come to 0.6 x 0.06 m.
        box.thisRect = box.gameObject.AddComponent<RectTransform>();
        box.thisRect.sizeDelta = new Vector2(600, 60);
        box.transform.localScale = Vector3.one * 0.001f;   // canvas units
        box.textObject = UIText("Text", box.transform);
        // The panel's top edge is at y 0.45, half of 0.9, so y 0.38 puts the title just inside it.
        box.gameObject.At(0, 0.38f, 0);
        preview.titleText = box;
        preview.description = UIText("Description", selected.transform);
        preview.description.gameObject.At(0.35f, 0.1f, 0);
        preview.duration = UIText("Duration", selected.transform);
        preview.duration.gameObject.At(0.35f, -0.1f, 0);
        preview.okButton = ZButton("PreviewPlay", selected.transform, "Play", 0.35f, 0.12f);
        // The two 0.35 m buttons are centred at x -0.25 and 0.25, which leaves a 0.15 m gap
        // between them. At z -0.03 they sit in front of the panel's face.
        preview.okButton.gameObject.At(-0.25f, -0.35f, -0.03f);
        preview.cancelButton = ZButton("PreviewCancel", selected.transform, "Cancel", 0.35f, 0.12f);
        preview.cancelButton.gameObject.At(0.25f, -0.35f, -0.03f);
        // The selected panel ends at x 0.65. The 0.5 m next thumb centred at x 1.05 starts at x
        // 0.8, so the two panels are 0.15 m apart, and this one sits 0.2 m further back.
        var related = Go("Related", preview.transform).At(1.05f, 0, 0.2f);
        preview.relatedGameobject = related;
        preview.nextThumb = Quad("NextThumb", related.transform, 0.5f, 0.3f).At(0, 0.1f, 0);
        preview.nextTitleText = UIText("NextTitle", related.transform);
        preview.nextTitleText.gameObject.At(0, 0.3f, 0);
        preview.nextPlay = ZButton("PlayNext", related.transform, "Play next", 0.35f, 0.12f);
        preview.nextPlay.gameObject.At(0, -0.2f, -0.03f);
        preview.defaultTexture = new Texture2D(4, 4);
        // The dialog is built hidden, and the other dialogs below are too.
        preview.gameObject.SetActive(false);
        lm.previewDialogScript = preview;

        // The more view (a playlist widget built under its root by its own WidgetRoot, since the
        // gallery's is hidden while a modal shows) and the all-worlds view, which opens in it.
        var more = Add<ZionModalPlaylistView>("MoreView", lt);
        // The more view carries its own WidgetRoot, next to the gallery's.
        more.widgetRoot = more.gameObject.AddComponent<WidgetRoot>();
        more.widgetRoot.layoutName = string.Empty;
        more.widgetRoot.markupVersion = MarkupVersion.v1d2;
        more.playlistViewRoot = Go("PlaylistViewRoot", more.transform);
        // Whatever is built under this root at its own sizes appears a tenth as large.
        more.playlistViewRoot.transform.localScale = Vector3.one * 0.1f;
        more.cancelButton = ZButton("MoreViewClose", more.transform, "Close", 0.3f, 0.12f);
        // The Close button sits at the top right, 0.05 m in front of the view's plane.
        more.cancelButton.gameObject.At(0.75f, 0.35f, -0.05f);
        // z 2.4 is far nearer than the buttons at z 8 to 10, so an open modal stands in front of
        // the gallery and its controls.
        more.gameObject.At(0, 0, 2.4f).SetActive(false);
        lm.moreView = more;

        var info = Add<ZionModalInfo>("InfoDialog", lt);
        info.textPanel = UIText("InfoText", info.transform);
        info.versionPanel = UIText("Version", info.transform);
        // The version and device id are stacked under the info text, at y -0.2 and -0.3, with
        // Close below them at -0.45.
        info.versionPanel.gameObject.At(0, -0.2f, 0);
        info.didPanel = UIText("DeviceId", info.transform);
        info.didPanel.gameObject.At(0, -0.3f, 0);
        info.cancelButton = ZButton("InfoClose", info.transform, "Close", 0.3f, 0.12f);
        info.cancelButton.gameObject.At(0, -0.45f, -0.03f);
        info.gameObject.At(0, 0, 2.4f).SetActive(false);
        lm.infoDialog = info;

        var privacy = Add<ZionModalPrivacy>("PrivacyDialog", lt);
        privacy.headerText = UIText<LocalizableText>("Header", privacy.transform);
        privacy.headerText.gameObject.At(0, 0.35f, 0);
        // The body is left at the dialog's origin, between the header at y 0.35 and the buttons at
        // y -0.35.
        privacy.bodyText = UIText<LocalizableText>("Body", privacy.transform);
        // No label is passed. The button's wording is the LocalizableText child added next, kept
        // in okText, and the same holds for the decline button.
        privacy.okButton = ZButton("PrivacyAccept", privacy.transform, null, 0.35f, 0.12f);
        privacy.okButton.gameObject.At(-0.25f, -0.35f, -0.03f);
        privacy.okText = UIText<LocalizableText>("Text", privacy.okButton.transform);
        privacy.cancelButton = ZButton("PrivacyDecline", privacy.transform, null, 0.35f, 0.12f);
        privacy.cancelButton.gameObject.At(0.25f, -0.35f, -0.03f);
        privacy.cancelText = UIText<LocalizableText>("Text", privacy.cancelButton.transform);
        privacy.gameObject.At(0, 0, 2.4f).SetActive(false);
        lm.privacyDialog = privacy;

        var privacyButton = ZButton("PrivacyButton", lt, "Privacy", 0.8f, 0.3f);
        privacyButton.gameObject.AddComponent<ZionPrivacyPolicy>();
        // Inactive returns the GameObject, so the lobby keeps a handle to a button that starts
        // hidden; nothing here activates it.
        lm.privacyButton = privacyButton.gameObject.At(4, -3, 10).Inactive();
        var infoButton = ZButton("InfoButton", lt, "Info", 0.8f, 0.3f);
        // At returns the GameObject, so the chain can add ZionInfoButton and hand it the
        // ZionButton it belongs to. The button mirrors the privacy button at x -4.
        infoButton.gameObject.At(-4, -3, 10).AddComponent<ZionInfoButton>().infoButton = infoButton;
        var reset = ZButton("ResetOrientation", lt, "Reset view", 0.6f, 0.25f);
        reset.gameObject.AddComponent<ResetOrientationTarget>();
        // Unlike the privacy button, this one stays active, above the centre of view at y 2.5.
        lm.resetOrientation = reset.gameObject.At(0, 2.5f, 8);

        // Three hidden buttons high up; pressing them in order unlocks the debug mode.
        var secret = Add<SecretButtonsTarget>("SecretButtons", lt);
        secret.buttons = new ZionButton[3];
        for (int i = 0; i < 3; i++)
        {
            secret.buttons[i] = ZButton("Secret" + i, secret.transform, null, 0.5f, 0.5f);
            secret.buttons[i].secret = true;
            // For i = 0, 1, 2 the x positions are -0.8, 0 and 0.8, so the buttons sit in a row 5 m
            // up.
            secret.buttons[i].gameObject.At(-0.8f + 0.8f * i, 5, 10);
        }
        // The indices point into buttons: left, right, middle, right. Every entry must stay below
        // 3, the array's length.
        secret.secretSequence = new[] { 0, 2, 1, 2 };
        lm.secretButtons = secret.gameObject;

        lm.globalNav = BuildGlobalNav(lt);
        var mono = BuildGlobalNavMono(lt);
        var controller = Object.FindObjectOfType<ZionController>();
        // With no ZionController in the scene yet, the mono nav is still built but no controller
        // holds it.
        if (controller != null) controller.navControlsMono = mono;
        for (int i = 0; i < 2; i++)
        {
            // i = 0 builds the stereo toggle and i = 1 the mono one.
            var toggle = UIImage(i == 0 ? "VRToggleStereo" : "VRToggleMono", lt);
            Box(toggle.gameObject.AddComponent<BoxCollider>(), 0.25f, 0.25f, 0.05f);
            toggle.gameObject.AddComponent<VRToggleButton>().buttonType = i == 0 ? VRToggleButton.ButtonType.stereo : VRToggleButton.ButtonType.mono;
            // Both toggles sit at x 1.6 and z 3, at y 1.2 and 0.8. This mirrors the mono nav's
            // target at x -1.6 and y 1.2.
            toggle.gameObject.At(1.6f, 1.2f - 0.4f * i, 3);
        }

        // The templates are built before the two Layer calls, so anything they placed under pool
        // also gets the UI layer.
        BuildLobbyTemplates();
        // Layer walks the whole hierarchy as it stands, so it must come after everything above has
        // been created.
        Layer(lm.gameObject);
        Layer(pool.gameObject);
    }

    /// <summary>
    /// The object must already carry a BoxCollider, and this overload only looks it up. Both
    /// overloads return the collider, so a caller can go on to set center.
    /// </summary>
    static BoxCollider Box(GameObject g, float x, float y, float z) => Box(g.GetComponent<BoxCollider>(), x, y, z);
    static BoxCollider Box(BoxCollider c, float x, float y, float z) { c.size = new Vector3(x, y, z); return c; }

    static GameObject Quad(string name, Transform parent, float w, float h)
    {
        var g = Go(name, parent, typeof(MeshFilter), typeof(MeshRenderer));
        g.GetComponent<MeshRenderer>().sharedMaterial = BlankMaterial();
        // The local scale carries the width and height; z stays 1.
        g.transform.localScale = new Vector3(w, h, 1);
        return g;
    }

    static ArcLayout Arc(string name, Transform parent, float radius, float spread)
    {
        var a = Add<ArcLayout>(name, parent);
        a.radius = radius;
        a.spread = spread;
        // Every arc built here is centre-aligned, like the layouts in the templates.
        a.layoutAlignment = LayoutAlignment.CENTER;
        return a;
    }

    static void Layer(GameObject g)
    {
        g.layer = UILayer;
        // Enumerating a Transform yields its direct children, and the recursion reaches every
        // descendant depth-first.
        foreach (Transform c in g.transform) Layer(c.gameObject);
    }

    /// <summary>Dots (one per page, cloned from the prototype), arrows and a home button, below the gallery.</summary>
    static GalleryScroll BuildGalleryScroll(Transform parent)
    {
        // It sits 3.6 m below the centre at the lobby's depth of 10. Its 0.6 scale shrinks
        // everything under it, so a 0.4 dot comes out at 0.24 m.
        var g = Go("GalleryScroll", parent, typeof(BoxCollider), typeof(ConfigurableTransform)).At(0, -3.6f, 10);
        g.transform.localScale = Vector3.one * 0.6f;
        var gs = g.AddComponent<GalleryScroll>();
        gs.dotsArc = Arc("Dots", g.transform, 10, 0.8f);
        gs.arrowsArc = Arc("Arrows", g.transform, 10, 1);
        gs.prevButton = ZButton("GalleryPrev", gs.arrowsArc.transform, "<", 0.5f, 0.5f);
        gs.nextButton = ZButton("GalleryNext", gs.arrowsArc.transform, ">", 0.5f, 0.5f);
        // The arrows arc is given exactly the two buttons as its children, over two steps.
        gs.arrowsArc.children = new List<Transform> { gs.prevButton.transform, gs.nextButton.transform };
        gs.arrowsArc.steps = 2;
        // No label is passed; each dot's page title goes on the TextMesh child 0.5 above it.
        var dot = ZButton("GalleryDot", g.transform, null, 0.4f, 0.4f);
        var indicator = dot.gameObject.AddComponent<ZionGalleryIndicator>();
        indicator.empty = new Texture2D(4, 4);
        indicator.filled = new Texture2D(4, 4);
        var sd = dot.gameObject.AddComponent<GalleryScrollDot>();
        sd.dotButton = dot;
        sd.titleMesh = Go("Title", dot.transform, typeof(TextMesh), typeof(MeshRenderer)).At(0, 0.5f, 0).GetComponent<TextMesh>();
        // The prototype is kept inactive, so only its clones show.
        gs.dotPrototype = dot.gameObject.Inactive();
        gs.homeButton = ZButton("GalleryHome", g.transform, "Home", 0.6f, 0.4f);
        gs.homeButton.gameObject.AddComponent<GlobalNavButton>().buttonType = GlobalNavButton.GlobalNavButtonType.home;
        // The home button sits below the arrows and dots and starts hidden.
        gs.homeButton.gameObject.At(0, -0.9f, 0).SetActive(false);
        // The whole scroll starts hidden as well.
        g.SetActive(false);
        return gs;
    }

    /// <summary>The VR global nav: a hub below the view that follows the gaze's yaw and, hovered,
    /// fans out its buttons (home, back, all worlds, info, recenter). Shown by the lobby in release builds.</summary>
    static GameObject BuildGlobalNav(Transform parent)
    {
        var nav = Go("GlobalNav", parent);
        // The hub is 4 m below and 7 m ahead of the lobby's origin, nearer than the gallery's
        // plane at 10.
        var hub = Go("GlobalNavControls", nav.transform, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider)).At(0, -4, 7);
        Box(hub, 0.6f, 0.6f, 0.05f);
        // A positive x rotation turns local +z downward, so the face tilts up toward a camera
        // looking down at it.
        hub.transform.localEulerAngles = new Vector3(21, 0, 0);
        var controls = hub.AddComponent<GlobalNavControls>();
        var types = new[] { GlobalNavButton.GlobalNavButtonType.home, GlobalNavButton.GlobalNavButtonType.back, GlobalNavButton.GlobalNavButtonType.allworlds,
            GlobalNavButton.GlobalNavButtonType.info, GlobalNavButton.GlobalNavButtonType.recenter };
        for (int i = 0; i < types.Length; i++)
        {
            // Each button's name and label come from the enum's ToString, as in "Nav" followed by
            // the type's name.
            var b = ZButton("Nav" + types[i], hub.transform, types[i].ToString(), 0.5f, 0.3f);
            b.gameObject.AddComponent<GlobalNavButton>().buttonType = types[i];
            if (types[i] == GlobalNavButton.GlobalNavButtonType.allworlds) b.gameObject.AddComponent<ZionGlobalModalAllWorlds>();
            // For i = 0 to 4, x runs -1.2, -0.6, 0, 0.6 and 1.2, centred on the hub. The 0.5 m
            // buttons 0.6 apart leave 0.1 m gaps, and they sit 0.45 above the hub and slightly in
            // front of it.
            controls.controls.Add(b.gameObject.At(-1.2f + 0.6f * i, 0.45f, -0.02f));
        }
        // The follower sits on the nav root but moves the hub. GlobalNav gets both the controls
        // component and its GameObject.
        var follow = nav.AddComponent<FollowGazeYaw>();
        follow.target = hub;
        follow.useSafeZone = true;
        follow.safeZoneWidth = 25;
        var gn = nav.AddComponent<GlobalNav>();
        gn.globalNavTarget = controls;
        gn.globalNavControls = hub;
        // The nav is returned inactive, so it stays hidden until something activates it.
        return nav.Inactive();
    }

    /// <summary>The 2D global nav (debug builds outside VR): a target that slides the button panel in and out.</summary>
    static GlobalNavControlsMono BuildGlobalNavMono(Transform parent)
    {
        var target = UIImage("GlobalNavMono", parent);
        // The target sits up and to the left, mirroring the VR toggles at x 1.6.
        target.gameObject.At(-1.6f, 1.2f, 3);
        Box(target.gameObject.AddComponent<BoxCollider>(), 0.25f, 0.25f, 0.05f);
        var mono = target.gameObject.AddComponent<GlobalNavControlsMono>();
        mono.globalNavTarget = target;
        mono.globalNavBack = UIImage("Back", target.transform);
        mono.globalNavControlsPanel = UIImage("Panel", target.transform);
        // The panel hangs down and to the right of the target.
        mono.globalNavControlsPanel.gameObject.At(0.5f, -0.4f, 0);
        var types = new[] { GlobalNavButtonMono.GlobalNavButtonType.Home, GlobalNavButtonMono.GlobalNavButtonType.Back,
            GlobalNavButtonMono.GlobalNavButtonType.Info, GlobalNavButtonMono.GlobalNavButtonType.AllWorlds };
        for (int i = 0; i < types.Length; i++)
        {
            var img = UIImage("Mono" + types[i], mono.globalNavControlsPanel.transform);
            // The four entries stack downward at y 0, -0.3, -0.6 and -0.9. This nav has four
            // button types, where the VR nav has five and includes recenter.
            img.gameObject.At(0, -0.3f * i, 0);
            Box(img.gameObject.AddComponent<BoxCollider>(), 0.25f, 0.25f, 0.05f);
            // Each entry's label is the enum name, as in the VR nav.
            UIText("Text", img.transform, types[i].ToString());
            var b = img.gameObject.AddComponent<GlobalNavButtonMono>();
            b.buttonType = types[i];
            b.globalNavControls = mono;
            if (types[i] == GlobalNavButtonMono.GlobalNavButtonType.AllWorlds) img.gameObject.AddComponent<ZionGlobalModalAllWorlds>();
        }
        return mono;
    }

    static GameObject Template(string name, int count, params System.Type[] components)
    {
        // Go is called with no parent, so the object starts at the scene root. It and the count
        // are handed to AddTemplate.
        var g = Go(name, null, components);
        AddTemplate(g, count);
        return g;
    }

    /// <summary>What WidgetLayoutJML2, the streams, containers and buttons acquire from the pool by name.</summary>
    static void BuildLobbyTemplates()
    {
        // World layouts; their colliders are switched by the widget group's focus.
        foreach (var (name, type) in new[] { ("ArcLayoutWidgetGroup", typeof(ArcLayout)), ("SingleLayoutWidgetGroup", typeof(SingleLayout)) })
        {
            var l = Template(name, 2, type, typeof(WidgetGroup), typeof(BoxCollider), typeof(ConfigurableTransform));
            // The collider starts disabled. While it is off, the host's PointOf aims at the
            // layout's transform position instead of the collider's centre.
            l.GetComponent<BoxCollider>().enabled = false;
            // Only the arc layout has an alignment to set; the single layout is left as added.
            if (l.GetComponent<ArcLayout>() != null) l.GetComponent<ArcLayout>().layoutAlignment = LayoutAlignment.CENTER;
        }

        var scroll = Template("ZionScrollGrid", 2, typeof(ZionScrollGrid), typeof(BoxCollider));
        // GridStream sizes the root's collider and builds the LocalTransform, header and stream
        // under it.
        var roller = GridStream<StreamRoller>(scroll);
        scroll.GetComponent<ZionScrollGrid>().streamRoller = roller;
        // The arrows are parented to LocalTransform, which keeps the stream's own children to the
        // row prototype and the curve.
        roller.prev = ZButton("RowPrev", roller.transform.parent, "^", 0.6f, 0.6f);   // beside the stream, not in it
        // The root's collider is 11 wide, so its right edge is at x 5.5 and the arrows at x 6.2
        // sit just outside it. They sit 0.6 above and below the middle, 0.2 in front.
        roller.prev.gameObject.At(6.2f, 0.6f, -0.2f);
        roller.next = ZButton("RowNext", roller.transform.parent, "v", 0.6f, 0.6f);
        roller.next.gameObject.At(6.2f, -0.6f, -0.2f);
        var grid = Template("ZionContainerGrid", 2, typeof(ZionContainerGrid), typeof(BoxCollider));
        grid.GetComponent<ZionContainerGrid>().streamContainer = GridStream<StreamContainer>(grid);

        // The mosaic: its stream places the tiles itself and has no children of its own; the
        // container's collider is fitted to the background canvas, behind the tiles.
        var mosaic = Template("ZionContainerMosaic", 2, typeof(ZionContainerMosaic), typeof(BoxCollider));
        var local = Go("LocalTransform", mosaic.transform);
        var bg = UICanvas("Background", local.transform);
        bg.gameObject.At(0, 0, 0.5f);
        ((RectTransform)bg.transform).sizeDelta = new Vector2(11, 3);
        var sm = Go("Stream", local.transform).AddComponent<StreamMosaic>();
        sm.transform.localScale = Vector3.one * 0.3f;
        sm.backgroundCanvas = bg;
        sm.titleCanvas = UICanvas("TitleCanvas", local.transform);
        sm.titleCanvas.gameObject.At(0, 1.4f, 0);
        sm.headerText = UIText("Header", sm.titleCanvas.transform);
        var cm = mosaic.GetComponent<ZionContainerMosaic>();
        sm.zionContainerMosaic = cm;
        // The stream and the container point at each other, and the container's title is the
        // stream's header text.
        cm.streamMosaic = sm;
        cm.title = sm.headerText;

        var nav = Template("NavBar", 1, typeof(NavPlaylist), typeof(NavBar));
        var navArc = nav.AddComponent<ArcLayout>();
        // A radius of 16 matches the gallery's distance, so the nav bar's arc curves around the
        // camera.
        navArc.radius = 16;
        navArc.spread = 2.2f;
        navArc.layoutAlignment = LayoutAlignment.CENTER;
        var navButton = Template("NavButton", 4, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));
        Box(navButton, 1, 1, 0.1f);
        var header = navButton.AddComponent<HeaderItem>();
        header.title = UIText("Title", navButton.transform);
        // The title sits 0.7 below the centre of the 1 x 1 button, just in front of its face.
        header.title.gameObject.At(0, -0.7f, -0.01f);
        header.defaultTexture = new Texture2D(4, 4);
        header.url = string.Empty;   // a serialized string field is empty, never null

        // The tile: a 1 x 1 quad the stream scales to 10 x 6 units, its title on a canvas in front.
        var tile = Template("Panel-Image", 8, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));
        Box(tile, 1, 1, 0.1f);
        var thumb = tile.AddComponent<Thumbnail>();
        thumb.rectMat = BlankMaterial();
        thumb.circleMat = BlankMaterial();
        thumb.rectTallMat = BlankMaterial();
        thumb.rectMesh = new Mesh { name = "Rect" };
        thumb.circleMesh = new Mesh { name = "Circle" };
        thumb.showPersistentTitle = true;
        thumb.url = string.Empty;
        thumb.thumbCanvas = UICanvas("ThumbCanvas", tile.transform);
        // The collider is 0.1 deep and centred at 0, so its front face is at z -0.05; the canvas
        // at -0.06 sits just in front of it.
        thumb.thumbCanvas.gameObject.At(0, 0, -0.06f);
        thumb.titleVignette = UIImage("Vignette", thumb.thumbCanvas.transform);
        thumb.title = UIText("Title", thumb.thumbCanvas.transform);

        var moreButton = Template("MoreButton", 2, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(ZionButton));
        // Only x and y are scaled, so the 1 x 1 collider comes out at 0.8 x 0.8 in the template's
        // units.
        moreButton.transform.localScale = new Vector3(0.8f, 0.8f, 1);
        Box(moreButton, 1, 1, 0.1f);
        var mb = moreButton.AddComponent<ZionMoreButton>();
        // ZionButton is among the template's components, so GetComponent finds it here.
        mb.button = moreButton.GetComponent<ZionButton>();
        mb.playlistViewTex = new Texture2D(4, 4);
        mb.worldTex = new Texture2D(4, 4);
        mb.textLabel = Go("Label", moreButton.transform, typeof(TextMesh), typeof(MeshRenderer)).At(0, -0.8f, 0).GetComponent<TextMesh>();
        // The count sits at the top-right corner, in front of the face, and the label sits below
        // the button.
        mb.countLabel = Go("Count", moreButton.transform, typeof(TextMesh), typeof(MeshRenderer)).At(0.4f, 0.4f, -0.05f).GetComponent<TextMesh>();
        // At 1.1 x 1.1 the highlight is slightly larger than the button, and at z 0.05 it sits
        // behind it.
        mb.highlightCircle = Quad("Highlight", moreButton.transform, 1.1f, 1.1f).At(0, 0, 0.05f);

        var toCenter = Template("ToCenterButton", 3, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));
        Box(toCenter, 1, 1, 0.1f);
        var recenter = toCenter.AddComponent<ZionButtonRecenter>();
        recenter.canvas = UICanvas("Canvas", toCenter.transform);
        recenter.icon = UIImage("Icon", recenter.canvas.transform);
        recenter.gazeIcon = UIImage("GazeIcon", recenter.canvas.transform);

        var second = Template("TwoStateButton", 2, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));
        second.transform.localScale = new Vector3(0.5f, 0.5f, 0.1f);
        var two = second.AddComponent<ThumbnailTwoButton>();
        two.playIcon = new Texture2D(4, 4);
        two.infoIcon = new Texture2D(4, 4);
        two.enterWorldIcon = new Texture2D(4, 4);
    }

    /// <summary>A grid container: root (container, collider behind the tiles) > LocalTransform (moved
    /// by focus) > the stream (scale 0.3: a tile is 10 x 6 units, 3 x 1.8 m), whose own children are
    /// exactly the row prototype and the curve the rows roll along; the header beside it.</summary>
    static T GridStream<T>(GameObject root) where T : StreamGrid
    {
        // The 11 x 8 collider is centred 2 lower and 1 further back, so it spans y -6 to 2 and z
        // 0.95 to 1.05. That places it behind the tiles, reaching down under the header.
        Box(root, 11, 8, 0.1f).center = new Vector3(0, -2, 1);
        var local = Go("LocalTransform", root.transform);
        var title = UICanvas("TitleCanvas", local.transform);
        title.gameObject.At(0, 1.4f, 0);
        var s = Go("Stream", local.transform).AddComponent<T>();
        s.transform.localScale = Vector3.one * 0.3f;
        s.titleCanvas = title;
        s.headerText = UIText("Header", title.transform);
        var row = Go("Row", s.transform, typeof(StreamRollerRow));
        var arc = row.AddComponent<ArcLayout>();
        arc.radius = 50;
        arc.spread = 11;
        arc.layoutAlignment = LayoutAlignment.CENTER;
        s.rowPrototype = row;
        s.curve = Go("Curve", s.transform).AddComponent<BezierCurve>();
        // The four points are added without positions, so all of them start at the curve's origin.
        for (int i = 0; i < 4; i++) Go("Point" + i, s.curve.transform, typeof(BezierPoint));
        s.gradient = new Gradient();
        // Colour and alpha both peak at 0.5, going from gray to white with alpha from 0 to 1. The
        // ends are gray and fully transparent.
        s.gradient.SetKeys(new[] { new GradientColorKey(Color.gray, 0), new GradientColorKey(Color.white, 0.5f), new GradientColorKey(Color.gray, 1) },
            new[] { new GradientAlphaKey(0, 0), new GradientAlphaKey(1, 0.5f), new GradientAlphaKey(0, 1) });
        s.slots = 7;
        // With seven slots numbered 0 to 6, index 3 has three slots on each side.
        s.startIndex = 3;
        return s;
    }
}
