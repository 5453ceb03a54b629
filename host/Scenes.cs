// The scenes, as code doing what Unity's scene files do: create the app's real components and set
// the fields the jobs need. Art is blank placeholders. Three scenes: "Bootstrap" (loaded first by
// the host: the managers that live through the run, the device and the splash), "Doorman" (the
// phone-viewer start screens) and "Zion" (controller, input, gaze, status, lobby and theater),
// the last two loaded by the app with Application.LoadLevelAdditive(Async).
using System;
using System.Collections.Generic;
using System.Linq;
using Elbevan.Zion;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    public const int UILayer = 5;
    static HostOptions options;
    static Sprite blankSprite;
    /// <summary>The Zion scene's object pool; the lobby and theater builders add their templates to it.</summary>
    static ZionObjectPool pool;

    public static void Register(HostOptions o)
    {
        options = o;
        EngineHost.RegisterScene("Bootstrap", BuildBootstrap);
        EngineHost.RegisterScene("Doorman", BuildDoorman);
        EngineHost.RegisterScene("Zion", BuildZion);
    }

    // ---- helpers: objects, UI pieces, blank art ----

    public static GameObject Go(string name, Transform parent, params Type[] components)
    {
        var g = new GameObject(name, components);
        if (parent != null) { g.transform.SetParent(parent, false); g.layer = parent.gameObject.layer; }
        return g;
    }
    public static T Add<T>(string name, Transform parent) where T : Component => Go(name, parent).AddComponent<T>();
    public static GameObject At(this GameObject g, float x, float y, float z) { g.transform.localPosition = new Vector3(x, y, z); return g; }
    public static GameObject Inactive(this GameObject g) { g.SetActive(false); return g; }

    public static Sprite BlankSprite => blankSprite ??= Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));

    public static Canvas UICanvas(string name, Transform parent)
    {
        var c = Add<Canvas>(name, parent);
        c.gameObject.layer = UILayer;
        c.gameObject.AddComponent<CanvasScaler>();
        return c;
    }
    public static Image UIImage(string name, Transform parent)
    {
        var i = Add<Image>(name, parent);
        i.sprite = BlankSprite;
        return i;
    }
    public static T UIText<T>(string name, Transform parent, string text = "") where T : Text
    {
        var t = Add<T>(name, parent);
        t.text = text;
        return t;
    }
    public static Text UIText(string name, Transform parent, string text = "") => UIText<Text>(name, parent, text);

    /// <summary>A gaze button: the app's ZionButton (or subclass) with a collider on the UI layer, a renderer and a label.</summary>
    public static T ZButton<T>(string name, Transform parent, string label, float width = 0.6f, float height = 0.25f) where T : ZionButton
    {
        var g = Go(name, parent, typeof(BoxCollider), typeof(MeshFilter), typeof(MeshRenderer));
        g.layer = UILayer;
        g.GetComponent<BoxCollider>().size = new Vector3(width, height, 0.05f);
        g.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent"));
        if (label != null) UIText("Label", g.transform, label);
        return g.AddComponent<T>();
    }
    public static ZionButton ZButton(string name, Transform parent, string label, float width = 0.6f, float height = 0.25f) => ZButton<ZionButton>(name, parent, label, width, height);

    /// <summary>A UI button (Image + Button) with a collider on the UI layer and a Text child.</summary>
    public static Button UIButton(string name, Transform parent, string label, float width = 0.5f, float height = 0.2f)
    {
        var img = UIImage(name, parent);
        img.gameObject.layer = UILayer;
        img.gameObject.AddComponent<BoxCollider>().size = new Vector3(width, height, 0.05f);
        UIText("Text", img.transform, label);
        return img.gameObject.AddComponent<Button>();
    }

    // ---- Bootstrap: what lives through the whole run ----

    static void BuildBootstrap()
    {
        Go("Global", null, typeof(Global));
        Add<Elbevan.Zion.Logger>("Logger", null).buildlevel = options.Debug ? Elbevan.Zion.Logger.BuildLevel.Debug : Elbevan.Zion.Logger.BuildLevel.Release;
        Go("LocalConfig", null, typeof(LocalConfig));
        var strings = Add<StringsManager>("StringsManager", null);
        strings.font = new Font("Roboto-Medium");
        strings.fontMaterial = new Material(Shader.Find("UI/Default Font"));
        Go("ZionWhitelist", null, typeof(ZionWhitelist));

        var mc = Add<ZionMessageCenter>("ZionMessageCenter", null);
        mc.zionServer = options.Server;
        mc.zionLobbyId = "home";
        mc.servers = new[] { options.Server };
        mc.startLobbies = new[] { "home" };

        var dm = Add<ZionDeviceManager>("ZionDeviceManager", null);
        if (options.Device == "cardboard") BuildCardboardDevice(dm);
        else BuildStereoDevice(dm.transform);
        // The fallback ZionDeviceManager instantiates when no device under it is attached.
        var prefab = EngineHost.CreatePrefab("ZionStereoDevice");
        BuildStereoDevice(prefab.transform, prefab);
        Resources.assets["ZionStereoDevice"] = prefab;

        // Splash: the VR logo (fades out once the lobby background is in) and the 2D canvas.
        var logo = Go("Splash Cube", null).At(0, 0, 3);
        foreach (var n in new[] { "Canvas Front", "Canvas Front Left", "Canvas Front Right" })
        {
            var c = UICanvas(n, logo.transform);
            c.gameObject.AddComponent<Image>().sprite = BlankSprite;
            if (n != "Canvas Front") c.gameObject.SetActive(false);
        }
        var splash2D = UICanvas("SplashCanvas2D", null);
        UIImage("SplashImage", splash2D.transform);
        var splash = Add<SplashManager>("SplashManager", null);
        splash.splashLogo = logo;
        splash.splashCanvas = splash2D.gameObject;
    }

    /// <summary>The desktop device: a mouse-look rig with the centre camera (MainCamera) and two eye cameras.</summary>
    static void BuildStereoDevice(Transform parent, GameObject root = null)
    {
        var dev = root ?? Go("ZionStereoDevice", parent);
        var d = dev.AddComponent<ZionStereoDeviceInterface>();
        d.stereoPermitted = true;
        var head = Add<ZionMouseRotator>("Head", dev.transform);
        d.mouseTracker = head;
        d.mCenterCamera = Add<Camera>("CenterCamera", head.transform);
        d.mCenterCamera.tag = "MainCamera";
        d.mLeftCamera = Add<Camera>("LeftCamera", head.transform);
        d.mRightCamera = Add<Camera>("RightCamera", head.transform);
        d.mCenterCamera.gameObject.AddComponent<AudioListener>();
    }

    /// <summary>The phone viewer: the GVR device with the transform stack it turns, the rig (GvrHead,
    /// StereoController, MainCamera) and its two eyes; the head pose comes from GvrViewer.HostHeadRotation.</summary>
    static void BuildCardboardDevice(ZionDeviceManager dm)
    {
        Go("GvrViewerMain", null, typeof(GvrViewer));
        var dev = Go("GoogleVRDevice", dm.transform);
        var d = dev.AddComponent<ZionDeviceInterface_googlevr_android>();
        d.showDisclaimer = true;
        var stack = new List<Transform>();
        Transform t = dev.transform;
        foreach (var n in new[] { "Yaw", "YawPitchHeadPose", "Pitch", "RollHeadPose" }) stack.Add(t = Go(n, t).transform);
        dm.transformStack = stack.ToArray();
        var rig = Go("Main Camera", t, typeof(Camera), typeof(StereoController), typeof(GvrHead));
        rig.tag = "MainCamera";
        rig.AddComponent<AudioListener>();
        foreach (var eye in new[] { GvrViewer.Eye.Left, GvrViewer.Eye.Right })
        {
            var e = Go("Main Camera " + eye, rig.transform, typeof(Camera)).At(eye == GvrViewer.Eye.Left ? -0.03f : 0.03f, 0, 0);
            e.AddComponent<GvrEye>().eye = eye;
        }
    }

    // ---- Doorman: the phone-viewer start screens (Elbevan.Zion.Doorman finds them by name) ----

    static void BuildDoorman()
    {
        // Its own event system: a press and release over a button clicks it (Unity's standalone module's part).
        var es = Go("EventSystem", null, typeof(EventSystem), typeof(PhysicsRaycaster), typeof(StandaloneInputModule));
        es.GetComponent<PhysicsRaycaster>().eventMask = 1 << UILayer;

        var canvas = UICanvas("DoormanCanvas", null);
        var cam = Camera.main;
        canvas.transform.position = cam != null ? cam.transform.position + cam.transform.forward * 3f : new Vector3(0, 0, 3);
        canvas.transform.rotation = cam != null ? Quaternion.LookRotation(cam.transform.forward) : Quaternion.identity;
        canvas.gameObject.AddComponent<Image>().sprite = BlankSprite;
        var doorman = canvas.gameObject.AddComponent<Elbevan.Zion.Doorman>();
        doorman.BtnOK = BlankSprite;
        doorman.BtnCancel = BlankSprite;
        var ct = canvas.transform;
        UIImage("DoormanBackground", ct).transform.localPosition = new Vector3(0, 0, 0.1f);
        UIText("DoormanViewerName", ct);
        UIText("DoormanVendorName", ct);
        UIText("VersionNumber", ct).transform.localPosition = new Vector3(-1.2f, -1.2f, 0);
        UIText("DeviceId", ct).transform.localPosition = new Vector3(1.2f, -1.2f, 0);

        var dialog = UIImage("DoormanDialogPanel", ct).transform;
        UIText("HeadingText", dialog).transform.localPosition = new Vector3(0, 0.5f, 0);
        UIText("MessageText", dialog);
        UIImage("DoormanSpinner", dialog).gameObject.AddComponent<DoormanSpinner>().transform.localPosition = new Vector3(0, 0.25f, 0);
        UIButton("LeftButton", dialog, "").transform.localPosition = new Vector3(-0.4f, -0.5f, -0.01f);
        UIButton("RightButton", dialog, "").transform.localPosition = new Vector3(0.4f, -0.5f, -0.01f);
        UIButton("WideButton", dialog, "").transform.localPosition = new Vector3(0, -0.5f, -0.01f);

        var chooser = UIImage("DoormanChooserPanel", ct).transform;
        UIText("DoormanChooserTitle", chooser).transform.localPosition = new Vector3(0, 0.5f, 0);
        UIButton("DoormanChooserViewerButton", chooser, "").transform.localPosition = new Vector3(-0.5f, 0, -0.01f);
        UIText("DoormanChooserViewerLabel", chooser).transform.localPosition = new Vector3(-0.5f, -0.3f, 0);
        UIButton("DoormanChooserDeviceButton", chooser, "").transform.localPosition = new Vector3(0.5f, 0, -0.01f);
        UIText("DoormanChooserDeviceLabel", chooser).transform.localPosition = new Vector3(0.5f, -0.3f, 0);

        var ready = UIImage("DoormanGetReadyPanel", ct).transform;
        UIText("DoormanGetReadyTitle", ready).transform.localPosition = new Vector3(0, 0.5f, 0);
        UIText("DoormanGetReadyHeadphonesLabel", ready).transform.localPosition = new Vector3(-0.5f, 0, 0);
        UIText("DoormanGetReadyViewerLabel", ready).transform.localPosition = new Vector3(0.5f, 0, 0);

        var policy = UIImage("DoormanPolicyPanel", ct).transform;
        UIText("PolicyTitle", policy).transform.localPosition = new Vector3(0, 0.5f, 0);
        UIText("PolicyText", policy);

        var request = UIImage("RequestPermissions", ct).transform;
        UIText("RequestTitle", request).transform.localPosition = new Vector3(0, 0.5f, 0);
        UIText("RequestText", request);
        UIButton("RequestButton", request, "").transform.localPosition = new Vector3(0, -0.5f, -0.01f);
    }

    // ---- Zion: the app proper ----

    static void BuildZion()
    {
        var root = Go("Zion", null);
        var rt = root.transform;

        var es = Go("EventSystem", rt, typeof(EventSystem));
        var gazeModule = es.AddComponent<ZionGazeInputModule>();
        var touchModule = es.AddComponent<ZionTouchInputModule>();

        var controllerGo = Go("ZionController", rt);
        var transition = controllerGo.AddComponent<ZionTransition>();
        var controller = controllerGo.AddComponent<ZionController>();
        controller.zionInputModule = gazeModule;
        controller.touchInputModule = touchModule;
        controllerGo.AddComponent<AudioSource>();
        controller.audioSource = controllerGo.GetComponent<AudioSource>();
        var cover = UICanvas("TransitionCover", rt);
        UIImage("Cover", cover.transform).color = Color.black;
        cover.gameObject.SetActive(false);
        transition.transitionCover = cover;

        BuildGaze(rt);
        BuildStatus(rt);
        Go("ZionDownloadManager", rt, typeof(ZionDownloadManager));
        Go("ZionUpdateUI", rt, typeof(ZionUpdateUI));

        pool = Add<ZionObjectPool>("ZionObjectPool", rt);
        var indicator = UIImage("SelectionIndicator", pool.transform);
        indicator.fillAmount = 0;
        indicator.gameObject.AddComponent<SelectionIndicator>();
        AddTemplate(indicator.gameObject, 4);

        BuildDebugUI(rt, controller);

        // The theater first: its video sphere is the one the lobby (and the pool's Awake) use.
        BuildTheater(root);
        BuildLobby(root);
        BuildDebugMenu(controller);

        // The welcome page devices that show loading open; the others keep it hidden.
        var welcome = Add<ZionModalWelcome>("LoadingPage", rt);
        welcome.okButton = ZButton("EnterButton", welcome.transform, "Enter");
        welcome.okButton.gameObject.SetActive(false);
        welcome.spinner = UIImage("Spinner", welcome.transform).gameObject;
        welcome.welcomeBackgroundUrl = "images/background.png";
        welcome.gameObject.SetActive(false);
        controller.loadingPage = welcome;
    }

    /// <summary>Adds a pooled template (kept inactive under the pool) that ZionObjectPool.Acquire finds by name.</summary>
    public static void AddTemplate(GameObject template, int count)
    {
        template.transform.SetParent(pool.transform, false);
        template.SetActive(false);
        pool.pooledObjects.Add(new ZionObjectPool.PooledObject { obj = template, objCount = count });
    }

    static void BuildGaze(Transform rt)
    {
        var gaze = Add<ZionGaze>("ZionGaze", rt);
        var canvas = UICanvas("ReticleCanvas", gaze.transform);
        gaze.canvas = canvas;
        gaze.gazeReticle = UIImage("Reticle", canvas.transform);
        gaze.laserMaterial = new Material(Shader.Find("Unlit/Color"));
        gaze.laserPointer = BlankSprite;
        gaze.whiteClear = BlankSprite;
        gaze.whiteBlack = BlankSprite;
        var spinner = Go("Spinner", canvas.transform);
        gaze.spinnerTransform = spinner;
        gaze.spinner = UIImage("SpinnerImage", spinner.transform);
        gaze.progress = UIImage("Progress", spinner.transform);
        spinner.SetActive(false);
    }

    static void BuildStatus(Transform rt)
    {
        var sm = Add<ZionStatusManager>("ZionStatusManager", rt);
        var status = UICanvas("Status", sm.transform);
        status.transform.localPosition = new Vector3(0, -0.5f, 3f);
        sm.statusTransform = status.transform;
        sm.statusPanel = UIImage("Panel", status.transform);
        sm.statusText = UIText("StatusText", status.transform);

        var prompt = Add<ZionModalPrompt>("DialogPrompt", sm.transform);
        var local = Go("Dialog", prompt.transform);
        prompt.localTransform = local.transform;
        prompt.localOffset = new Vector3(0, 0, 1.5f);
        prompt.dialogBackground = UICanvas("Background", local.transform);
        prompt.status = UIText("Message", prompt.dialogBackground.transform);
        prompt.status.transform.localPosition = new Vector3(0, 0.15f, 0);
        prompt.okButton = ZButton("OkButton", prompt.dialogBackground.transform, "OK", 0.3f, 0.12f);
        prompt.okButton.transform.localPosition = new Vector3(-0.2f, -0.15f, -0.01f);
        prompt.cancelButton = ZButton("CancelButton", prompt.dialogBackground.transform, "Cancel", 0.3f, 0.12f);
        prompt.cancelButton.transform.localPosition = new Vector3(0.2f, -0.15f, -0.01f);
        prompt.dimTransform = UIImage("Dim", prompt.transform).transform;
        sm.dialogPrompt = prompt;
    }

    static void BuildDebugUI(Transform rt, ZionController controller)
    {
        var canvas = UICanvas("DebugCanvas", rt);
        canvas.transform.localPosition = new Vector3(0, 1.2f, 3f);
        Add<ZionFPSDisplay>("FPS", canvas.transform).gameObject.AddComponent<Text>();
        controller.FrameDropIndicator = UIText("FrameDropIndicator", canvas.transform, "Frame drop").gameObject.Inactive().GetComponent<Text>();
        controller.StreamingIndicator = UIText("StreamingIndicator", canvas.transform).gameObject.Inactive().GetComponent<Text>();
        canvas.gameObject.SetActive(false);
        controller.DebugCanvas = canvas;

        var info = Add<OnScreenDebugInfo>("OnScreenDebugInfo", rt);
        var ui = UICanvas("DebugInfoCanvas", info.transform);
        ui.transform.localPosition = new Vector3(0, 0.6f, 3f);
        info.text = UIText("DebugInfoText", ui.transform);
        info.uiRoot = ui.gameObject;
        ui.gameObject.SetActive(false);
    }

    /// <summary>In the lobby: the debug menu (ZionDebugUI: lobby URL, device model, report diagnostics,
    /// crash now, sideload world), opened by the secret buttons (which also show the debug canvas) or,
    /// in debug builds, by the debug button beside the localization test button; the 2D-mode
    /// stereo and mono buttons; the recenter icon at the feet.</summary>
    static void BuildDebugMenu(ZionController controller)
    {
        var lm = UnityEngine.Object.FindObjectOfType<ZionLobbyManager>();
        var lt = lm.transform;
        var menu = Go("DebugMenu", lt);
        var canvas = UICanvas("Canvas", menu.transform);
        canvas.transform.localPosition = new Vector3(1.2f, -0.3f, 2.5f);
        UIText("CurrentURL", canvas.transform);
        UIText("DeviceModelText", canvas.transform).transform.localPosition = new Vector3(0, -0.15f, 0);
        DebugArc("DebugMenuButtons", menu.transform, new Vector3(1.2f, -0.8f, 2.5f),
            typeof(ReportDiagnosticsTarget), typeof(DebugCrashAppNowTarget), typeof(ShowSideloadWorldButton));
        lm.debugUI = menu.AddComponent<ZionDebugUI>();
        menu.SetActive(false);

        var debug = DebugArc("DebugButtons", lt, new Vector3(0, 2.2f, 5f), typeof(CallDebugMenuTarget), typeof(DebugLocalization));
        debug[0].GetComponent<CallDebugMenuTarget>().debugUi = menu;
        debug[1].GetComponent<DebugLocalization>().debugDialog = UnityEngine.Object.FindObjectOfType<ZionStatusManager>().dialogPrompt;
        var secret = lm.secretButtons.GetComponent<SecretButtonsTarget>();
        secret.debugUi = menu;
        secret.debugButton = controller.DebugCanvas.gameObject;

        foreach (var (name, type, y) in new[] { ("StereoButton", typeof(StereoButton), -1.2f), ("MonoButton", typeof(MonoButton), -0.8f) })
        {
            var b = UIImage(name, lt);
            b.gameObject.layer = UILayer;
            b.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.25f, 0.25f, 0.05f);
            b.gameObject.At(-1.6f, y, 3).AddComponent(type);
        }

        // The recenter icon at the feet: its parent turns with the gaze's yaw; looked down at, the
        // icon shows once that yaw is 8 degrees or more off forward, and a click recenters.
        var hotspot = Go("ReorientHotspot", lt).AddComponent<FollowGazeYaw>();
        var icon = ZButton("ResetOrientationLobby", hotspot.transform, null, 0.6f, 0.6f).gameObject.At(0, -2.5f, 1.2f);
        icon.transform.localEulerAngles = new Vector3(65, 0, 0);
        hotspot.target = icon;
        icon.AddComponent<FadeAndGrowWithGaze>();
        icon.AddComponent<RevealWithGaze>().objectToReveal = UIText("Label", icon.transform, "Reset view").gameObject;
        icon.AddComponent<ResetOrientationTargetLobby>();
    }

    /// <summary>An arc layout of gaze buttons (labelled by their component's name), the middle one at the given place.</summary>
    static GameObject[] DebugArc(string name, Transform parent, Vector3 at, params Type[] targets)
    {
        var arc = Go(name, parent).At(at.x, at.y, at.z).AddComponent<ArcLayout>();
        arc.radius = at.z;
        arc.spread = 0.7f;
        arc.steps = targets.Length;
        arc.layoutAlignment = LayoutAlignment.CENTER;
        var items = targets.Select((t, i) => ZButton(t.Name, arc.transform, t.Name, 0.65f, 0.25f).gameObject.At(0.7f * (i - (targets.Length - 1) / 2f), 0, 0)).ToArray();
        foreach (var (g, t) in items.Zip(targets)) g.AddComponent(t);
        arc.children = items.Select(g => g.transform).ToList();
        return items;
    }

    // Built by LobbyScene.cs and TheaterScene.cs.
    static partial void BuildLobby(GameObject zionRoot);
    static partial void BuildTheater(GameObject zionRoot);
}
