/*
 * Google VR device layer that turns the viewer's head pose into rotations on four transforms from
 * ZionDeviceManager.transformStack. In stereo, the GVR head object tracks rotation and LateUpdate
 * only copies head and left-eye values into the center-camera fields. In mono, LateUpdate either
 * turns filtered head yaw into clamped, half-speed yaw drag, or splits the head pose into roll and
 * yaw-pitch parts. EnableStereo and the ClampRotation setter set resetDirection, and Update clears
 * it once by zeroing the stack. Awake must run before Start, which must run before any absolute
 * yaw offset is applied.
 */
using UnityEngine;

namespace Elbevan.Zion
{
	public class ZionDeviceInterface_googlevr : ZionDeviceInterface
	{
		protected GvrHead               _head;
		protected StereoController      _cameraRig;
		protected bool					resetDirection = false;
		protected Quaternion			lastRot = Quaternion.identity;
		protected float					rotationScale = 1f;
		protected Quaternion			lowPassValues;
		protected Quaternion            initialRotation;

		protected Transform yawTransform;
		protected Transform yawPitchHeadPoseTransform;
		protected Transform pitchTransform;
		protected Transform rollHeadPoseTransform;

		public override ZionDeviceType getDeviceType() { return ZionDeviceType.GoogleVR; }

		/// <summary>
		/// Reads indices 0 to 3, so the manager must have filled at least four transforms before
		/// this component wakes.
		/// </summary>
		public virtual void Awake() {
			yawTransform = ZionDeviceManager.Instance.transformStack [0];
			yawPitchHeadPoseTransform = ZionDeviceManager.Instance.transformStack [1];
			pitchTransform = ZionDeviceManager.Instance.transformStack [2];
			rollHeadPoseTransform = ZionDeviceManager.Instance.transformStack [3];
		}

		/// <summary>
		/// Seeds the filter with the live head orientation so the first Slerp does not start from a
		/// default all-zero quaternion.
		/// </summary>
		public virtual void Start()
		{
			initialRotation = yawTransform.rotation;
			lowPassValues = GvrViewer.Instance.HeadPose.Orientation;
		}

		public virtual void Update ()
		{
			// The reset waits until both head and rig are set; until then the flag stays raised
			// and is retried every frame.
			if (resetDirection && _head != null && _cameraRig != null)
			{
				for (int i = 0; i < ZionDeviceManager.Instance.transformStack.Length; i++) {
					ZionDeviceManager.Instance.transformStack [i].rotation = 
						Quaternion.identity;
				}
				_head.transform.rotation = Quaternion.identity;

				resetDirection = false;
			}
		}

		public virtual void LateUpdate()
		{
			// get positional and rotation information from the head for the centerCamera (which is now as good as a CenterEye position)

			if (_head != null)
			{
				centerCameraWorldOrigin = _head.transform.position;
				centerCameraWorldOrientation = _head.transform.rotation;
				centerCameraLocalOrigin = _head.transform.localPosition;
			}

			if (IsStereoEnabled()) {
				if(leftCamera != null)
					centerCameraLocalOrientation = leftCamera.transform.rotation;
			} else if (clampRotation){
				// Yaw is the signed shortest step between frames: last 350°, now 10° gives
				// DeltaAngle 20°, times rotationScale 0.5 gives 10° of drag.
				Quaternion rotFilt = LowPassFilter(getHeadRotation(), 0.1f);
				Vector3 currentEuler = rotFilt.eulerAngles;
				Vector3 lastEuler = lastRot.eulerAngles;
				Quaternion pitchFixed = rotFilt * Quaternion.Euler(-currentEuler.x, 0, 0);
				Vector3 currentEulerPitchFixed = pitchFixed.eulerAngles;

				if (clampRotationDegrees == 0f)
				{
					SetYawPitchOffsetDegrees(
						0f,
						0f
					);
				}
				else
				{
					SetYawPitchOffsetDegrees(
						Mathf.DeltaAngle(lastEuler.y, currentEulerPitchFixed.y) * rotationScale,
						0f
					);
				}

				// Only yawTransform carries view rotation in clamp mode, so the other pose
				// transforms are held at identity.
				pitchTransform.localRotation = Quaternion.identity;
				yawPitchHeadPoseTransform.localRotation = Quaternion.identity;
				rollHeadPoseTransform.localRotation = Quaternion.identity;
				// Stores the pitch-stripped rotation so the next frame's yaw delta is measured
				// against it.
				lastRot = pitchFixed;
				centerCameraLocalOrientation = Quaternion.identity;
			} else {
			// Changes under 2° are smoothed at ratio 0.5 to damp jitter, while larger jumps skip
			// the filter and reset its state so fast turns do not lag.
			Quaternion headrot = getHeadRotation();
			if (Quaternion.Angle(headrot, lowPassValues) < 2.0)
			{
				headrot = LowPassFilter(headrot, 0.5f);
			}
			else
			{
				lowPassValues = headrot;
			}
			rollHeadPoseTransform.localRotation = Quaternion.Euler(0,0, headrot.eulerAngles.z);
			// Removing the roll keeps the two transforms composing back to the full head rotation.
			yawPitchHeadPoseTransform.localRotation = headrot * Quaternion.Inverse(rollHeadPoseTransform.localRotation);
			// Flips gravity to the negative-z side and measures tilt from (0,0,-1); center
			// orientation is refreshed only beyond 22°, otherwise the last value stays.
			Vector3 yDir = Input.acceleration;
			if( yDir.z > 0 ) {
				yDir = -yDir;
			}
			float yAngleFromStraightUp = Vector3.Angle(yDir, new Vector3(0,0,-1));
			float tooPitchedUpAngleThreshold = 22.0f; // 22 degrees
			if (yAngleFromStraightUp > tooPitchedUpAngleThreshold) {
			    centerCameraLocalOrientation = pitchTransform.rotation;
			}
		}

		}

