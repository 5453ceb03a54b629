using UnityEngine;
using System.Collections.Generic;

namespace Elbevan.Zion
{
	/// <summary>
	/// Base device layer: every virtual here is a fallback that device subclasses override; the
	/// defaults assume a generic stereo device with no extra hardware.
	/// </summary>
	public class ZionDeviceInterface : MonoBehaviour, IDeviceConfiguration
	{

		public enum SplashScreenType
		{
			VR,
			Doorman
		}

		public bool ShouldShowHmdVideoViewOnScreen = true;

		/// <summary>
		/// Unifies the center camera for stereo and mono mode.
		/// </summary>
		public Vector3 centerCameraWorldOrigin = Vector3.zero;
		public Quaternion centerCameraWorldOrientation = Quaternion.identity;
		public Vector3 centerCameraLocalOrigin = Vector3.zero;
		public Quaternion centerCameraLocalOrientation = Quaternion.identity;

		// Properties
		protected bool isStereoEnabled = true;
		/// <summary>
		/// Full yaw range in degrees; the Google VR subclass clamps to plus or minus half of it, so
		/// 180 allows 90 each way.
		/// </summary>
		protected float clampRotationDegrees = 180.0f;
		/// <summary>
		/// State for GetBackButtonPressed; cleared on resume so a press begun before a pause never
		/// completes as a click afterwards.
		/// </summary>
		private bool _backButtonDown = false;
		private float _backButtonDownTime = 0.0f;

		private bool isCameraInitialized;
		protected Camera leftCamera;
		protected Camera rightCamera;
		protected GameObject centerCameraGameObject;
		protected float yawOffsetDegrees;
		protected float pitchOffsetDegrees;
		protected bool clampRotation;
		public bool showDisclaimer;
		public bool isUseGLES3;

		public int leftEyeSceneLayer = 30;
		public int rightEyeSceneLayer = 31;
		public float nearClippingPlane = 0.1f;
		public float farClippigPlane = 1000.0f;

		public int layoutNumLayers = 8;
		public int layoutNumSlices = 32;

		//to show the resume
		public bool showRESTModeResume;

		public delegate void ControllerStateChangedEventHandler(ZionDeviceInterface sender, ControllerStateChangeEventArgs e);
		protected ControllerStateChangedEventHandler controllerStateChangedInternal;

		public delegate void RecenterHandler(ZionDeviceInterface sender);
		protected RecenterHandler recenterHandlerInternal;

		/// <summary>
		/// Adding a handler fires FireControllerStateChanged at once, so a subscriber learns the
		/// current state without waiting for a change; the base version fires nothing.
		/// </summary>
		public event ControllerStateChangedEventHandler controllerStateChanged
		{
			add
			{
				controllerStateChangedInternal += value;
				// immediately trigger event if HMD is already present
				FireControllerStateChanged();
			}
			remove
			{
				controllerStateChangedInternal -= value;
			}
		}

		public event RecenterHandler recenterHandler
		{
			add
			{
				recenterHandlerInternal += value;
			}
			remove
			{
				recenterHandlerInternal -= value;
			}
		}

		public event System.Action VrFocusAcquired;
		public event System.Action VrFocusLost;

		public virtual GameObject GetSocialScreenPanel()
		{
			return null;
		}

		public virtual void SetSocialScreenPanel(GameObject theObjInput)
		{
			return;
		}

		public virtual void OnEnteringTheater()
		{
			return;
		}

		public virtual void OnExitingTheater()
		{
			return;
		}			

		protected virtual void FireControllerStateChanged()
		{
		}

		/// <summary>
		/// Only the resume edge resets back-button polling; pausing leaves the state as it was.
		/// </summary>
		public void OnApplicationPause(bool paused)
		{
			if (!paused)
			{
				_backButtonDown = false;
				_backButtonDownTime = 0.0f;
			}
		}

		public virtual ZionDeviceType getDeviceType()
		{ 
			return ZionDeviceType.Default; 
		}


		public virtual bool showLoading (){
			return false;
		}

		public virtual bool showDebugButton()
		{
			return Logger.Instance.buildlevel == Logger.BuildLevel.Debug;
		}

