// The start: does the engine's part. Registers the scenes, loads the bootstrap scene, runs frames
// in real time (about 60 a second) and, between frames, the commands read from standard input.
// The app's log and the plugin stand-in's lines go to standard output.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Elbevan.Zion;
using UnityEngine;
using UnityEngine.UI;

public sealed class HostOptions
{
    public string Device = "desktop";
    /// <summary>
    /// By default the server folder is "server" beside the executable, whatever the current
    /// directory.
    /// </summary>
    public string Server = Path.Combine(AppContext.BaseDirectory, "server");
    public string Prefs;
    public string Link;
    public bool Debug;

    public static HostOptions Parse(string[] args)
    {
        var o = new HostOptions();
        for (int i = 0; i < args.Length; i++)
        {
            // Next advances the loop variable itself, so a flag's value is used up and never read
            // as a flag. A flag given last, with no value after it, throws.
            string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException(args[i] + " needs a value");
            switch (args[i])
            {
                case "--device": o.Device = Next(); break;
                // GetFullPath resolves a relative path against the current directory at parse
                // time.
                case "--server": o.Server = Path.GetFullPath(Next()); break;
                case "--prefs": o.Prefs = Path.GetFullPath(Next()); break;
                case "--link": o.Link = Next(); break;
                case "--debug": o.Debug = true; break;
                // Main catches every ArgumentException from here, prints the message and the
                // usage, and returns 2.
                default: throw new ArgumentException("unknown option " + args[i]);
            }
        }
        // The device is checked only after the loop, so when --device is given more than once, the
        // last value is the one checked.
        if (o.Device != "desktop" && o.Device != "cardboard") throw new ArgumentException("--device desktop|cardboard");
        return o;
    }
}

public static class Program
{
    /// <summary>
    /// The string goes to the native library as UTF-8.
    /// </summary>
    [DllImport("ZionPlugin")]
    static extern int ZionStubRaise([MarshalAs(UnmanagedType.LPUTF8Str)] string json);

    const float FrameTime = 1f / 60f;
    static HostOptions options;
    static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
    /// <summary>
    /// The reader thread sets this only after enqueuing its last line. Seeing it true with an empty
    /// queue therefore means no input is left.
    /// </summary>
    static volatile bool endOfInput;
    static readonly Queue<Action> frameActions = new Queue<Action>();  // multi-frame commands, one step a frame
    /// <summary>
    /// MinValue means no wait is pending.
    /// </summary>
    static DateTime waitUntil = DateTime.MinValue;
    static bool quit, linkSent;
    static float yaw, pitch;  // the head's rotation as the host last set it