		protected virtual Quaternion getHeadRotation()
		{
			// Refreshes the viewer state first so the orientation belongs to the current frame.
			GvrViewer.Instance.UpdateState();
			return GvrViewer.Instance.HeadPose.Orientation;
		}

		private Quaternion LowPassFilter(Quaternion inputValues, float ratio)
		{
			// Both mono branches share lowPassValues, and each call moves it by the given ratio
			// toward the input.
			lowPassValues = Quaternion.Slerp(lowPassValues, inputValues, ratio);
			return lowPassValues;
		}

		protected void printCardboardProfileDeviceValues(GvrProfile.Viewer device)
		{
			Logger.DebugLog ("printCardboardProfileDeviceValues");

			Logger.DebugLog("LENSES: ");
			Logger.DebugLog("separation: " + device.lenses.separation);
			Logger.DebugLog("offset: " + device.lenses.offset);
			Logger.DebugLog("screenDistance: " + device.lenses.screenDistance);

			Logger.DebugLog("MAX FOV: ");
			Logger.DebugLog("outer: " + device.maxFOV.outer);
			Logger.DebugLog("inner: " + device.maxFOV.inner);
			Logger.DebugLog("upper: " + device.maxFOV.upper);
			Logger.DebugLog("lower: " + device.maxFOV.lower);

			Logger.DebugLog("DISTORTION: ");
		}


		#region Stereo / Left-right eye virtuals

		public override void Recenter ()
		{
			// The GVR view is recentered before base fires the recenter handlers, so subscribers
			// see the new pose.
			GvrViewer.Instance.Recenter();

			base.Recenter();
		}

		public override void EnableStereo(bool isEnabled)
		{
			base.EnableStereo(isEnabled);

			GvrViewer.Instance.VRModeEnabled = isEnabled;
			if (_head != null)
			{
				// Update head track options based on stereo/vr mode.
				_head.trackRotation = isEnabled;
				// Outside stereo, head rotation tracking is off and the head updates early, and a
				// full transform reset is queued for Update.
				_head.updateEarly = !isEnabled;
				resetDirection = true;
			}
		}

		public override Camera GetMonoCamera() { return Camera.main; }

		public override bool ClampRotation
		{
			get { return clampRotation; }
			set 
			{ 
				base.ClampRotation = value;
				// Clamping halves the yaw drag speed and queues a transform reset.
				if (base.ClampRotation) {
					rotationScale = 0.5f;
					resetDirection = true;
				} else {
					rotationScale = 1.0f;
				}
			}
		}

		public override void SetYawPitchOffsetDegrees(float yawOffset, float pitchOffset)
		{
			// this is not in the _cameraRig.transform because the rigMono will drift if the user continually rotates to the left.
			yawTransform.Rotate (0, yawOffset, 0);
			if (clampRotation){
				float max = clampRotationDegrees / 2.0f;
				Vector3 localEuler = yawTransform.localEulerAngles;
				// Maps 0–360 to −180–180 before clamping to half the clamp range, so a 90° range
				// allows ±45°.
				localEuler.y = localEuler.y > 180 ? localEuler.y - 360 : localEuler.y;
				localEuler.y = Mathf.Clamp(localEuler.y, -max, max);
									
				// Eases toward the clamped angle at twice deltaTime per frame instead of snapping
				// back.
				localEuler.y = Mathf.LerpAngle(yawTransform.localEulerAngles.y, localEuler.y, Time.deltaTime * 2);
				yawTransform.localEulerAngles = localEuler;
			}else{
				pitchTransform.Rotate (pitchOffset, 0, 0);
			}
			base.SetYawPitchOffsetDegrees(yawOffset, pitchOffset);
		}

		public override void SetYawOffsetAbsolute(float yawOffset)
		{
			// Replaces any accumulated yaw with an offset from the rotation captured in Start.
			yawTransform.rotation = (initialRotation * Quaternion.Euler (0, yawOffset, 0));
		}

		#endregion

		#region Splash screen methods

		public override SplashScreenType GetSplashScreenType()
		{
			return SplashScreenType.Doorman;
		}

		#endregion Splash screen methods

		#region Utility / extra

		public override void ShowSettingsDialog()
		{
			GvrViewer.Instance.ShowSettingsDialog();
		}

		public override float GetRenderTargetEyeWidth()
		{
			if(GvrViewer.Instance.StereoScreen != null)
			{
				// Each eye gets half the stereo screen width.
				return GvrViewer.Instance.StereoScreen.width / 2;
			}
			return Screen.width;
		}

		protected virtual GvrViewer.Eye GetFOVEye()
		{
			return GvrViewer.Eye.Left;
		}

		public override float GetEyeHorizontalFOV()
		{
			float verticalFov = 0f;
			float w;
			float h;

			if(GvrViewer.Instance.StereoScreen != null)
			{
				Matrix4x4 projectionMatrix = GvrViewer.Instance.Projection(GetFOVEye(), GvrViewer.Distortion.Distorted);
				// m[1,1] is the cotangent of half the vertical FOV, so m[1,1] = 1 gives 90°.
				verticalFov = 2f * Mathf.Atan(1f / projectionMatrix[1,1]) * Mathf.Rad2Deg;
				w = GetRenderTargetEyeWidth();
				h = GvrViewer.Instance.StereoScreen.height;
			}
			else
			{
				verticalFov = GetMonoCamera().fieldOfView;
				w = Screen.width;
				h = Screen.height;				
			}
			
			return VerticalFovToHorizontalFov(verticalFov, w, h);
		}
		#endregion Utility / extra
	}
}