		public virtual bool showReportDiagnostics()
		{
			return true;
		}

		public virtual bool showFramerateToggle()
		{
			return Logger.Instance.buildlevel == Logger.BuildLevel.Debug;
		}

		public virtual void BuildInitialize( ZionDeviceType deviceType, ZionOSType osType )
		{
		}

		public virtual bool IsReady()
		{
			return true;
		}

		public virtual Vector3 GetStatusLocalOffset()
		{
			return Vector3.zero;
		}

		public virtual void SetRenderQualityForVideo(bool start)
		{
		}
		
		//-1 do not change
		public virtual int GetPreferredQualitySetting()
		{
			return -1;
		}

		public virtual void OnConfigReceive()
		{
			return;
		}

		public virtual bool Show2DButtons()
		{
			return false;
		}

		#region Stereo / Left-right eye virtuals / camera

		public void DisableAudioListener ()
		{
			AudioListener audioListener = gameObject.GetComponentInChildren<AudioListener> ();
			if (audioListener){
				audioListener.enabled = false;
			}
		}

		private bool vrMode = true;
		public virtual bool GetVrMode()
		{
			return vrMode;
		}

		public virtual void SetVrMode(bool mode)
		{
			vrMode = mode;
		}

		public virtual bool handleExit(bool isLongPress)
		{
			return false;
		}
		public virtual void Initialize ()
		{
            SetCameraProperties(leftEyeSceneLayer, rightEyeSceneLayer, nearClippingPlane, farClippigPlane);
			if (GetPreferredQualitySetting() != -1)
			{
				QualitySettings.SetQualityLevel(GetPreferredQualitySetting(), true);
			}
		}

		/// <summary>
		/// Cameras set up here only if Initialize did not already succeed; isCameraInitialized is
		/// set by SetCameraProperties.
		/// </summary>
		public virtual void InitializeAfterLoading ()
		{
			if (!isCameraInitialized)
			{
                EnableStereo(isStereoEnabled);
				SetCameraProperties(leftEyeSceneLayer, rightEyeSceneLayer, nearClippingPlane, farClippigPlane);
			}
			// android cardboard needs left or right eye layout setup for any non-vr mock overlays, such as loading screen VR splash, general errors, release notes, and "wrong mode played for this video" -- if you play wrong mode video on any other devices, we don't know how to tell the user that the video is wrong. they might think video is broken.
			if (GetSplashScreenType() == SplashScreenType.VR)
			{
				ZionController.Instance.SetVRMode(true);
			}
		}

		public virtual void SetUpViewer ()
		{
		}

		public virtual bool IsDeviceAttached()
		{
			return true;
		}

		public virtual void Recenter()
		{
			if(recenterHandlerInternal != null)
			{
				recenterHandlerInternal(this);
			}
		}

		public void SetClampRotationDegrees(float degree)
		{
			clampRotationDegrees = degree;
		}

		public void ResetClampRotationDegrees()
		{
			clampRotationDegrees = 180.0f;
		}

		public virtual void EnableStereo(bool isEnabled)
		{
			isStereoEnabled = isEnabled;
		}

 
		/// <summary>
		/// Switching modes swaps the gaze and touch input modules; deactivate and disable one and
		/// activate and enable the other so only one handles input.
		/// </summary>
		public virtual void SetVRMode(bool isEnabled)
		{
			ZionGazeInputModule gazeInputModule = ZionController.Instance.zionInputModule;
			ZionTouchInputModule touchInputModule = ZionController.Instance.touchInputModule;

			if (isEnabled)
			{
				gazeInputModule.ActivateModule();
				gazeInputModule.enabled = true;
				touchInputModule.DeactivateModule();
				touchInputModule.enabled = false;
				ZionGaze.Instance.MakeCursorInvisible(false);

				// in case it's been set
				ZionDeviceManager.Instance.GetCurrentDevice().ClampRotation = false;
				ZionDeviceManager.Instance.GetCurrentDevice().Recenter();
			}
			else
			{
				gazeInputModule.DeactivateModule();
				gazeInputModule.enabled = false;
				touchInputModule.ActivateModule();
				touchInputModule.enabled = true;
				ZionGaze.Instance.MakeCursorInvisible(true);

				// in case it's been set
				ZionDeviceManager.Instance.GetCurrentDevice().ClampRotation = !ZionTheaterManager.Instance.inTheater;
			}
			ZionTheaterManager.Instance.HmdInputDidChange();
		}