    public static int Main(string[] args)
    {
        try { options = HostOptions.Parse(args); }
        catch (ArgumentException e)
        {
            Console.Error.WriteLine(e.Message + "\nusage: ZionHost [--device desktop|cardboard] [--server <folder>] [--prefs <file>] [--link <url>] [--debug]");
            return 2;
        }
        // AutoFlush puts each line on standard output as soon as it is written, so a program
        // reading the pipe sees it straight away.
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        EngineHost.LogHandler = Console.WriteLine;

        bool tempPrefs = options.Prefs == null;
        // With no --prefs, a fresh file name is made from a GUID, and that file is deleted on
        // quit.
        PlayerPrefs.FilePath = options.Prefs ?? Path.Combine(Path.GetTempPath(), "zion-prefs-" + Guid.NewGuid().ToString("N") + ".txt");
        Application.streamingAssetsPath = Path.Combine(options.Server, "StreamingAssets");

        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) lines.Enqueue(line);
            endOfInput = true;
        }) { IsBackground = true, Name = "stdin" }.Start();

        Scenes.Register(options);
        EngineHost.LoadScene("Bootstrap");

        var clock = new Stopwatch();
        for (long frame = 0; !quit && !EngineHost.QuitRequested; frame++)
        {
            clock.Restart();
            // An exception in a frame or in a command is printed, and the loop goes on to the next
            // frame.
            try { EngineHost.Step(FrameTime); }
            catch (Exception e) { Console.WriteLine("Exception (frame " + frame + "): " + e); }
            try { BetweenFrames(); }
            catch (Exception e) { Console.WriteLine("Exception (command): " + e); }
            // The sleep is what is left of a 1/60 s frame after the work, truncated to whole
            // milliseconds. A 5 ms frame sleeps 11 ms, and a frame of 17 ms or more does not sleep
            // at all.
            int sleep = (int)(FrameTime * 1000 - clock.ElapsedMilliseconds);
            if (sleep > 0) Thread.Sleep(sleep);
        }

        Console.WriteLine("== quit");
        EngineHost.LogHandler = null;
        // Errors from Reset are ignored so the prefs file is still deleted and output flushed.
        try { EngineHost.Reset(); } catch (Exception) { }
        if (tempPrefs) try { File.Delete(PlayerPrefs.FilePath); } catch (Exception) { }
        Console.Out.Flush();
        Environment.Exit(0);
        return 0;
    }

    static void BetweenFrames()
    {
        // The link is checked every frame until sent, before anything else. It is sent at most
        // once, ahead of any queued step or wait.
        if (options.Link != null && !linkSent && LobbyIsIn())
        {
            linkSent = true;
            Raise(MiniJSON.Json.Serialize(new Dictionary<string, object> {
                { ZionMessageFormat.MessageTypeKey, ZionMessageFormat.OnAppLaunchedWithDeepLink }, { ZionMessageFormat.FetchURL, options.Link } }));
        }
        // At most one queued step runs a frame. New commands and the wait wait until every queued
        // step has run.
        if (frameActions.Count > 0) { frameActions.Dequeue()(); return; }
        // A wait holds back commands only; queued steps above still run.
        if (DateTime.UtcNow < waitUntil) return;
        while (lines.TryDequeue(out var raw))
        {
            string line = raw.Trim();
            // Blank and "#" lines are skipped without using up a frame, and at most one real
            // command runs a frame.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            Execute(line);
            return;
        }
        // This is reached only with no queued steps left and no wait pending. Input ending
        // therefore lets the last command's steps finish before quitting.
        if (endOfInput && lines.IsEmpty) quit = true;
    }

    // The deep link is raised once the home lobby is in: the app drops a link that comes earlier.
    static bool LobbyIsIn() =>
        ZionController.HasInstance() && ZionController.Instance.homeLobby != null && ZionLobbyManager.HasInstance()
        && ZionLobbyManager.Instance.currentLobby != null && !ZionController.Instance.UserInteractionDisabled();

    static void Raise(string json) => ZionStubRaise(json);  // the plugin says when it refuses one

    static void Execute(string line)
    {
        int sp = line.IndexOf(' ');
        // The command is the text before the first space. rest is everything after it, trimmed,
        // and a splits rest on spaces.
        string cmd = sp < 0 ? line : line.Substring(0, sp), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
        string[] a = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Parsing with the invariant culture reads "0.5" the same under any locale. A missing or
        // bad number throws, and Main prints the exception.
        float F(int i) => float.Parse(a[i], CultureInfo.InvariantCulture);
        switch (cmd)
        {
            // The key is pressed now and released one frame later.
            case "key": { var k = Key(rest); Input.PressKey(k); frameActions.Enqueue(() => Input.ReleaseKey(k)); break; }
            case "keydown": Input.PressKey(Key(rest)); break;
            case "keyup": Input.ReleaseKey(Key(rest)); break;
            case "look": Look(F(0), F(1)); break;
            case "lookat": LookAt(rest); break;
            case "click": Click(); break;
            case "tap":
                // Two tokens where the first is a number are read as screen coordinates, as in
                // "tap 100 200". Anything else is taken as an object name, as in "tap Play".
                if (a.Length == 2 && float.TryParse(a[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)) Tap(new Vector2(x, F(1)));
                else { var p = ScreenPointOf(rest); if (p.HasValue) Tap(p.Value); }
                break;
            case "swipe": Swipe(rest); break;
            case "pause": EngineHost.Pause(true); break;
            case "resume": EngineHost.Pause(false); break;
            case "raise": Raise(rest); break;
            case "network":  // what Application.internetReachability reports: none, mobile or wifi
                // Any value other than "none" or "mobile" reports local network reachability.
                Application.internetReachability = rest == "none" ? NetworkReachability.NotReachable
                    : rest == "mobile" ? NetworkReachability.ReachableViaCarrierDataNetwork : NetworkReachability.ReachableViaLocalAreaNetwork;
                break;
            case "wait": waitUntil = DateTime.UtcNow.AddSeconds(F(0)); break;
            case "show": Show(); break;
            case "quit": quit = true; break;
            default: Console.WriteLine("unknown command: " + cmd); break;
        }
    }

    /// <summary>
    /// The name is matched case-insensitively; an unknown name throws.
    /// </summary>
    static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
    static bool Cardboard => options.Device == "cardboard";

    // ---- head ----

    /// <summary>Sets the head's rotation: yaw to the right and pitch up, in degrees.</summary>
    static void Look(float y, float p)
    {
        yaw = y; pitch = p;
        // Pitch is negated because a positive x rotation looks down. Turning 10 to the right and
        // 20 up is Euler(-20, 10, 0).
        if (Cardboard) { GvrViewer.HostHeadRotation = Quaternion.Euler(-p, y, 0); return; }
        var rotator = UnityEngine.Object.FindObjectOfType<ZionMouseRotator>();
        // With no rotator in the scene, only the stored yaw and pitch change.
        if (rotator != null) rotator.targetDirection = new Vector2(-p, y);
    }

    static Transform GazeOrigin()
    {
        if (ZionGaze.HasInstance()) return ZionGaze.Instance.transform;
        return Camera.main != null ? Camera.main.transform : null;
    }

    /// <summary>Turns the head until the gaze centre points at the object: a few frames, each correcting the rest.</summary>
    static void LookAt(string name)
    {
        var target = FindObject(name);
        if (target == null) { Console.WriteLine("lookat: no active object " + name); return; }
        // The four steps are queued for four separate frames. Each measures the gaze afresh and
        // adds the remaining error to the yaw and pitch last set, so lag in reaching a direction
        // is corrected on the next step.
        for (int i = 0; i < 4; i++)
            frameActions.Enqueue(() =>
            {
                var o = GazeOrigin();
                // A destroyed target compares equal to null in Unity, and its step is then
                // skipped.
                if (o == null || target == null) return;
                Vector3 want = PointOf(target) - o.position, have = o.forward;
                // Atan2(x, z) gives the heading: a point at (1, 0, 1) is at 45. DeltaAngle wraps
                // the difference, so going from 350 to 10 gives 20 rather than -340.
                float dy = Mathf.DeltaAngle(Mathf.Atan2(have.x, have.z) * Mathf.Rad2Deg, Mathf.Atan2(want.x, want.z) * Mathf.Rad2Deg);
                // Asin of the normalised y gives the elevation: a point at (0, 1, 1) is 45 up. The
                // clamp keeps rounding from pushing the value past ±1.
                float dp = Mathf.Asin(Mathf.Clamp(want.normalized.y, -1, 1)) * Mathf.Rad2Deg - Mathf.Asin(Mathf.Clamp(have.normalized.y, -1, 1)) * Mathf.Rad2Deg;
                Look(yaw + dy, pitch + dp);
            });
    }

    static Vector3 PointOf(GameObject g)
    {
        var c = g.GetComponent<Collider>();
        // A disabled collider, such as a layout's before focus, is ignored, and the transform's
        // position is used.
        return c != null && c.enabled ? c.bounds.center : g.transform.position;
    }

    /// <summary>
    /// Each access builds a new list, so a caller that reads Active twice gets two separate
    /// snapshots.
    /// </summary>
    static IEnumerable<GameObject> Active => EngineHost.SceneObjects.Where(g => g.activeInHierarchy).ToList();

    static string TextOf(GameObject g)
    {
        var t = g.GetComponent<Text>();
        // A disabled UI Text is skipped, and a TextMesh is read either way. With neither, the
        // result is null.
        if (t != null && t.enabled) return t.text;
        var m = g.GetComponent<TextMesh>();
        return m != null ? m.text : null;
    }

    /// <summary>By GameObject.Find, else the first active object of that name, else one whose text shows it
    /// (a text's object, or the button that holds it).</summary>
    static GameObject FindObject(string name)
    {
        // GameObject.Find takes an exact name or path. The fallback compares names ignoring case.
        var g = GameObject.Find(name) ?? Active.FirstOrDefault(x => string.Equals(x.name, name, StringComparison.OrdinalIgnoreCase));
        if (g != null) return g;
        var t = Active.FirstOrDefault(x => string.Equals(TextOf(x)?.Trim(), name, StringComparison.OrdinalIgnoreCase));
        if (t == null) return null;
        // The walk starts at the text's own object and returns the nearest one holding any
        // collider, enabled or not. Naming a button's visible text therefore finds the button.
        for (var p = t.transform; p != null; p = p.parent)
            if (p.GetComponent<Collider>() != null) return p.gameObject;
        return t;
    }

    // ---- trigger, taps, swipes ----

    static Vector2 Centre => new Vector2(Screen.width / 2f, Screen.height / 2f);

    /// <summary>The device's trigger: the keyboard selector key on the desktop, a screen touch (the
    /// viewer's button) on the phone; pressed one frame, released the next.</summary>
    static void Click()
    {
        // On the desktop the trigger is Space, released on the next frame.
        if (!Cardboard) { Input.PressKey(KeyCode.Space); frameActions.Enqueue(() => Input.ReleaseKey(KeyCode.Space)); return; }
        Tap(Centre);
    }

    /// <summary>
    /// Every simulated touch uses finger 0 with a tap count of 1.
    /// </summary>
    static Touch TouchAt(Vector2 p, TouchPhase phase, Vector2 delta = default) => new Touch { fingerId = 0, position = p, phase = phase, deltaPosition = delta, tapCount = 1 };

    static void Tap(Vector2 p)
    {
        // The mouse position, a touch and the Mouse0 key are all set at once, so code that reads
        // either the mouse or touches sees the same tap. Both end on the next frame.
        Input.mousePosition = p;
        Input.SetTouches(TouchAt(p, TouchPhase.Began));
        Input.PressKey(KeyCode.Mouse0);
        frameActions.Enqueue(() => { Input.SetTouches(TouchAt(p, TouchPhase.Ended)); Input.ReleaseKey(KeyCode.Mouse0); });
    }

    static Vector2? ScreenPointOf(string name)
    {
        var g = FindObject(name);
        // The camera is the one the gaze reports events with, falling back to the main camera.
        var cam = ZionGaze.HasInstance() ? ZionGaze.Instance.GetEventCamera() : Camera.main;
        if (g == null || cam == null) { Console.WriteLine("tap: no active object " + name + (cam == null ? " or no main camera" : "")); return null; }
        var s = cam.WorldToScreenPoint(PointOf(g));
        // WorldToScreenPoint returns the depth in z, and a depth of zero or less means the point
        // is not in front of the camera.
        if (s.z <= 0) { Console.WriteLine("tap: " + name + " is behind the camera"); return null; }
        return new Vector2(s.x, s.y);
    }

    /// <summary>A finger drag across the screen over six frames (left: from right to left).</summary>
    static void Swipe(string dir)
    {
        Vector2 d = dir == "left" ? Vector2.left : dir == "right" ? Vector2.right : dir == "up" ? Vector2.up : dir == "down" ? Vector2.down : Vector2.zero;
        if (d == Vector2.zero) { Console.WriteLine("swipe left|right|up|down"); return; }
        // The drag covers 40% of the screen and is centred on it. A left swipe on a 1920-wide
        // screen spans -768 in x, starting at x 1344 and ending at 576.
        Vector2 span = Vector2.Scale(d, new Vector2(Screen.width * 0.4f, Screen.height * 0.4f)), from = Centre - span / 2;
        const int steps = 5;
        Input.mousePosition = from;
        Input.SetTouches(TouchAt(from, TouchPhase.Began));
        Input.PressKey(KeyCode.Mouse0);
        // The touch begins in this frame, then five queued frames follow: four Moved and a final
        // Ended, each moving by a fifth of the span.
        for (int i = 1; i <= steps; i++)
        {
            // p and step are declared inside the loop, so each queued closure keeps its own
            // values.
            Vector2 p = from + span * i / steps, step = span / steps;
            bool last = i == steps;
            frameActions.Enqueue(() =>
            {
                Input.mousePosition = p;
                Input.SetTouches(TouchAt(p, last ? TouchPhase.Ended : TouchPhase.Moved, step));
                if (last) Input.ReleaseKey(KeyCode.Mouse0);
            });
        }
    }

    // ---- show ----

    static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

    static void Show()
    {
        Console.WriteLine("== screen");
        foreach (var g in Active)
        {
            string text = TextOf(g);
            // Anything with a UI Button or a ZionResponder counts as a button. An object with text
            // is listed by its text instead.
            bool button = g.GetComponent<Button>() != null || g.GetComponent<ZionResponder>() != null;
            // Newlines are escaped so each object stays on one output line.
            if (!string.IsNullOrEmpty(text)) Console.WriteLine(PathOf(g.transform) + " [Text: " + text.Replace("\n", "\\n") + "]");
            else if (button) Console.WriteLine(PathOf(g.transform) + " [Button]");
        }
        string over = ZionGaze.HasInstance() && ZionGaze.Instance.overGameObject != null ? PathOf(ZionGaze.Instance.overGameObject.transform) : "nothing";
        Console.WriteLine("gaze: " + over);
        if (ZionController.HasInstance())
        {
            var c = ZionController.Instance;
            string lobby = ZionLobbyManager.HasInstance() && ZionLobbyManager.Instance.currentLobby != null ? ZionLobbyManager.Instance.currentLobby.lobbyId : "-";
            bool theater = ZionTheaterManager.HasInstance() && ZionTheaterManager.Instance.inTheater;
            // A surface is looked for only while in the theater.
            var surface = theater ? Active.FirstOrDefault(g => g.name.StartsWith("$") && g.name.EndsWith("_surface")) : null;
            // All the state goes on one line: VR mode, current lobby id or "-", theater state, the
            // surface's name if found, and whether input is enabled.
            Console.WriteLine("vr mode: " + (c.vrmode ? "on" : "off") + "; lobby: " + lobby + "; theater: " + (theater ? (ZionTheaterManager.Instance.IsPaused() ? "paused" : "playing") : "no")
                + (surface != null ? "; sphere: " + surface.name : "")
                + "; input: " + (c.UserInteractionDisabled() ? "disabled" : "enabled"));
        }
        Console.WriteLine("==");
    }
}
