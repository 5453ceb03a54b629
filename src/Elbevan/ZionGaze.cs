/*
 * Drives a cursor rig that follows either the head or a pointer. Each frame ZionGaze re-anchors
 * itself to the center camera or to the device pointer pose, estimates how far away the looked-at
 * surface is, and pushes the reticle and loading spinner out to that depth. Controller state
 * events from the current device switch between gaze and laser-pointer modes, which choose the
 * reticle size set and whether the rig is parented to the camera. Show, MakeCursorInvisible and
 * HideCursor set shared flags that UpdateGazeReticleEnabled combines to decide whether the reticle
 * Image is enabled. FollowGaze copies the singleton's world pose every frame, so it needs a
 * ZionGaze instance to exist.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Elbevan{
namespace Zion{
public class FollowGaze : MonoBehaviour{
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Rotation and position are copied from the singleton every frame, so this object mirrors
		// the rig's world pose without being parented to it.
		transform.rotation = ZionGaze.Instance.transform.rotation;
		transform.position = ZionGaze.Instance.transform.position;
	}
}

public class ZionGaze : ZionSingleton<ZionGaze> {
	/// <summary>
	/// These values index cursorIdleSizes and cursorHoverSizes, so their order must match the
	/// entries in those arrays.
	/// </summary>
	public enum cursorReticuleSize {
		Gaze = 0,
		LaserPointer = 1
	};

	/// <summary>
	/// Near and far bounds of the logarithmic depth encoding that GetCursorDepth reads from the
	/// depth texture.
	/// </summary>
	const float close = 0.2f;
	const float far = 100.0f;
	const bool useDiagnosticCube = false;
	/// <summary>
	/// Depth used when no estimate is available, and the reference depth that UpdateRelativeScale
	/// treats as scale one.
	/// </summary>
	const float defaultDepth = 1.5f;
	/// <summary>
	/// Returned when the gaze hits nothing and no depth texture is usable.
	/// </summary>
	const float missHitDepth = 2.75f;

	public Canvas canvas; // Ideally the canvas of the reticle so that we can set RenderCamera = cam
	public Image gazeReticle; // Pass in the image of the reticle so that we can fade it up or down
	public Material laserMaterial;
	public Sprite laserPointer;
	public float gazeOffset = 10f;
	public float maxGazeOffset = 10f;
	public string[] selectionLayers = new string[] {"UI"}; // Specify which layers cast UI interactions - it's recommended to explicitly only use one layer for UI items
	float magnitudeOffset;

	float currentCursorDepth;
	public bool useDepthRelativeScale;
	public GameObject depthScalar;

	public bool useCursorDepth = true;
	GameObject depthTestCube;
	/// <summary>
	/// Each array is indexed by cursorSize, with entry 0 for gaze and entry 1 for laser pointer,
	/// and the hover sizes are larger than the idle ones.
	/// </summary>
	Vector3[] cursorIdleSizes = new Vector3[] {new Vector3(.4f,.4f,1f), new Vector3(2.5f,2.5f,1f)};
	Vector3[] cursorHoverSizes = new Vector3[] {new Vector3(.7f,.7f,1f), new Vector3(4f,4f,1f)};
	int cursorSize;

	public GameObject spinnerTransform;
	public Image spinner;
	public Image progress;
	public Sprite whiteClear;
	public Sprite whiteBlack;
	bool showingProgress;

	public bool attachedToCamera{ get; private set; }

	bool _isOnObject = false;
	public bool isOnObject {
		get {
			return _isOnObject;
		}
		set {
			_isOnObject = value;

		}
	}
	GameObject _overGameObject = null;
	public GameObject overGameObject {
		get {
			return _overGameObject;
		}
		set {
			// A new target is kept only while isOnObject is set, the target differs from the
			// current one and it has an IPointerClickHandler. Any other value, including a repeat
			// of the current target, clears the target and ends the hover look.
			if (isOnObject && value != _overGameObject && HasOnPointerClick(value)) {
				_overGameObject = value;
				// Hover styling is applied only when the target also carries a ZionResponder;
				// otherwise the target is stored but the reticle keeps its look.
				ZionResponder responder = _overGameObject.GetComponent(typeof(ZionResponder)) as ZionResponder;
				if (responder != null) {
					OnHover(true);
				}
			} else {
				_overGameObject = null;
				OnHover(false);
			}
		}
	}
	float? distance = null;
	public float? Distance {
		set {
			var oldValue = distance;
			// The incoming distance is converted to this rig's local units, e.g. 3 with
			// localScale.x 1.5 gives 2, and Show re-places the reticle only when that value
			// changed while the reticle is enabled.
			distance = value / this.transform.localScale.x;
			if (distance != oldValue && _gazeReticleEnabled) {
				this.Show (true);
			}
		}
	}

	public bool currentState = true;
	bool cursorHover = true;
	/// <summary>
	/// Places the reticle and spinner at the stored distance, or at 30 in VR mode and 20 otherwise,
	/// then resolves visibility. An invisible cursor forces isShown to false, and the device's
	/// minimal mode is switched on whenever the reticle ends up hidden. Nothing happens while
	/// canvas is null.
	/// </summary>
	public void Show(bool isShown) {
		if (canvas != null) {
			if (ZionController.Instance.vrmode) {
				gazeReticle.transform.localPosition = new Vector3(0f, 0f, distance.HasValue ? distance.Value : 30.0f);
				spinnerTransform.transform.localPosition = new Vector3(0f, 0f, distance.HasValue ? distance.Value : 30.0f);
			} else {
				gazeReticle.transform.localPosition = new Vector3(0f, 0f, distance.HasValue ? distance.Value : 20.0f);
				spinnerTransform.transform.localPosition = new Vector3(0f, 0f, distance.HasValue ? distance.Value : 20.0f);
			}
			
			if (_isCursorInvisible) {
				_gazeReticleEnabled = false;
				isShown = false;
			} else {
				_gazeReticleEnabled = true;
			}
			UpdateGazeReticleEnabled();
			currentState = isShown;

			if (isShown) {
				_gazeReticleEnabled = true;
				ZionDeviceManager.Instance.GetCurrentDevice().SetMinimalMode(false);
			}
			else {
				_gazeReticleEnabled = false;
				ZionDeviceManager.Instance.GetCurrentDevice().SetMinimalMode(true);
			}		
			UpdateGazeReticleEnabled();
		}
	}

	/// <summary>
	/// Resets showingProgress so the next UpdateProgressPercent call switches the spinner to its
	/// progress sprite again; the progress ring is enabled only when both arguments are true.
	/// </summary>
	public void ShowLoading(bool isShown, bool showProgress = false) {
		// Update spinner, progress, and action animations
		spinnerTransform.SetActive(isShown);
		spinner.sprite = whiteClear;
		spinner.color = ZionController.Instance.HighlightColor;
		progress.enabled = isShown && showProgress;
		progress.fillAmount = 0;
		showingProgress = false;
	}

	public void UpdateProgressPercent(float fraction) {
		// The first update after ShowLoading swaps in the whiteBlack sprite at half-transparent
		// white; later calls only move the fill.
		if (!showingProgress) {
			spinner.sprite = whiteBlack;
			spinner.color = new Color(1f,1f,1f,0.5f);
			showingProgress = true;
		}
		progress.fillAmount = fraction;
	}

	private bool _isCursorInvisible = false;
	public void MakeCursorInvisible (bool makeInvisible) {
		_isCursorInvisible = makeInvisible;
		if(_isCursorInvisible) {
			Show(false);
		} else {
			Show(true);
		}
	}

	bool _isCursorHidden = false;
	/// <summary>
	/// Unlike MakeCursorInvisible, this leaves currentState and minimal mode alone and only masks
	/// the Image, so a later Show cannot enable the reticle while hidden is true.
	/// </summary>
	public void HideCursor (bool hidden) {
		_isCursorHidden = hidden;
		UpdateGazeReticleEnabled();
	}

	bool _gazeReticleEnabled = false;
	private void UpdateGazeReticleEnabled () {
		gazeReticle.enabled = _gazeReticleEnabled && !_isCursorHidden;
	}

	/// <summary>
	/// Acts only when the hover state changes. cursorHover starts true, so the OnHover(false) call
	/// in Start applies the idle colour and size at startup.
	/// </summary>
	public void OnHover(bool isHovering) {
		Color offColor = new Color(1f, 1f, 1f, 0.25f);
		Color ringColor = ZionController.Instance.HighlightColor;
		ringColor.a = 1f;
		if (isHovering && !cursorHover) {
			gazeReticle.CrossFadeColor(ringColor, 0.25f, true,true);
			gazeReticle.rectTransform.localScale = cursorHoverSizes[cursorSize];
			cursorHover = true;
		} else if (!isHovering && cursorHover) {
			gazeReticle.CrossFadeColor(offColor, 0.25f, true, true);
			gazeReticle.rectTransform.localScale = cursorIdleSizes[cursorSize];
			cursorHover = false;
		}

		UpdateRelativeScale();
	}

	void Awake() {
		attachedToCamera = true;
		ZionDeviceManager.Instance.GetCurrentDevice().controllerStateChanged += ControllerStateChanged;
	}
	
	bool willUseGaze;
	bool willUpdateGaze;
	void ControllerStateChanged(ZionDeviceInterface sender, ControllerStateChangeEventArgs e) {
		this.willUseGaze = e.willUseGaze;
		this.willUpdateGaze = e.willUpdateGaze;

		// Using gaze with an updated pointer pose means laser-pointer mode, where the rig detaches
		// from the camera and uses the larger size set; plain gaze reattaches it and uses the
		// small set. With gaze off, the reticle is deactivated and the rig follows the pointer
		// only if willUpdateGaze is set.
		if (e.willUseGaze) {
			gazeReticle.gameObject.SetActive(true);
			if (e.willUpdateGaze) {
				attachedToCamera = false;
				cursorSize = (int)cursorReticuleSize.LaserPointer;
				gazeReticle.rectTransform.localScale = cursorIdleSizes[cursorSize];
			} else {
				attachedToCamera = true;
				cursorSize = (int)cursorReticuleSize.Gaze;
				gazeReticle.rectTransform.localScale = cursorIdleSizes[cursorSize];
				gazeReticle.material.renderQueue = 4005;
			}
		} else {
			gazeReticle.gameObject.SetActive(false);
			attachedToCamera = !e.willUpdateGaze;
		}
		UpdateRelativeScale();
	}

	void UpdateRelativeScale() {
		if (depthScalar != null) {
			if (useDepthRelativeScale) {
				// Scale is proportional to cursor depth over defaultDepth, e.g. depth 3 gives 3 /
				// 1.5 = 2, and it resets to one when depth scaling is off.
				float scale = currentCursorDepth / defaultDepth;
				depthScalar.transform.localScale = Vector3.one * scale;
			} else {
				depthScalar.transform.localScale = Vector3.one;
			}
		}
	}

	// Use this for initialization
	void Start () {
		ZionMessageCenter.Instance.AddMessageHandler(ZionMessageFormat.OnVRMode, OnVRMode);

		// Add a selection camera, which allows us to disable its clear flags
		_selectionCamera = gameObject.AddComponent<Camera>();
		// The camera is kept disabled so it does not render by itself; it is handed to each canvas
		// below as worldCamera and returned by GetEventCamera.
		_selectionCamera.enabled = false;

		// AddComponent a physics raycaster that we can use later when forcing events
		_rayCaster = gameObject.AddComponent<PhysicsRaycaster>();
		// The mask is built from every layer in selectionLayers.
		_rayCaster.eventMask = 0;
		// Each named layer adds its bit to the raycaster's mask, e.g. layers 5 and 8 give 0x20 |
		// 0x100 = 0x120.
		foreach (string layerName in selectionLayers) {
			_rayCaster.eventMask |= 1 << LayerMask.NameToLayer(layerName);
		}
		
		// Set all cameras to the same thing
		Canvas[] allCanvases = GameObject.FindObjectsOfType(typeof(Canvas)) as Canvas[];
		// Canvases are collected once here, so canvases created after Start keep their own
		// worldCamera.
		foreach(Canvas c in allCanvases) {
			c.worldCamera = _selectionCamera;
		}
		OnHover(false);

		if (ZionController.Instance.vrmode) {
			gazeReticle.transform.localPosition = new Vector3(0f, 0f, 30f);
			spinnerTransform.transform.localPosition = new Vector3(0f, 0f, 30f);
		} else {
			gazeReticle.transform.localPosition = new Vector3(0f, 0f, 20f);
			spinnerTransform.transform.localPosition = new Vector3(0f, 0f, 20f);
		}
	}

	Color savedReticleColor;
	public void FlashReticleDebug() {
		savedReticleColor = gazeReticle.color;
		gazeReticle.color = Color.yellow;
		// Invoke looks up UnflashReticleDebug by name, so renaming that method stops the colour
		// from being restored.
		this.Invoke("UnflashReticleDebug", 0.5f);
	}
	void UnflashReticleDebug() {
		gazeReticle.color = savedReticleColor;
	}

	/// <summary>
	/// Returns defaultDepth unless a lobby manager and a controller exist and the lobby transition
	/// is Ready or OnTransitionInEnd. Otherwise the depth comes from the gaze hit or from the depth
	/// texture.
	/// </summary>
	float GetCursorDepth() {
		if (ZionLobbyManager.Instance == null){
			return defaultDepth;
		}
		bool inTransition = true;
		if (ZionLobbyManager.Instance.transitionStatus == ZionTransition.Status.OnTransitionInEnd){
			inTransition = false;
		}
		if (ZionLobbyManager.Instance.transitionStatus == ZionTransition.Status.Ready){
			inTransition = false;
		}
		if (inTransition) {
			return defaultDepth;
		}

		if (ZionController.Instance == null) {
			return defaultDepth;
		}
		bool overObject = ZionController.Instance.zionInputModule.GazeOverObject;
		if (overObject) {
			// We're going to try to place the spinner somewhere in the middle of the hit. Negative magnitude means front of object
			Vector3 hit = ZionController.Instance.zionInputModule.GazeHit;
			// The distance from the rig to the hit point is pulled toward the viewer by
			// magnitudeOffset plus 0.05, so the cursor sits just in front of the surface.
			return (this.transform.position - hit).magnitude - magnitudeOffset - 0.05f;
		} else {
			// We're going to try to use the playback depth texture
			if (!ZionLobbyManager.Instance.hasDepthTexture) {
				return missHitDepth;
			} else {
				Texture2D depthMap = ZionLobbyManager.Instance.depthTexture;
				if (depthMap == null) {
					return missHitDepth;
				}
				Vector3 rotation = this.gameObject.transform.rotation.eulerAngles;
				// Yaw maps to the horizontal texture coordinate shifted by half a turn, e.g. yaw
				// 90 gives 0.25 - 0.5 = -0.25, which wraps to 0.75.
				float xOffset = rotation.y / 360.0f;
				xOffset -= 0.5f;
				if (xOffset < 0) {
					++xOffset;
				}
				// Pitch maps to the vertical coordinate: DeltaAngle turns a pitch of 30 into -30,
				// giving (-30 + 90) / 180 ≈ 0.33, and a level gaze samples the middle row.
				float yOffset = ((Mathf.DeltaAngle(rotation.x,0f) + 90.0f) / 180.0f);
				
				int x = (int)(depthMap.width * xOffset);
				int y = (int)(depthMap.height * yOffset);
				
				float logFar = Mathf.Log(far);
				float logClose = Mathf.Log(close);
				float range = logFar - logClose;
				float texel = depthMap.GetPixel(x, y).grayscale;
				// Texels encode depth on a log scale between close and far, with white nearest:
				// texel 1 gives 0.2, texel 0 gives 100, and texel 0.5 gives about 4.47.
				float logDepth = logClose + (1.0f - texel) * range;
				
				return Mathf.Exp(logDepth);
			}
		}
	}

	public void SetCursorDepth(float newDepth) {
		// Both objects are placed in world space along the rig's forward axis, so they follow
		// whichever camera or pointer pose Update has just applied.
		gazeReticle.transform.position = this.transform.position + this.transform.forward * newDepth;
		spinnerTransform.transform.position = this.transform.position + this.transform.forward * newDepth;
	}

	// Update is called once per frame
	void Update () 
	{
		Camera monoCamera;
		var currentDevice = ZionDeviceManager.Instance.GetCurrentDevice();
		// In stereo, the right-eye camera supplies the projection values copied below.
		if (currentDevice.IsStereoEnabled()) {
			monoCamera = currentDevice.GetRightCamera();
		} else {
			monoCamera = currentDevice.GetMonoCamera();
		}
		
		GameObject centerCameraGameObject = currentDevice.GetCenterCameraGameObject();
		// Without a center camera, the rig stays where it is for this frame.
		if (centerCameraGameObject == null)
			return;
	
		// follow the head orientation.
		Transform centerCameraParent = centerCameraGameObject.transform;

		if (attachedToCamera) {
			// Reparenting and copying the projection happen only when the parent changes, which
			// keeps the selection camera matching the view camera.
			if (monoCamera != null && transform.parent != centerCameraParent) {
				transform.SetParent(centerCameraParent);
				transform.localPosition = Vector3.zero;
				transform.localRotation = Quaternion.identity;
				_selectionCamera.fieldOfView = monoCamera.fieldOfView;
				_selectionCamera.aspect = monoCamera.aspect;
				_selectionCamera.orthographic = monoCamera.orthographic;
				_selectionCamera.orthographicSize = monoCamera.orthographicSize;
				_selectionCamera.nearClipPlane = monoCamera.nearClipPlane;
				_selectionCamera.farClipPlane = monoCamera.farClipPlane;
			}
			// With the transform already a child of the camera rig, it's already aligned with
			// the normal camera, so we just zero out local transform
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
		} else {
			transform.position = currentDevice.GetPointerPosition3D();
			transform.rotation = currentDevice.GetPointerRotation();
		}

		// With useCursorDepth off, the cursor stays at defaultDepth and currentCursorDepth keeps
		// its last value.
		float depth = defaultDepth;
		if (useCursorDepth) {
			depth = GetCursorDepth();
			currentCursorDepth = depth;
			UpdateRelativeScale();
		}
		SetCursorDepth(depth); // We'll use the same depth for the LaserPointer

		currentDevice.UpdateLaserPointerDistance(depth);
	}

	Camera _selectionCamera;
	PhysicsRaycaster _rayCaster;
	
	// In VR mode this clamps the pitch of the head orientation and drops the roll.
	public Quaternion GetUIOrientationNearGaze() {
		Quaternion hmdRotation = ZionDeviceManager.Instance.GetCurrentDevice().centerCameraLocalOrientation;
		if (ZionController.Instance.vrmode) {
			float pitch = hmdRotation.eulerAngles.x;
			// eulerAngles reports pitch in 0..360, so it is wrapped to [-180, 180) before
			// clamping, e.g. 300 becomes -60 and is then clamped to -45.
			while (pitch >= 180f) {
				pitch -= 360f;
			}
			while (pitch < -180f) {
				pitch += 360f;
			}
			
			return Quaternion.Euler(Math.Min(45.0f, Math.Max(-45f, pitch)), hmdRotation.eulerAngles.y, 0.0f);
		} else {
			return hmdRotation;
		}
	}

	bool HasOnPointerClick(GameObject go) {
		return go != null && go.GetComponent(typeof(IPointerClickHandler)) != null;
	}

	void OnVRMode(string messageType, Dictionary<string, object> jsonDict) {
		if (ZionController.Instance.vrmode) {
			// VR mode reuses the defaultDepth value of 1.5 as the spinner scale; other modes use
			// 5.
			spinnerTransform.transform.localScale = new Vector3(defaultDepth, defaultDepth, 1);
		}
		else {
			spinnerTransform.transform.localScale = new Vector3(5f, 5f, 1);
		}
	}

	public Camera GetEventCamera() {
		// Falls back to Camera.main until Start has created the selection camera.
		return _selectionCamera ? _selectionCamera : Camera.main;
	}

	public void UpdateGazeAnim(float value) {
		gazeReticle.fillAmount = value;
	}
}
}
}
