using UnityEngine;

namespace Elbevan.Zion
{
	/// <summary>
	/// This class defines a hot spot on a sphere.  
	/// Ultimately - I'd like to be able to test for intersection using a .Dot() op, but that is ill conditioned.
	/// </summary>
	public class ZionSphericalHotSpot {

		/// <summary>
		/// Hotspot on the unit sphere defined by a theta/psi rectangle in radians.
		/// </summary>
		public delegate void OnEnterHotSpot(ZionSphericalHotSpot hotspot);
		public delegate void OnExitHotSpot(ZionSphericalHotSpot hotspot);

		public bool isGazeOn = false;

		public OnEnterHotSpot onEnterHotSpotHandler;
		public OnExitHotSpot onExitHotSpotHandler;

		// Define a hotspot as a radian rectangle on a sphere: [theta_1, theta_2] X [psi_1, psi_2] (degrees from North, degrees from Prime (longitude))
		public Vector4 hotspot;

		/// <summary>
		/// Expects the values already in radians, ordered theta1, theta2, psi1, psi2.
		/// </summary>
		public ZionSphericalHotSpot(Vector4 hotspot)
		{
			this.hotspot = hotspot;
		}

		public ZionSphericalHotSpot(float theta1, float theta2, float psi1, float psi2)
		{
			hotspot.x = Mathf.Deg2Rad * theta1;
			hotspot.y = Mathf.Deg2Rad * theta2;
			hotspot.z = Mathf.Deg2Rad * psi1;
			hotspot.w = Mathf.Deg2Rad * psi2;
		}

		/// <summary>
		/// given a point on the sphere, calculate the angular measurements of that point.
		/// </summary>
		private static Vector2 GetAnglesFromPoint(Vector3 point) {
			// Theta is acos(y), so y=1 gives 0 and y=-1 gives pi. The point must be unit length,
			// or Acos returns NaN for |y|>1.
			Vector2 anglePair = Vector2.zero;
			// first, get theta
			anglePair.x = Mathf.Acos(point.y);

			//second, get psi
			float sinTheta = Mathf.Sin (anglePair.x);
			// At the poles sin(theta) is about zero and psi is undefined, so pi is used to avoid
			// dividing by zero.
			if (Mathf.Abs(sinTheta) > Mathf.Epsilon)
				anglePair.y = Mathf.Acos (point.x / sinTheta);
			else
				anglePair.y = Mathf.PI; // point is at the poles

			// acos gives psi on the z >= 0 half only; the other half mirrors it to 2pi - psi
			if (point.z < 0f)
				anglePair.y = 2f * Mathf.PI - anglePair.y; // rotate properly

			return anglePair;
		}

		/// <summary>
		/// calculate angular measurments based on center of sphere and a direction
		/// </summary>
		private static Vector2 GetAnglesFromRotation(Quaternion rotation) {
			Matrix4x4 rotMatrix = new Matrix4x4();
			rotMatrix.SetTRS (Vector3.zero, rotation, Vector3.one);
			// The look direction is the rotated +x axis, so the identity rotation maps to
			// theta=pi/2, psi=0.
			Vector3 point = rotMatrix.MultiplyPoint (Vector3.right);
			return GetAnglesFromPoint (point);
		}

		/// <summary>
		/// Make sure the angles lie within the bounds of the Rect defined by this Hotspot
		/// </summary>
		/// <returns><c>true</c> if this instance is inside the specified thetaPsi; otherwise, <c>false</c>.</returns>
		/// <param name="thetaPsi">Theta and psi.</param>
		public bool IsInside(Vector2 thetaPsi)
		{
			// The bounds are inclusive with no wraparound, so a psi range crossing 2pi must be
			// split into two hotspots.
			return thetaPsi.x >= hotspot.x && thetaPsi.x <= hotspot.y && thetaPsi.y >= hotspot.z && thetaPsi.y <= hotspot.w;
		}

		/// <summary>
		/// Determines whether the point is within this spherical hotspot.
		/// </summary>
		/// <returns><c>true</c> if this instance is inside the specified point; otherwise, <c>false</c>.</returns>
		/// <param name="point">Point.</param>
		public bool IsInside(Vector3 point)
		{
			return IsInside (GetAnglesFromPoint (point));
		}

		/// <summary>
		/// calculate if the rotation object rotated supply vector fall within this hotspot
		/// </summary>
		/// <returns><c>true</c> if this instance is inside the specified rotation; otherwise, <c>false</c>.</returns>
		/// <param name="rotation">Rotation.</param>
		public bool IsInside(Quaternion rotation)
		{
			return IsInside (GetAnglesFromRotation (rotation));
		}

		/// <summary>
		/// Test the calculation
		/// </summary>
		public static void Test()
		{
			// Equals sqrt(2)/2, so the diagonal test points have unit length.
			float root2 = Mathf.Pow(2, 0.5f) / 2f;

			Vector3[] spherePoints = {
				new Vector3(0, -1, 0), // n.pole

				new Vector3(0, 1, 0), // s.pole
				new Vector3(1, 0, 0), // hsp_1; h- prime meridian to antimeridian (x)
				new Vector3(-1, 0, 0), // hsp_1; h- prime meridian to antimeridian (x)
				new Vector3(0, 0, 1), // hsp_2; v - 20d to 80d (z)
				new Vector3(0, 0, -1), // hsp_2; v - 20d to 80d (z)
				new Vector3(root2, root2, 0), // w/in hsp_2
				new Vector3(-root2, root2, 0), // w/in hsp_2
				new Vector3(root2, -root2, 0), // w/in hsp_2
				new Vector3(-root2, -root2, 0), // w/in hsp_2
			};

			ZionSphericalHotSpot[] hotspots = {
                new ZionSphericalHotSpot(0, 30, 0, 360),
			};

			foreach (ZionSphericalHotSpot hs in hotspots) {
				foreach (Vector3 point in spherePoints) {
					if (hs.IsInside (point)) {
						Logger.DebugLog ("Point " + point + " is in side" + hs.hotspot);
					} else {
						Logger.DebugLog ("Point " + point + " is NOT in side" + hs.hotspot);
					}
				}
			}
		}
	}
}