		public bool IsStereoEnabled()
		{
			return isStereoEnabled;
		}

		public virtual Camera GetMonoCamera() {
            return leftCamera; 
        }

		public virtual bool ClampRotation
		{
			get { return clampRotation; }
			set 
            { 
                clampRotation = value;
            }
		}

		public virtual Camera GetLeftCamera()
		{ 
			return leftCamera; 
		}

		public virtual Camera GetRightCamera()
		{ 
			return rightCamera; 
		}

		public virtual GameObject GetCenterCameraGameObject()
		{
			// Stereo state is read from the current device through the manager, not from this
			// instance.
			Camera centerCamera = ZionDeviceManager.Instance.GetCurrentDevice().IsStereoEnabled() ?
				GetRightCamera() : // It should probably be the right eye's camera in stereo because graphic updates look better on the right eye, although format reading updates look better on the left eye.
				GetMonoCamera();

			return centerCamera == null ? null : centerCamera.gameObject;
		}

		public Vector3 GetLeftCameraWorldPosition()
		{
			return GetLeftCamera() ? GetLeftCamera().transform.position : Vector3.zero;
		}

		public Vector3 GetRightCameraWorldPosition()
		{
			return GetRightCamera() ? GetRightCamera().transform.position : Vector3.zero;
		}

		/// <summary>
		/// Each eye camera hides the other eye's layer, so per-eye content such as left/right
		/// splash layouts shows in one eye only. The flag reflects only the right camera when one
		/// of the two is missing, because the right branch runs last.
		/// </summary>
		public virtual void SetCameraProperties(int leftEyeLayer, int rightEyeLayer, float nearClipping, float farClipping)
		{
			// set LEFT camera safety catches, clearFlags & background color
			Camera cameraLeft = this.GetLeftCamera();
			if (cameraLeft != null)
			{
				// hide right eye layer from the left camera's view
				HideLayerFromCamera(rightEyeLayer, cameraLeft);

				cameraLeft.nearClipPlane = nearClipping;
				cameraLeft.farClipPlane = farClipping;
				cameraLeft.clearFlags = CameraClearFlags.SolidColor;
				cameraLeft.backgroundColor = Color.black;

				isCameraInitialized = true;
			}
			else
			{
				Logger.LogError("Failed to find left camera!");
				isCameraInitialized = false;
			}

			// set RIGHT camera safety catches, clearFlags & background color
			Camera cameraRight = this.GetRightCamera();
			if (cameraRight != null)
			{
				// hide left eye layer from the right camera's view
				HideLayerFromCamera(leftEyeLayer, cameraRight);
					
				cameraRight.nearClipPlane = nearClipping;
				cameraRight.farClipPlane = farClipping;
				cameraRight.clearFlags = CameraClearFlags.SolidColor;
				cameraRight.backgroundColor = Color.black;

				isCameraInitialized = true;
			}
			else
			{
				Logger.LogError("Failed to find right camera!");
				isCameraInitialized = false;
			}

			// set CENTER camera clearFlags and nearclip, for safety
			if (centerCameraGameObject != null)
			{
				Camera centerCamera = centerCameraGameObject.GetComponent<Camera>();
				if (centerCamera != null)
				{
					HideLayerFromCamera(rightEyeLayer, centerCamera);
				}
			}

			// Things that are neither LEFT nor RIGHT nor CENTER:
			List<Camera> cameras = new List<Camera>(new Camera[]{ cameraLeft, cameraRight });
			// if any other function needs to mess with nearClip, or the backgroundColor, because we might need a special clipping plane (or not)
			cameras.AddRange(GetComponentsInChildren<Camera>()); // don't get any force rendering cameras (since these are in prefabs, anyway)

			foreach (Camera cam in cameras)
			{
				// An eye camera that is not assigned was logged above and is skipped here.
				if (cam == null)
				{
					continue;
				}
				// clearflags: might as well let each device have the node with this definition separately, because it shouldn't matter.
				if (cam.clearFlags == CameraClearFlags.Skybox)
				{
					cam.clearFlags = CameraClearFlags.SolidColor;
				}
				// backgroundcolor: fill in any black. this is a safety catch, and the color sets should exist as black, explicitly, everywhere in the code.
				// There is black smear in some cases for some devices where a GEAR VR or Cardboard white flash has just happened. This is random and not certain that it's perfectly gotten rid of, but this is a start until this is better understood.
				cam.backgroundColor = Color.black;

				///try to fix stage3d smear
				DisplayType displayType = ZionDeviceManager.Instance.GetCurrentDevice().GetDisplayType();
				// The smear correction effect is added at most once per camera, only on OLED or
				// unknown displays.
				if (displayType == DisplayType.OLED || displayType == DisplayType.Unknown)
				{
					if (  cam.gameObject.GetComponent<BlackSmearCorrectionEffect>() == null){
						cam.gameObject.AddComponent<BlackSmearCorrectionEffect>();
					}
				}
			}
		}


