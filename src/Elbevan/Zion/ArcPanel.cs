/*
 * Curves a mesh's vertices onto an arc in the XZ plane, keeping Y. UpdateParams always starts from
 * the vertices cached in Awake, so repeated calls never compound, and Start bends the mesh before
 * adding the MeshCollider.
 */
using UnityEngine;

namespace Elbevan.Zion {
	public class ArcPanel : MonoBehaviour {
		public float radius = 4;
		public float aspectRatio = 1;

		private Mesh panelMesh;
		private Vector3[] originalVertices;
		// Use this for initialization
		void Awake () {
			panelMesh = GetComponent<MeshFilter> ().mesh;
			originalVertices = panelMesh.vertices;
		}
		
		void Start () {
			UpdateParams (radius, aspectRatio);
			gameObject.AddComponent<MeshCollider> ();
		}
		
		public void UpdateParams(float radius, float aspectRatio) {
			this.radius = radius;
			this.aspectRatio = aspectRatio;
			Vector3[] newVertices = (Vector3[])originalVertices.Clone();
			
			
			for (int i = 0; i < newVertices.Length; i++) {
				newVertices[i] = CoordOnCircle(newVertices[i]);
			}
			
			panelMesh.vertices = newVertices;
		}
		
		private Vector3 CoordOnCircle(Vector3 input) {
			
			float panelScale = (transform.lossyScale.x + transform.lossyScale.z) / 2.0f;
			float radiusOfSize = -radius / panelScale;
			
			// Simplifies to Asin(x·aspectRatio / (2·radiusOfSize)); with radius 4 at scale 1 and x
			// = 0.5, the angle is about -0.0625 rad, so the vertex moves to about (0.499, y,
			// -0.031).
			float newAngle = Mathf.PI / 2.0f - 1.0f * (Mathf.PI - 2.0f * Mathf.Asin (input.x * aspectRatio / (2.0f * radiusOfSize))) / 2.0f;
			
			float x = input.x * aspectRatio * Mathf.Cos (newAngle);
			float z = input.x * aspectRatio * Mathf.Sin (newAngle);
			
			return new Vector3(x, input.y, z);
		}
	}
}
