using UnityEngine;

namespace Elbevan.Zion
{
    /// <summary>
    /// Stereo device camera controller for adjusting aspect, lens position and other paramameters.
    /// </summary>

    public class ZionStereoCamera : MonoBehaviour
    {
        /// <summary>
        /// Only Left and Right cameras have their aspect overridden in Start.
        /// </summary>
        public enum StereoCameraType
        {
            Left = 0,
            Center,
            Right
        };

        public StereoCameraType cameraType = StereoCameraType.Center;

        private Camera _camera;

        void Start()
        {
            _camera = GetComponent<Camera>();
            if (_camera && cameraType != StereoCameraType.Center)
            {
                // Each eye camera uses the full screen ratio, computed in float to avoid integer
                // division.
                _camera.aspect = (float)Screen.width / Screen.height;
            }
        }

        void Update()
        {
        }
    }
}