		public virtual void SetYawOffsetAbsolute(float yawOffset)
		{
			// no-op for non-VR build
		}

		public virtual void SetYawPitchOffsetDegrees(float yawOffset, float pitchOffset)
		{								
			this.pitchOffsetDegrees = pitchOffset;
			this.yawOffsetDegrees = yawOffset;
		}

		public float GetPitchOffsetDegrees()
		{
			return pitchOffsetDegrees;
		}

		public float GetYawOffsetDegrees()
		{
			return yawOffsetDegrees;
		}

		public virtual bool DisableTouchPan()
		{
			return false;
		}


		private void HideLayerFromCamera(int layer, Camera camera)
		{
			// This clears the left eye camera rendering anything of the layer the right eye camera is supposed to render and vice versa.
			camera.cullingMask &= ~(1 << (layer & 31));
		}

		#endregion

		public virtual SplashScreenType GetSplashScreenType()
		{
			return SplashScreenType.VR;
		}

		public virtual void ShowSettingsDialog()
		{
		}

		#region Utility / extra

		public virtual bool showResetOrientation()
		{
			return true;
		}

		public virtual bool ShouldResetAfterTransition()
		{
			return false;
		}

		//osx_touch input
		public virtual bool GetTouchDown()
		{
			return false;
		}

		public virtual bool GetTouchUp()
		{
			return false;
		}

		public virtual Vector3 GetTouchPosition()
		{
			return Input.mousePosition;
		}

		//trigger button input
		public virtual bool GetTriggerDown()
		{
			return false;
		}

		public virtual bool GetTriggerUp()
		{
			return false;
		}

		public virtual bool GetBackButtonDown()
		{
			return ZionController.Instance.GetKeyDown(ZionKey.BackKey);
		}

		public virtual bool GetBackButtonUp()
		{
			return ZionController.Instance.GetKeyUp(ZionKey.BackKey);
		}

		//back button polling
		public virtual bool GetBackButtonPressed()
		{
			if (!_backButtonDown && GetBackButtonDown())
			{
				_backButtonDown = true;
				_backButtonDownTime = Time.time;
			}
			else if (_backButtonDown)
			{
				if (!GetBackButtonDown() && GetBackButtonUp())
				{
					_backButtonDown = false;
					return true;
				}
				else
				{
					if ((Time.time - _backButtonDownTime) >= ZionController.Instance.longPressDuration)
					{
						_backButtonDown = false;
					}
				}
			}

			return false;
		}
		public virtual void UpdateLaserPointerDistance(float depth)
		{
			return;
		}

		public virtual bool GetMenuButtonDown()
		{
			return ZionController.Instance.GetKeyDown(ZionKey.MenuKey);
		}

		public virtual bool GetMenuButtonUp()
		{
			return ZionController.Instance.GetKeyUp(ZionKey.MenuKey);
		}

		public virtual bool? UserIsPresent()
		{
			return null;
		}

		public virtual bool HasPositionalTracking()
		{
			return false;
		}

		public virtual Vector2? GetPointerPosition()
		{
			return null;
		}

		public virtual Vector3 GetPointerPosition3D()
		{
			return Vector3.zero;
		}

