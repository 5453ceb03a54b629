/*
 * Components that keep an object lined up with the viewer: FollowPosition copies the current
 * device's center camera position each frame, and FollowGazeYaw turns its object about the
 * vertical axis by the yaw gap, seen from that camera, between the gaze reticle and a target. Both
 * skip their work while the center camera is null.
 */
using UnityEngine;

namespace Elbevan.Zion
{
    /// <summary>
    /// Carries two flags fixed at construction; the setters are private, so receivers can only read
    /// them.
    /// </summary>
    public class ControllerStateChangeEventArgs : System.EventArgs
    { 
        public ControllerStateChangeEventArgs(bool willUseGaze, bool willUpdateGaze)
        {
            this.willUseGaze = willUseGaze;
            this.willUpdateGaze = willUpdateGaze;
        }
        public bool willUseGaze
        {
            get;
            private set;
        }
        public bool willUpdateGaze
        {
            get;
            private set;
        }
    }

    public class FollowGazeYaw : MonoBehaviour
    {
        public float speed = 4f;
        public GameObject target;
        public bool useSafeZone;
        public float safeZoneWidth;
        private float lastDistance;
        private float lastUpdateTime = float.NegativeInfinity;

        void Update()
        {

            GameObject centerCam = ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().GetCenterCameraGameObject();
            
            if (centerCam != null)
            {
                // Yaw of the rotation taking the camera-to-reticle direction onto the
                // camera-to-target direction, returned by eulerAngles in the 0 to 360 range.
                float YawDiff = Quaternion.FromToRotation(ZionSingleton<ZionGaze>.Instance.gazeReticle.transform.position - centerCam.transform.position, target.transform.position - centerCam.transform.position).eulerAngles.y;
                
                if (useSafeZone)
                {
                    // Maps the yaw to a signed angle so the dead zone is symmetric: 350 becomes
                    // -10.
                    if (YawDiff > 180)
                        YawDiff -= 360;
                    // Inside the dead zone nothing moves, and the early return also skips the
                    // lastUpdateTime update.
                    if (YawDiff < safeZoneWidth && YawDiff > -safeZoneWidth)
                        return;
                }
                
                Vector3 orient = new Vector3(0, transform.rotation.eulerAngles.y - YawDiff, 0);
                Quaternion newRotation;
                // After a gap longer than ten frames, such as the first frame while lastUpdateTime
                // is negative infinity, the yaw snaps to the reticle's yaw instead of easing; at
                // 60 fps that gap is about 0.17 s.
                if (!useSafeZone && Time.time - lastUpdateTime > Time.deltaTime * 10f)
                    newRotation = Quaternion.Euler(0, ZionSingleton<ZionGaze>.Instance.gazeReticle.transform.rotation.eulerAngles.y, 0);

                else if (useSafeZone)
                {
                    // Aims at the dead zone's edge rather than full alignment: with YawDiff 30 and
                    // width 15 the target yaw is the current yaw minus 15.
                    Vector3 startOrient = orient - new Vector3(0, safeZoneWidth, 0);
                    Vector3 endOrient = orient + new Vector3(0, safeZoneWidth, 0);
                    if (YawDiff > 0)
                        newRotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(endOrient), Time.deltaTime * speed);
                    else
                        newRotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(startOrient), Time.deltaTime * speed);
                }
                else
                    newRotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(orient), Time.deltaTime * speed);
                lastDistance = Quaternion.Angle(transform.rotation, newRotation);
                transform.rotation = newRotation;
            }
            lastUpdateTime = Time.time;
        }

    }

    public class FollowPosition : MonoBehaviour
    {
        void Update()
        {
            GameObject centerCam = ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().GetCenterCameraGameObject();

            if (centerCam != null)
            {
                transform.position = centerCam.transform.position;
            }
        }
    }
}
