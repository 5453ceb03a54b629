/*
 * Adapts the Google VR device interface to a Cardboard viewer. At build time it sets the viewer's
 * stereo screen scale to 1 and turns VR mode off. After the scene loads, it finds the head, the
 * stereo camera rig and both eye cameras before handing control to the base class. Video playback
 * raises the stereo screen scale to the configured texture scale and later restores it.
 * Back-button handling merges the viewer's back flag with the base class's key and keeps one bool
 * between calls, so a press that only the viewer saw still produces a matching release.
 */
using UnityEngine;

namespace Elbevan.Zion
{
    public class ZionDeviceInterface_googlevr_cardboard : ZionDeviceInterface_googlevr
    {
        public ZionDeviceInterface_googlevr_cardboard()
        {

        }

        /// <summary>
        /// Empty virtual hook that BuildInitialize calls last, so a subclass can add its own setup
        /// step there.
        /// </summary>
        public virtual void InitializeHockeyApp()
        {

        }

        public override void BuildInitialize(ZionDeviceType deviceType, ZionOSType osType)
        {
            Debug.Log("BuildInitialize");
            GvrViewer.Instance.StereoScreenScale = 1f;
            GvrViewer.Instance.VRModeEnabled = false;
            InitializeHockeyApp();
        }

        // Get preferred quality setting
        public override int GetPreferredQualitySetting()
        {
            // Stays -1 when no quality level has the name of ZionQualitySettings.AndroidCardboard.
            // With names {"Low", "AndroidCardboard"}, the method returns 1.
            int output = -1;
            for (int i = 0; i < QualitySettings.names.Length; i++)
            {
                string qualityName = QualitySettings.names[i];
                if (ZionQualitySettings.AndroidCardboard.ToString().Equals(qualityName))
                {
                    output = i;
                    break;
                }
            }
            return output;
        }

        public override void SetRenderQualityForVideo(bool start)
        {
            if (start)
            {
                // A texture scale of 0 leaves the scale untouched. The rig's UpdateStereoValues is
                // called after each change so the new scale takes effect.
                if (ZionSingleton<LocalConfig>.Instance.textureScale != 0f)
                {
                    GvrViewer.Instance.StereoScreenScale = ZionSingleton<LocalConfig>.Instance.textureScale;
                    FindObjectOfType<StereoController>().UpdateStereoValues();
                }
            }
            else
            {
                // Resets to 1 only under the same non-zero check, so the end of a video never
                // touches a scale that the start did not change.
                if (ZionSingleton<LocalConfig>.Instance.textureScale != 0f)
                {
                    GvrViewer.Instance.StereoScreenScale = 1f;
                    FindObjectOfType<StereoController>().UpdateStereoValues();
                }
            }
        }

        public override DisplayType GetDisplayType()
        {
            return DisplayType.Unknown;
        }

        /// <summary>
        /// Each failed lookup logs and returns early, so base.InitializeAfterLoading runs only when
        /// the head, the rig and both eye cameras are found. The rig's Eyes[0] and Eyes[1] are read
        /// as the left and right eye.
        /// </summary>
        public override void InitializeAfterLoading()
        {
            Logger.DebugLog("InitializeAfterLoading!");

            // Find GvrHead.
            _head = (GvrHead)FindObjectOfType(typeof(GvrHead));
            if (_head == null)
            {
                Debug.LogError("Failed to find GvrHead!");
                return;
            }

            // Find the camera rig.
            _cameraRig = (StereoController)FindObjectOfType(typeof(StereoController));
            if (_cameraRig == null)
            {
                Debug.LogError("Failed to find CameraRig!");
                return;
            }

            // Find the left eye cameras.
            leftCamera = _cameraRig.Eyes[0].gameObject.GetComponent<Camera>();
            if (leftCamera == null)
            {
                Debug.LogError("Failed to find left camera under CameraRig!");
                return;
            }

            // Find the right eye cameras.
            rightCamera = _cameraRig.Eyes[1].gameObject.GetComponent<Camera>();
            if (rightCamera == null)
            {
                Debug.LogError("Failed to find right camera under CameraRig!");
                return;
            }
            base.InitializeAfterLoading();
        }

        /// <summary>
        /// Does nothing until InitializeAfterLoading has found the rig. Each eye's
        /// toggleCullingMask holds the single bit of the other eye's layer; for example,
        /// rightEyeLayer 9 gives the left eye a mask of 512.
        /// </summary>
        public override void SetCameraProperties(int leftEyeLayer, int rightEyeLayer, float nearClipping, float farClipping)
        {
            Logger.DebugLog("Zion GoogleVR SetCameraProperties");
            if (_cameraRig != null)
            {
                GvrEye leftEye = _cameraRig.Eyes[0].gameObject.GetComponent<GvrEye>();
                leftEye.toggleCullingMask = 1 << rightEyeLayer;
                leftCamera = leftEye.GetComponent<Camera>();

                GvrEye rightEye = _cameraRig.Eyes[1].gameObject.GetComponent<GvrEye>();
                rightEye.toggleCullingMask = 1 << leftEyeLayer;
                rightCamera = rightEye.GetComponent<Camera>();

                // The eye cameras are re-read from the GvrEye components before this call, and the
                // rig's own camera copies the left camera's clear flags and background colour only
                // after it.
                base.SetCameraProperties(leftEyeLayer, rightEyeLayer, nearClipping, farClipping);

                if (leftCamera != null && _cameraRig.GetComponent<Camera>() != null)
                {
                    _cameraRig.GetComponent<Camera>().clearFlags = leftCamera.clearFlags;
                    _cameraRig.GetComponent<Camera>().backgroundColor = leftCamera.backgroundColor;
                }
            }
        }

        /// <summary>
        /// Set when the viewer reported a back press that the base class did not. Cleared by the
        /// next GetBackButtonUp or overwritten by the next GetBackButtonDown.
        /// </summary>
        bool _overlayBackDown;

        public override bool GetBackButtonDown()
        {
            // Records a press that the base class did not report, so GetBackButtonUp can report a
            // matching release for it. A press is the viewer's back flag or the ordinary back key.
            _overlayBackDown = GvrViewer.Instance.BackButtonPressed && !base.GetBackButtonDown();

            // Reports a press when either the viewer flag or the base class's back key is down.
            return GvrViewer.Instance.BackButtonPressed || base.GetBackButtonDown();
        }

        public override bool GetBackButtonUp()
        {
            // Example: the viewer flag is true and the base key is false, so Down sets the flag
            // and returns true, and the next Up returns true and clears it. Up must be called
            // before the next Down, because Down rewrites the flag on every call.
            if (_overlayBackDown)
            {
                _overlayBackDown = false;
                return true;
            }
            return base.GetBackButtonUp();
        }

        public override Vector2? GetPointerPosition()
        {
            // Projects the gaze reticle's world position through the gaze event camera. The
            // Vector3 screen point loses its z when converted to Vector2, so this never returns
            // null.
            return ZionSingleton<ZionGaze>.Instance.GetEventCamera().WorldToScreenPoint(ZionSingleton<ZionGaze>.Instance.gazeReticle.transform.position); 
        }

        public override bool GazeTimeoutIsTrigger()
        { 
            return true;
        }

        public override bool EnableTwoStateHover()
        {
            return true;
        }
    }
}