		public virtual Quaternion GetPointerRotation()
		{
			return Quaternion.identity;
		}

		public virtual void SetMinimalMode(bool value)
		{
		}

		#endregion

		protected void FireVrFocusAcquired()
		{
			if (VrFocusAcquired != null)
			{
				VrFocusAcquired();
			}
		}

		protected void FireVrFocusLost()
		{
			if (VrFocusLost != null)
			{
				VrFocusLost();
			}
		}

		#region Swipe / Long Press
		public virtual  SwipeDirection? GetInputDirectionDown()
		{
			return null;
		}

		public virtual bool ShouldUseSwipe()
		{
			return true;
		}

		public virtual bool  IsScrollReversed()
		{
			return false;
		}
		#endregion

		public virtual DisplayType GetDisplayType()
		{
			return DisplayType.Unknown;
		}
		public virtual bool EnableTwoStateHover()
		{
			return true;
		}

		#region IDeviceConfiguration Members

		public virtual bool KeyboardIsTrigger()
		{
			return true;
		}

		public virtual bool MouseClickIsTrigger()
		{
			return true;
		}

		public virtual bool GazeTimeoutIsTrigger()
		{
			return true;
		}

		public virtual bool ScreenTapIsTrigger()
		{
			return false;
		}

		public virtual bool DeviceInputIsTrigger()
		{
			return true;
		}

        public virtual bool SwipeIsEnabled()
        {
            return true;
        }

		#endregion

		protected LongPressAction longPressAction = LongPressAction.Back;

		public virtual void LongPress()
		{
			switch (longPressAction)
			{
				case LongPressAction.Back:
					ZionController.Instance.currentBackPressedHandler();
					break;
				// Reorient recenters the tracker and then puts the yaw transform back to its start
				// rotation.
				case LongPressAction.Reorient:
					Recenter ();
					SetYawOffsetAbsolute(0f);
					break;
			}
		}

		public virtual void LongPressReady() //when automatic yaw reset happens
		{
		}

		/// <summary>
		/// Without Unity VR enabled there is no eye texture to measure, so devices must override
		/// this.
		/// </summary>
		public virtual float GetRenderTargetEyeWidth()
		{
			if (!UnityEngine.VR.VRSettings.enabled)
			{
				throw new System.NotImplementedException("Must implement RenderTargetEyeWidth() for this device");
			}

			return UnityEngine.VR.VRSettings.eyeTextureWidth * UnityEngine.VR.VRSettings.renderViewportScale;
		}

		/// <summary>
		/// Uses tan(h/2) = tan(v/2) * w/h; for example 90 degrees vertical at 2:1 gives about 127
		/// degrees horizontal.
		/// </summary>
		protected static float VerticalFovToHorizontalFov(float verticalFov, float w, float h)
		{
			return 2.0f * Mathf.Atan(Mathf.Tan(verticalFov / 2.0f * Mathf.Deg2Rad) * (w / h)) * Mathf.Rad2Deg;
		}

		public virtual float GetEyeHorizontalFOV()
		{
			if (!UnityEngine.VR.VRSettings.enabled)
			{
				throw new System.NotImplementedException("Must implement GetEyeHorizontalFOV() for this device");
			}


			float verticalFov = leftCamera.fieldOfView;
			float w = GetRenderTargetEyeWidth();
			float h = UnityEngine.VR.VRSettings.eyeTextureHeight * UnityEngine.VR.VRSettings.renderViewportScale;
			
			return VerticalFovToHorizontalFov(verticalFov, w, h);
		}

		/// <summary>
		/// Non-forced quit asks the user through the status dialog when the status manager exists,
		/// else quits at once.
		/// </summary>
		public virtual void Quit(bool forced = true)
		{
			if (forced)
			{
				Application.Quit();
			}
			else if(ZionStatusManager.HasInstance())
			{
				ZionStatusManager.Instance.showExitAppDialog();
			}
			else
			{
				Application.Quit();
			}
		}

		public virtual void setVideoCroppingFactor(List<object> formatResults)
		{

		}

		public virtual float GetVideoCroppingFactor(int width, int height)
		{
			return 1f;
		}
	}  // class
} // namespace
