/*
 * Desktop stereo device that switches between one centre camera and a left/right camera pair. Each
 * LateUpdate reapplies the stereoPermitted setting and copies the centre camera's world and local
 * pose into the inherited fields. Initialize passes its assigned cameras to the base-class fields
 * before base.Initialize runs, then matches the centre camera's background to the left camera's.
 * Eye pixel width and horizontal field of view are derived from the screen size and the left
 * camera's vertical field of view, for use by the device manager's pixel calculations.
 */
using UnityEngine;

namespace Elbevan.Zion
{
    /// <summary>
    /// Generic stereo device class. This class is used to adjust Zion features for desktop
    /// platform, such as editor, osx, win and linux. There are not many customization to
    /// apply in stereo device interface.
    /// </summary>

    public class ZionStereoDeviceInterface : ZionDeviceInterface
    {
        public Camera mCenterCamera;
        public Camera mLeftCamera;
        public Camera mRightCamera;
        public ZionMouseRotator mouseTracker;

        public bool stereoPermitted = false;

        void Start()
        {
            // Starts in mono. LateUpdate then reapplies stereoPermitted on every frame.
            EnableStereo(false);
        }

        void LateUpdate () 
        {
            EnableStereo(stereoPermitted);

            if (mCenterCamera != null)
            {
                centerCameraWorldOrigin = mCenterCamera.transform.position;
                centerCameraWorldOrientation = mCenterCamera.transform.rotation;
                centerCameraLocalOrigin = mCenterCamera.transform.localPosition;
            }
        }

        /// <summary>
        /// The cameras are assigned before base.Initialize so that the base class sees them. The
        /// background is copied afterwards.
        /// </summary>
        public override void Initialize ()
        {
            if (mCenterCamera)
            {
                centerCameraGameObject = mCenterCamera.gameObject;
            }

            if (mLeftCamera) 
            {
                leftCamera = mLeftCamera;
            }

            if (mRightCamera)
            {
                rightCamera = mRightCamera;
            }

            base.Initialize();

            if (mCenterCamera)
            {
                mCenterCamera.backgroundColor = leftCamera.backgroundColor;
            }
        }

        public override void Recenter()
        {
            if (mouseTracker)
            {
                // Shifts the target yaw by the current local yaw. C# % keeps the sign, so a target
                // of 10 and a current yaw of 350 give -340.
                Vector3 newYaw = new Vector3(0, (mouseTracker.targetDirection.y - mouseTracker.transform.localRotation.eulerAngles.y) % 360, 0);
                mouseTracker.targetDirection = newYaw;
            }

            base.Recenter();
        }

        public override void EnableStereo(bool isEnabled)
        {
            // Both flags must be true, so stereoPermitted alone decides the mode whenever
            // LateUpdate runs.
            if (stereoPermitted && isEnabled)
            {
                mCenterCamera.enabled = false;
                leftCamera.enabled = true;
                rightCamera.enabled = true;
                isStereoEnabled = true;
            }
            else
            {
                mCenterCamera.enabled = true;
                leftCamera.enabled = false;
                rightCamera.enabled = false;
                isStereoEnabled = false;
            }
        }

        public override DisplayType GetDisplayType()
        {
            return DisplayType.LCD;
        }

        public override float GetRenderTargetEyeWidth()
        {
            if (isStereoEnabled)
            {
                // Integer division: a screen 1921 pixels wide gives 960 per eye.
                return Screen.width / 2;
            }
            else
            {
                return Screen.width;
            }
        }

        public override float GetEyeHorizontalFOV()
        {
            // Uses the left camera's vertical field of view even in mono mode, while the pixel
            // width follows the current stereo state.
            float monoVFov = leftCamera.fieldOfView;
            float monoHScreenPixels = GetRenderTargetEyeWidth();
            float monoVScreenPixels = Screen.height;
            return VerticalFovToHorizontalFov(monoVFov, monoHScreenPixels, monoVScreenPixels);
        }
    }
}
