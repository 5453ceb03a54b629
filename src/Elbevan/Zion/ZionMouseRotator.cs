using UnityEngine;

namespace Elbevan.Zion {
	/// <summary>
	/// Mouse look for non-HMD use. It writes its result into the current device's center camera
	/// orientation each frame.
	/// </summary>
	public class ZionMouseRotator : MonoBehaviour {
		private Vector2 _mouseAbsolute;
		private Vector2 _smoothMouse;

		/// <summary>
		/// Any axis set to 360 or more is left unclamped.
		/// </summary>
		public Vector2 clampInDegrees = new Vector2(360, 180);
		public Vector2 sensitivity = new Vector2(1.5f, 1f);
		public Vector2 smoothing = new Vector2(3, 3);
		private bool isActive = true;

		public bool lockCursor;
		public Vector2 targetDirection;

		void Update () {
			if(isActive) {
				Cursor.lockState = lockCursor ? CursorLockMode.Locked : CursorLockMode.None;

				// Allow the script to clamp based on a desired target value.
				var targetOrientation = Quaternion.Euler(targetDirection);

				// Get raw mouse input for a cleaner reading on more sensitive mice.
				var mouseDelta = new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y"));

				// Scale input against the sensitivity setting and multiply that against the smoothing value.
				mouseDelta = Vector2.Scale(mouseDelta, new Vector2(sensitivity.x * smoothing.x, sensitivity.y * smoothing.y));

				// Interpolate mouse movement over time to apply smoothing delta.
				_smoothMouse.x = Mathf.Lerp(_smoothMouse.x, mouseDelta.x, 1f / smoothing.x);
				_smoothMouse.y = Mathf.Lerp(_smoothMouse.y, mouseDelta.y, 1f / smoothing.y);

				// Find the absolute mouse movement value from point zero.
				_mouseAbsolute += _smoothMouse;

				// Clamp and apply the local x value first, so as not to be affected by world transforms.
				if (clampInDegrees.x < 360)
					_mouseAbsolute.x = Mathf.Clamp(_mouseAbsolute.x, -clampInDegrees.x * 0.5f, clampInDegrees.x * 0.5f);

				// Pitch uses the y value before the y clamp below, so the clamp only takes effect
				// from the next frame.
				var xRotation = Quaternion.AngleAxis(-_mouseAbsolute.y, targetOrientation * Vector3.right);
				transform.localRotation = xRotation;
				// Then clamp and apply the global y value.
				if (clampInDegrees.y < 360)
					_mouseAbsolute.y = Mathf.Clamp(_mouseAbsolute.y, -clampInDegrees.y * 0.5f, clampInDegrees.y * 0.5f);

				transform.localRotation *= targetOrientation;

				// Yaw is applied around world up expressed in local space, which keeps the horizon
				// level.
				var yRotation = Quaternion.AngleAxis(_mouseAbsolute.x, transform.InverseTransformDirection(Vector3.up));
				transform.localRotation *= yRotation;

				ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().centerCameraLocalOrientation = transform.localRotation;
			}
		}

		void Start () {
			// Locking is enabled on start, so the cursor is locked while this component is active.
			lockCursor = true;

			if (GetComponent<Rigidbody>()) {
				GetComponent<Rigidbody>().freezeRotation = true;
			}

			// Set target direction to the camera's initial orientation.
			targetDirection = transform.localRotation.eulerAngles;
		}
	}
}
