using System.Collections.Generic;
using UnityEngine;

namespace Elbevan.Zion
{
    /// <summary>
    /// Keeps the spherical hotspots and checks each against the gaze direction every frame,
    /// firing its enter handler when the gaze comes inside and its exit handler when it leaves.
    /// </summary>
    public class ZionHotSpotManager : ZionSingleton<ZionHotSpotManager>
    {
        List<ZionSphericalHotSpot> hotspots = new List<ZionSphericalHotSpot>();

        /// <summary>
        /// degrees holds theta1, theta2 (from the north pole, so 90 is level and 180 straight
        /// down) and psi1, psi2 (around the vertical).
        /// </summary>
        public ZionSphericalHotSpot AddHotSpotHandlers(Vector4 degrees, ZionSphericalHotSpot.OnEnterHotSpot enter, ZionSphericalHotSpot.OnExitHotSpot exit)
        {
            ZionSphericalHotSpot hotspot = new ZionSphericalHotSpot(degrees.x, degrees.y, degrees.z, degrees.w);
            hotspot.onEnterHotSpotHandler = enter;
            hotspot.onExitHotSpotHandler = exit;
            hotspots.Add(hotspot);
            return hotspot;
        }

        void Update()
        {
            if (!ZionGaze.HasInstance()) {
                return;
            }
            Vector3 direction = ZionGaze.Instance.transform.forward;
            foreach (ZionSphericalHotSpot hotspot in hotspots.ToArray()) {
                bool inside = hotspot.IsInside(direction);
                if (inside == hotspot.isGazeOn) {
                    continue;
                }
                hotspot.isGazeOn = inside;
                if (inside && hotspot.onEnterHotSpotHandler != null) {
                    hotspot.onEnterHotSpotHandler(hotspot);
                } else if (!inside && hotspot.onExitHotSpotHandler != null) {
                    hotspot.onExitHotSpotHandler(hotspot);
                }
            }
        }
    }
}
