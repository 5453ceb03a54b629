/*
 * While toggled on by a key, eases this object toward a random orientation that is redrawn every
 * UpdateEveryXFrames active frames.
 */
using UnityEngine;

namespace Elbevan.Zion {
	public class ZionRandomLook : MonoBehaviour {
		public int UpdateEveryXFrames = 300;
		public float SmoothTime = 2;
		private bool randomLookActive = false;
		private int tick;
		private Quaternion currentRotation;

		void Start() {
			tick = 0;
			currentRotation = Random.rotationUniform;
		}

		void Update() {
			if(ZionSingleton<ZionController>.Instance.GetKeyUp(ZionKey.ToggleRandomLookKey)) {
				randomLookActive = !randomLookActive;
			}

			if(randomLookActive) {
				tick += 1;
				if(tick % UpdateEveryXFrames == 0) {
					currentRotation = Random.rotationUniform;
				}
				// Slerp by deltaTime times SmoothTime closes a fraction of the remaining angle
				// each frame: at 60 fps with 2, that is about 3%.
				transform.rotation = Quaternion.Slerp (transform.rotation, currentRotation, Time.deltaTime * SmoothTime);
			}
		}
	}
}
