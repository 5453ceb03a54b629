// Stand-in for the Google VR SDK (GvrViewer, GvrHead, GvrEye, StereoController, GvrProfile,
// ControllerState, Pose3D). There is no phone here: the head pose comes from the host through
// GvrViewer.HostHeadRotation, the phone's back button is the Escape key (as on Android), and the
// rendering settings (VR mode, screen scale, eye culling) keep their values and do nothing else.
using System.Linq;
using UnityEngine;

public class Pose3D
{
    public Quaternion Orientation { get; internal set; } = Quaternion.identity;
}

public class GvrProfile
{
    public struct Lenses { public float separation, offset, screenDistance; }
    public struct MaxFOV { public float outer, inner, upper, lower; }
    public struct Viewer { public Lenses lenses; public MaxFOV maxFOV; }
}

// Filled by a controller provider; the app reads none of its values.
public class ControllerState { }

public class GvrViewer : MonoBehaviour
{
    public enum Eye { Left, Right, Center }
    public enum Distortion { Distorted, Undistorted }

    // The head's orientation in the world, set by the host (the phone's sensors in the real SDK).
    public static Quaternion HostHeadRotation = Quaternion.identity;

    static GvrViewer instance;
    Quaternion recenter = Quaternion.identity;

    // The viewer in the scene; one is made when the scene has none.
    public static GvrViewer Instance
    {
        get
        {
            if (instance == null) instance = FindObjectOfType<GvrViewer>();
            if (instance == null) instance = new GameObject("GvrViewerMain").AddComponent<GvrViewer>();
            return instance;
        }
    }

    void Awake() { if (instance == null) instance = this; }

    public bool VRModeEnabled { get; set; } = true;
    public float StereoScreenScale { get; set; } = 1f;
    // No distortion pass renders here, so there is no stereo screen unless the host sets one.
    public RenderTexture StereoScreen { get; set; }
    public bool BackButtonPressed => Input.GetKeyDown(KeyCode.Escape);
    public Pose3D HeadPose { get; } = new Pose3D();

    // Reads the head pose: the host's rotation, turned so that the last recenter faces forward.
    public void UpdateState() => HeadPose.Orientation = recenter * HostHeadRotation;

    // The current heading becomes forward (yaw only, as the SDK does).
    public void Recenter()
    {
        recenter = Quaternion.Euler(0f, -HostHeadRotation.eulerAngles.y, 0f);
        UpdateState();
    }

    public void ShowSettingsDialog() => Debug.Log("GvrViewer: settings dialog (no viewer settings on this machine)");

    // A symmetric perspective for one eye of the stereo screen, with a Cardboard viewer's field
    // of view (40 degrees to each side).
    public Matrix4x4 Projection(Eye eye, Distortion distortion = Distortion.Distorted)
    {
        float t = Mathf.Tan(40f * Mathf.Deg2Rad), near = 0.1f, far = 1000f;
        float aspect = StereoScreen != null && StereoScreen.height > 0 ? StereoScreen.width / 2f / StereoScreen.height : 1f;
        var m = new Matrix4x4();
        m[0, 0] = 1f / (t * aspect);
        m[1, 1] = 1f / t;
        m[2, 2] = -(far + near) / (far - near);
        m[2, 3] = -2f * far * near / (far - near);
        m[3, 2] = -1f;
        return m;
    }
}

// Turns its object with the head pose each frame (in Update when updateEarly, else LateUpdate).
public class GvrHead : MonoBehaviour
{
    public bool trackRotation = true;
    public bool updateEarly;
    int updatedFrame = -1;

    void Update() { if (updateEarly) UpdateHead(); }
    void LateUpdate() { UpdateHead(); }

    void UpdateHead()
    {
        if (updatedFrame == Time.frameCount) return;
        updatedFrame = Time.frameCount;
        GvrViewer.Instance.UpdateState();
        if (trackRotation) transform.localRotation = GvrViewer.Instance.HeadPose.Orientation;
    }
}

public class GvrEye : MonoBehaviour
{
    public GvrViewer.Eye eye;
    // Layers this eye's camera shows differently from the rig's camera (rendering only).
    public LayerMask toggleCullingMask;
}

public class StereoController : MonoBehaviour
{
    // The eyes under the rig, left first.
    public GvrEye[] Eyes => GetComponentsInChildren<GvrEye>(true).OrderBy(e => e.eye).ToArray();

    // Recomputes the eyes' render values after a change of screen scale; nothing renders here.
    public void UpdateStereoValues() { }
}
