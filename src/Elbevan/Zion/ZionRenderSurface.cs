/*
 * Builds and shows the surfaces that video is projected onto: for each requested layout it
 * creates, under one screen root, a left-eye and a right-eye object whose mesh is a sphere of unit
 * directions with UVs that map each direction into that layout's packing of the frame. Built
 * layouts are cached by layout and switched by toggling them active, so CreateVideoSphereGeometry,
 * called directly or through UpdateVideoProperties, must run before any eye object exists. Stereo
 * state, eye swapping and the two camera layers are kept as fields and reapplied to whichever
 * layout is shown. All layouts use the one material field, whose scale and texture-size properties
 * the update methods set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Elbevan.Zion
{
	public class ZionRenderSurface : MonoBehaviour
	{
		/// <summary>
		/// Caches one built root per layout; entries are only added, so switching back to a layout
		/// reuses its meshes instead of rebuilding them.
		/// </summary>
		private Dictionary<ZionMedia.PanoramaLayout, GameObject> _layoutObjectMap = new Dictionary<ZionMedia.PanoramaLayout, GameObject>();
		/// <summary>
		/// Starts as UNSPECIFIED, which the map holds only once it is requested, so the first
		/// switch has nothing to hide.
		/// </summary>
		private ZionMedia.PanoramaLayout _currentLayout = ZionMedia.PanoramaLayout.UNSPECIFIED;
		/// <summary>
		/// Kept even when no eye objects exist, so a layout built later starts in the last
		/// requested stereo mode.
		/// </summary>
		private bool _isStereoEnabled = true;

		public bool doCreateSurfaceOnStart = false;
		public bool doUseStartMaterial = false;
		public Material material;	// used for rendering video

		/// <summary>
		/// Layers given to the eye objects when a layout is built or when stereo or swap state
		/// changes; SetCameraLayers alone does not relabel objects already built.
		/// </summary>
		private int _leftEyeLayer = 30; // default layer
		private int _rightEyeLayer = 31; // default layer

		private GameObject _screenRoot;                 // root screen geo
		private GameObject _leftEyeGameObjects;
		private GameObject _rightEyeGameObjects;

		private float[] _vertexBuffer;
		private int _vertexBufferSize = 0;
		private int[] _indexBuffer;
		private int _indexBufferSize = 0;
		/// <summary>
		/// When set, the left-eye objects get the right-eye layer and the reverse, so each eye
		/// camera sees the other eye's mesh.
		/// </summary>
		private bool _isEyeSwapped = false;
	  
		private void Awake()
		{
			// A material assigned in the inspector is kept only when doUseStartMaterial is set;
			// otherwise it is replaced by one made from the panel shader before any surface is
			// built.
			if (!doUseStartMaterial) {
				material = new Material(Shader.Find("Fenrelor/Cubemap Panel"));
			}

			// Every layout root is parented here, so Enable and the rotation set by
			// UpdateVideoProperties act on all layouts at once.
			_screenRoot = new GameObject ("$FenrelorScreenRoot");
			_screenRoot.transform.parent = gameObject.transform;
			_screenRoot.transform.localPosition = Vector3.zero;
			_screenRoot.transform.localRotation = Quaternion.identity;
			_screenRoot.transform.localScale = Vector3.one;

			// The ELBEVAN5_MONO_FLAG case in CreateProjectionSurfaces builds both eye meshes with
			// left-eye stereo UVs, so both eyes sample the same half of the frame.
			if (doCreateSurfaceOnStart) {
				CreateVideoSphereGeometry (ZionMedia.PanoramaLayout.ELBEVAN5_MONO_FLAG);
			}
		}

		private void Start()
		{
		}

		private void Update()
		{
		}

		private void LateUpdate()
		{
		}

		/// <summary>
		/// Only stores the layers; they take effect on the next layout build, EnableStereo or
		/// ToggleEyes call.
		/// </summary>
		public void SetCameraLayers(int leftEyeLayer, int rightEyeLayer)
		{
			_leftEyeLayer = leftEyeLayer;
			_rightEyeLayer = rightEyeLayer;
		}

		/// <summary>
		/// With stereo off only the left-eye object stays active, moved to layer 0, so a single
		/// mesh is seen; with stereo on both eyes get their layers, swapped when _isEyeSwapped is
		/// set. The flag is stored even if no layout exists yet.
		/// </summary>
		public void EnableStereo(bool doEnable)
		{
			if (_leftEyeGameObjects != null && _rightEyeGameObjects != null)
			{
				_leftEyeGameObjects.SetActive(true);
				_rightEyeGameObjects.SetActive(doEnable);
				if (doEnable)
				{
					if (_isEyeSwapped)
					{
						_leftEyeGameObjects.SetLayerRecursively(_rightEyeLayer);
						_rightEyeGameObjects.SetLayerRecursively(_leftEyeLayer);
					}
					else
					{
						_leftEyeGameObjects.SetLayerRecursively(_leftEyeLayer);
						_rightEyeGameObjects.SetLayerRecursively(_rightEyeLayer);
					}
				}
				else
				{
					_leftEyeGameObjects.SetLayerRecursively(0);
				}
			}
			_isStereoEnabled = doEnable;
		}

		/// <summary>
		/// Builds the layout on its first request, hides the previous layout, shows this one and
		/// points the eye fields at its children.
		/// </summary>
		public void CreateVideoSphereGeometry(ZionMedia.PanoramaLayout layout)
		{
			// Re-requesting the active layout only reassigns the material, which picks up a
			// material replaced after creation. A first request for UNSPECIFIED finds nothing
			// built yet and builds it like any other layout.
			if (_currentLayout == layout && _layoutObjectMap.ContainsKey (layout)) {
				ApplyVideoSphereMaterial();
				return;
			}

			// A newly built layout already received the material in CreateProjectionSurfaces, so
			// the reapply at the end runs only for cached layouts.
			bool newLayoutCreated = false;

			if (!_layoutObjectMap.ContainsKey (layout)) {
				GameObject layoutObject = CreateCurrentVideoLayout (layout);
                newLayoutCreated = true;
                _layoutObjectMap.Add (layout, layoutObject);
			}

			// Hides the previous layout; its objects stay in the map for reuse.
			if (_layoutObjectMap.ContainsKey (_currentLayout)) {
				_layoutObjectMap [_currentLayout].SetActive (false);
			}

			if (_layoutObjectMap.ContainsKey (layout)) {
				_layoutObjectMap [layout].SetActive (true);
				// The eye objects follow the shown layout, which takes the current stereo and swap
				// state.
				_leftEyeGameObjects = _layoutObjectMap [layout].transform.Find (StereoEye.Left.ToString ()).gameObject;
				_rightEyeGameObjects = _layoutObjectMap [layout].transform.Find (StereoEye.Right.ToString ()).gameObject;
				EnableStereo (_isStereoEnabled);
			}

			// Must be set before ApplyVideoSphereMaterial, which reads the renderers of
			// _currentLayout.
			_currentLayout = layout;

            if (!newLayoutCreated)
            {
                ApplyVideoSphereMaterial();
            }
		}

		/// <summary>
		/// Hides or shows the screen root and with it every built layout; the active state of each
		/// layout root is left as it was.
		/// </summary>
		public void Enable(bool isEnabled)
		{
			_screenRoot.SetActive (isEnabled);
		}

		public void ToggleEyes()
		{
			// Uses the eye objects of the shown layout; with no layout built yet only the flag
			// changes, and the first layout is built with it.
			_isEyeSwapped = !_isEyeSwapped;
			if (_leftEyeGameObjects == null || _rightEyeGameObjects == null) {
				return;
			}
			if (_isEyeSwapped) {
				_leftEyeGameObjects.SetLayerRecursively (_rightEyeLayer);
				_rightEyeGameObjects.SetLayerRecursively (_leftEyeLayer);
			} else {
				_leftEyeGameObjects.SetLayerRecursively (_leftEyeLayer);
				_rightEyeGameObjects.SetLayerRecursively (_rightEyeLayer);
			}
		}

		/// <summary>
		/// Creates the layout root under the screen root plus both eye children, named after
		/// StereoEye so CreateVideoSphereGeometry can find them with transform.Find. Eye layers
		/// follow _isEyeSwapped at build time.
		/// </summary>
		private GameObject CreateCurrentVideoLayout(ZionMedia.PanoramaLayout layout)
		{
			var projectionSurfaceRoot = new GameObject ("$" + layout.ToString() + "_surface");
			projectionSurfaceRoot.transform.parent = _screenRoot.transform;
			projectionSurfaceRoot.transform.localPosition = Vector3.zero;
			projectionSurfaceRoot.transform.localRotation = Quaternion.identity;
			projectionSurfaceRoot.transform.localScale = Vector3.one;

			if (gameObject.transform.Find(name) == null)
			{
				_leftEyeGameObjects = CreateProjectionSurfaces(layout, projectionSurfaceRoot, _isEyeSwapped ? _rightEyeLayer : _leftEyeLayer, StereoEye.Left);
				_rightEyeGameObjects = CreateProjectionSurfaces(layout, projectionSurfaceRoot, _isEyeSwapped ? _leftEyeLayer : _rightEyeLayer, StereoEye.Right);
				EnableStereo(_isStereoEnabled);
			}

			return projectionSurfaceRoot;
		}

        /// <summary>
        /// Assigns the material field to every MeshRenderer of the current layout, inactive ones
        /// included through the true argument, so a material replaced after building reaches both
        /// eyes. Needs _currentLayout in the map, which CreateVideoSphereGeometry ensures before
        /// calling it.
        /// </summary>
        private void ApplyVideoSphereMaterial()
        {
            var layoutObject = _layoutObjectMap[_currentLayout];
            var renderers = layoutObject.GetComponentsInChildren<MeshRenderer>(true);

            // apply material to renderer
            for (int i = 0; i < renderers.Length; ++i)
            {
                renderers[i].material = material;
            }
        }
		  
		/// <summary>
		/// Builds one eye: a root named after the eye on the given layer, with a Geometry child
		/// holding the renderer and mesh. The layout picks which builder fills the mesh; a layout
		/// with no case leaves it empty.
		/// </summary>
		private GameObject CreateProjectionSurfaces(
			ZionMedia.PanoramaLayout layout,
			GameObject parent,
			int eyeLayer,
			StereoEye eye)
		{
			var rootObject = new GameObject (eye.ToString ());
			rootObject.isStatic = true;
			// The parent setter keeps the world pose, so these local values are set relative to
			// this object before the root moves under the layout root.
			rootObject.transform.parent = gameObject.transform;
			rootObject.transform.localPosition = Vector3.zero;
			rootObject.transform.localScale = Vector3.one;
			// The root's 180-degree turn about z and the child's 180-degree turn about y combine
			// into a 180-degree turn about x.
			rootObject.transform.localRotation = Quaternion.AngleAxis (180.0f, new Vector3 (0.0f, 0.0f, 1.0f));
			rootObject.layer = eyeLayer;
			rootObject.transform.parent = parent.transform;

			var geometryObject = new GameObject ("Geometry");
			geometryObject.isStatic = true;
			geometryObject.transform.parent = rootObject.transform;
			geometryObject.transform.localPosition = Vector3.zero;
			geometryObject.transform.localScale = Vector3.one;
			geometryObject.transform.localRotation = Quaternion.Euler (0.0f, 180.0f, 0.0f);
			geometryObject.layer = rootObject.layer;

			var meshRenderer = geometryObject.AddComponent<MeshRenderer> ();
			if (material == null)
				Logger.LogError ("Surface has no material.");

			meshRenderer.material = material;
			meshRenderer.materials = new Material[] {material};	// fixes bizarre 'shared material' issue when rendering both eyes.
			meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			meshRenderer.receiveShadows = false;

			var meshFilter = geometryObject.AddComponent<MeshFilter> ();
			var uninitializedMesh = meshFilter.mesh;

			switch (layout) {
				case ZionMedia.PanoramaLayout.MERCATOR_MONO:
					CreateProjectionSurfacesMercator (uninitializedMesh, eye, false);
					break;
				case ZionMedia.PanoramaLayout.MERCATOR_STEREO:
					CreateProjectionSurfacesMercator (uninitializedMesh, eye, true);
					break;
				case ZionMedia.PanoramaLayout.ELBEVAN5_STEREO:
					CreateProjectionSurfacesElbevan5 (uninitializedMesh, eye, true);
					break;
				case ZionMedia.PanoramaLayout.ELBEVAN5_MONO_FLAG:
					CreateProjectionSurfacesElbevan5 (uninitializedMesh, StereoEye.Left, true);
					break;
				case ZionMedia.PanoramaLayout.ELBEVAN5_MONO:
					CreateProjectionSurfacesElbevan5 (uninitializedMesh, eye, false);
					break;
				case ZionMedia.PanoramaLayout.ELBEVAN5_MONO_V2:
					CreateProjectionSurfacesElbevan5MonoV2 (uninitializedMesh);
					break;
				case ZionMedia.PanoramaLayout.JAUNTD1_STEREO:
					CreateProjectionSurfacesElbevanD1 (uninitializedMesh, eye, true);
					break;
				case ZionMedia.PanoramaLayout.JAUNTD1_MONO:
					CreateProjectionSurfacesElbevanD1 (uninitializedMesh, eye, false);
					break;
			}

			// The builders set only positions, UVs and indices, so bounds for culling and normals
			// are derived here afterwards.
			uninitializedMesh.RecalculateBounds ();
			uninitializedMesh.RecalculateNormals ();

			return rootObject;
		}

		/// <summary>
		/// Builds a flat quad at z = 1 spanning x from -1 to 1 and y from -squash to squash, with
		/// UVs covering the whole texture.
		/// </summary>
		private void CreateProjectionSurfacesQuad(
			Mesh mesh)
		{
			var vertices = new Vector3[4];
			float squash = 0.5625f;

			// +z == towards camera

			// top left
			vertices[0] = new Vector3(-1f, squash, 1f);
			// top right
			vertices[1] = new Vector3(1f, squash, 1f);
			// bottom right
			vertices[2] = new Vector3(1f, -squash, 1f);
			// bottom left
			vertices[3] = new Vector3(-1f, -squash, 1f);

			var uvs = new Vector2[4];

			// top left
			uvs[0] = new Vector2 (0f, 1f);
			// top right
			uvs[1] = new Vector2 (1f, 1f);
			// bottom right
			uvs[2] = new Vector2 (1f, 0f);
			// bottom left
			uvs[3] = new Vector2 (0f, 0f);

			mesh.vertices = vertices;
			mesh.uv = uvs;

			int[] triangles = new int[]{ 0, 1, 2, 0, 2, 3 }; // two triangles clockwise
			mesh.SetIndices (triangles, MeshTopology.Triangles, 0);
		}

		/// <summary>
		/// Builds a latitude-longitude sphere where yaw maps linearly to u and pitch to v. Rows run
		/// pitch -90 to 90 in 3-degree steps (61 rows); columns run yaw -180 to 180 in 120 steps of
		/// 360/119 degrees, so the first and last columns coincide and carry u 0 and 1 at the seam.
		/// </summary>
		private void CreateProjectionSurfacesMercator(
			Mesh mesh,
			StereoEye eye,
			bool stereo)
		{
			int yawSkipSize = 3;
			int pitchSkipSize = 3;
			int pitchDiv = 90 / pitchSkipSize;
			int yawDiv = 360 / yawSkipSize;
			int pitchIter = (2 * pitchDiv) + 1;

			int pointsBufferSize = pitchIter * yawDiv;
			var vertices = new Vector3[pointsBufferSize];
			var uvs = new Vector2[pointsBufferSize];

			for (int i = 0; i < pitchIter; ++i)
			{
				float pitch = -90.0f + ((180.0f * i) / (pitchIter - 1));
				for (int j = 0; j < yawDiv; ++j)
				{
					float yaw = -180.0f + ((360.0f * j) / (yawDiv - 1));
					int index = i * yawDiv + j;
					vertices[index] = CreateUnitVector(yaw, pitch);

					// Example: yaw 0, pitch 0 gives u 0.5 and v 0.25 before the stereo step; the
					// left eye then ends at v 0.75 and the right at 0.25, while mono doubles v to
					// 0.5, which the flip leaves at 0.5.
					uvs[index].x = ((yaw/180.0f) + 1.0f) / 2.0f;
					uvs[index].y = ((pitch/90.0f) + 1.0f) / 2.0f * 0.5f;

					float offset;
					if (stereo)
					{
						offset = (eye == StereoEye.Left) ? 0.0f : 0.5f;
					}
					else
					{
            // scale to make the image 4:2 from 4:3
            uvs[index].y *= 2.0f;
						offset = 0.0f;
					}

					// flip uvs to handle the upside-down rectangle
					uvs[index].y = 1.0f - (uvs[index].y + offset);
				}
			}

			mesh.vertices = vertices;
			mesh.uv = uvs;

			int indexBufferSize = (pitchIter - 1) * (yawDiv - 1) * 2 * 3;
			var triangles = new int[indexBufferSize];
			int nTri = 0;
			// Each cell gets two triangles, except that cells touching the bottom row keep only
			// the first and cells touching the top row only the second, because the other would
			// have two corners on a pole row where every vertex is the same point.
			for (int i = 0; i < pitchIter - 1; ++i)
			{
				for (int j = 0; j < yawDiv - 1; ++j)
				{
					if (i + 1 < pitchIter - 1)
					{
						triangles[nTri++] = i * yawDiv + j;
						triangles[nTri++] = (i + 1)*yawDiv + (j + 1);
						triangles[nTri++] = (i + 1)*yawDiv + j;
					}
					if (i > 0)
					{
						triangles[nTri++] = i * yawDiv + j;
						triangles[nTri++] = i * yawDiv + (j + 1);
						triangles[nTri++] = (i + 1)*yawDiv + (j + 1);
					}
				}
			}
			mesh.SetIndices (triangles, MeshTopology.Triangles, 0);
		}

		/// <summary>
		/// Same grid as the Mercator builder, but the caps beyond 59 degrees of absolute pitch are
		/// drawn as circles by a polar mapping, and the band between them as a rectangle.
		/// </summary>
		private void CreateProjectionSurfacesElbevan5(
			Mesh mesh,
			StereoEye eye,
			bool stereo)
		{
			int yawSkipSize = 3;
			int pitchSkipSize = 3;
			int pitchDiv = 90 / pitchSkipSize;
			int yawDiv = 360 / yawSkipSize;
			float overlap = 0.5f;
			float latBound = 59.0f;
			int pitchIter = (2 * pitchDiv) + 1;
			var lats = new List<float> ();

			// add base pitches
			for (int i = 0; i < pitchIter; ++i)
			{
				lats.Add (-90.0f + ((180.0f * i) / (pitchIter - 1)));
			}
			// Whether or not ±latBound lies on the 3-degree grid, these steps leave exactly two
			// copies of it; 59 is off-grid, giving 65 rows. At each bound one copy takes cap UVs
			// and the other band UVs, so cap and band meet at the same positions with separate
			// texture coordinates.
			if (!lats.Contains(-latBound))
				lats.Add (-latBound);
			lats.Add (-latBound);

			if (!lats.Contains(latBound))
				lats.Add (latBound);
			lats.Add (latBound);

			lats.Sort ();

			int pointsBufferSize = lats.Count * yawDiv;
			var vertices = new Vector3[pointsBufferSize];
			var uvs = new Vector2[pointsBufferSize];

			for (int i = 0; i < lats.Count; ++i)
			{
				float pitch = lats[i];
				for (int j = 0; j < yawDiv; ++j)
				{
					float yaw = -180.0f + ((360.0f * j) / (yawDiv - 1));
					int index = i * yawDiv + j;
					vertices[index] = CreateUnitVector(yaw, pitch);

					// Caps sit in a column at the right edge: u 0.859375 to 1, the northern cap in
					// v 0 to 0.25 and the southern in 0.25 to 0.5, before the stereo step.
					const float top_width  = 0.25f;
					const float top_height = 0.5625f*top_width;
					const float top_xoffs  = 1.0f-top_height;

					// Distance is the radius inside the cap square: 0 at a pole and
					// (90-59)/31.5*0.5 ≈ 0.492 at the bound, so the cap fits within a circle of
					// radius 0.5; yaw sets the angle around it.
					float Distance = (90f-Mathf.Abs(pitch))/(90f-(latBound-overlap))*0.5f;
					float RadYaw = DegToRad(yaw);
					float UVOffset_X =Distance*Mathf.Sin(RadYaw)+0.5f-0.00069444446f;
					float UVOffset_Y =Distance*Mathf.Cos(RadYaw)+0.5f-0.00069444446f;

					// northern cap
					if (pitch <= -latBound && i+1 < lats.Count && lats[i+1] <= -latBound)
					{
						uvs[index].x = top_xoffs + (1.0f - UVOffset_X) * top_height;
						uvs[index].y = (1.0f - UVOffset_Y) * top_width;
					}

					// southern cap
					else if (pitch >= latBound && i-1>=0 && lats[i-1] >= latBound)
					{
						uvs[index].x = top_xoffs + UVOffset_X * top_height;
						uvs[index].y = (1.0f - UVOffset_Y) * top_width + top_width;
					}

					// otherwise, do the normal stuff
					else
					{
						const float offset_right = top_xoffs;
						const float offset_up    = 0.5f;

						// The band fills u 0 to 0.859375 and v 0 to 0.5 over yaw ±180.5 and pitch
						// ±59.5, so yaw 180 lands at about 0.9986 of the width rather than at its
						// edge; yaw 0, pitch 0 gives u ≈ 0.43, v 0.25.
						uvs[index].x = ((yaw   / (180.0f + overlap)) + 1.0f) / 2.0f * offset_right;
						uvs[index].y = ((pitch / (latBound + overlap)) + 1.0f) / 2.0f * offset_up;
					}

					float offset;
					if (stereo)
					{
						offset = (eye == StereoEye.Left) ? 0.0f : 0.5f;
					}
					else
					{
						// scale to make the image 4:2 from 4:3
						uvs[index].y *= 2.0f;
						offset = 0.0f;
					}

					// flip uvs to handle the upside-down rectangle
					uvs[index].y = 1.0f - (uvs[index].y + offset);
				}
			}

			mesh.vertices = vertices;
			mesh.uv = uvs;

			int indexBufferSize = (lats.Count - 3) * (yawDiv - 1) * 2 * 3;
			var triangles = new int[indexBufferSize];
			int nTri = 0;
			// Equal neighbouring pitches are the duplicated bound rows; their strip has zero
			// height and is skipped, so no triangle joins a cap vertex to a band vertex.
			for (int i = 0; i < lats.Count - 1; ++i)
			{
				float lat = lats[i];
				if (lat == lats[i + 1])
					continue;

				for (int j = 0; j < yawDiv - 1; ++j)
				{
					if (i + 1 < lats.Count - 1)
					{
						triangles[nTri++] = i * yawDiv + j;
						triangles[nTri++] = (i + 1)*yawDiv + (j + 1);
						triangles[nTri++] = (i + 1)*yawDiv + j;
					}
					if (i > 0)
					{
						triangles[nTri++] = i * yawDiv + j;
						triangles[nTri++] = i * yawDiv + (j + 1);
						triangles[nTri++] = (i + 1)*yawDiv + (j + 1);
					}
				}
			}
			mesh.SetIndices (triangles, MeshTopology.Triangles, 0);
		}

		/// <summary>
		/// Maps yaw and pitch in degrees to a unit direction: yaw 0, pitch 0 gives (0,0,1), yaw 90
		/// gives (-1,0,0) and pitch 90 gives (0,1,0).
		/// </summary>
		private static Vector3 CreateUnitVector(
			float yaw,
			float pitch)
		{
			float pitchRad = DegToRad (pitch);
			float yawRad = DegToRad (yaw);
			float cos = Mathf.Cos (pitchRad);
			Vector3 vec;
			vec.x = -cos * Mathf.Sin(yawRad);
			vec.y = Mathf.Sin(pitchRad);
			vec.z = cos * Mathf.Cos(yawRad);
			return vec;
		}

		float rescale01(float x, float min, float max, float buffer) {
			// The result is (x - (min - buffer)) / ((max + buffer) -
			// (min - buffer)); for min -59, max 59, buffer 0.5, x 0 gives 59.5/119 = 0.5.
			float paddedMax = max + buffer;
			float paddedMin = min - buffer;
			return (x - paddedMin) / (paddedMax - paddedMin);
		}

		/// <summary>
		/// Builds a mono sphere for a frame split into five side panels plus two cap squares. The
		/// band between ±59 is cut by yaw at xbounds into four segments, and the first segment is
		/// split again at pitch 0, giving the five side rects.
		/// </summary>
		private void CreateProjectionSurfacesElbevan5MonoV2(
			Mesh mesh)
		{
			int yawSkipSize = 3;
			int pitchSkipSize = 3;
			int pitchDiv = 90 / pitchSkipSize;
			int yawDiv = 180 / yawSkipSize; // hacky
			float overlap = 0.5f;
			float latBound = 59.0f;
			int pitchIter = (2 * pitchDiv) + 1;

			float[] xbounds = new float[] {
				-180.0f,
				-156.09964f,
				-107.298935f,
				-58.49823f,
				180f
			};

			var lats = new List<float>();

			// add base pitches
			for (int i = 0; i < pitchIter; ++i)
			{
				lats.Add(-90.0f + ((180.0f * i) / (pitchIter - 1)));
			}

			// The loop visits -59, 0 and 59; 0 is on the grid and the other two are not, but each
			// ends with two copies, giving 66 rows. The pair at 0 is where the first segment
			// switches between side[0] and side[1].
			for (float bound = -latBound; bound <= latBound; bound += latBound) {
				if (!lats.Contains(bound))
					lats.Add(bound);
				lats.Add(bound);
			}

			lats.Sort();

			// Longitudes run -180 to 180 in 3-degree steps (121 columns), and each inner xbounds
			// value is added as a duplicated pair, giving 127 columns.
			int xIter = (2 * yawDiv) + 1;
			var lons = new List<float> ();

			for (int i = 0; i < xIter; ++i) {
				lons.Add (-180.0f + ((360.0f * i) / (xIter - 1)));
			}

			for (int i = 1; i < xbounds.Length - 1; i++) {
				if (!lons.Contains(xbounds[i]))
					lons.Add (xbounds[i]);
				lons.Add (xbounds[i]);
			}

			lons.Sort();

			int pointsBufferSize = lats.Count * lons.Count;
			var vertices = new Vector3[pointsBufferSize];
			var uvs = new Vector2[pointsBufferSize];

			for (int i = 0; i < lats.Count; ++i)
			{
				float pitch = lats[i];
				for (int j = 0; j < lons.Count; ++j)
				{
					float yaw = lons[j];
					int index = i * lons.Count + j;
					vertices[index] = CreateUnitVector(yaw, pitch);

					const float top_height  = 0.19785157f;
					const float top_width   = 1.7777778f * top_height;
					const float top_xoffs   = (1.0f - top_height);

					// The rects get the same values for every vertex. Before the final flip, top
					// is the northern cap at u about 0.802 to 1, v 0 to about 0.352, with bot
					// below it; side[4] takes u 0 to about 0.802 and v 0 to about 0.703, side[3]
					// and side[2] split the strip beyond it, and side[1] and side[0] fill the rest
					// of the right column.
					Rect top = new Rect(
						top_xoffs,
						0f,
						top_height,
						top_width);

					Rect bot = new Rect(
						top.x,
						top.height,
						top.width,
						top.height);

					Rect[] side = new Rect[5];
					side[4] = new Rect(
						0f,
						0f,
						1f - top.width,
						top.height * 2f);
					side[3] = new Rect(
						0f,
						side[4].height,
						side[4].width / 2f,
						1f - side[4].height);
					side[2] = new Rect(
						side[3].width,
						side[4].height,
						side[3].width,
						side[3].height);
					side[1] = new Rect(
						top.x,
						side[4].height,
						top.width,
						side[3].height / 2f);
					side[0] = new Rect(
						side[1].x,
						1f - side[1].height,
						side[1].width,
						side[1].height);

					float Distance = (90f-Mathf.Abs(pitch))/(90f-(latBound-overlap))*0.5f;
					float RadYaw = DegToRad(yaw);
					float UVOffset_X =Distance*Mathf.Sin(RadYaw)+0.5f-0.00069444446f;
					float UVOffset_Y =Distance*Mathf.Cos(RadYaw)+0.5f-0.00069444446f;

					// northern cap
					if (pitch <= -latBound && i+1 < lats.Count && lats[i+1] <= -latBound)
					{
						uvs[index].x = top.x + (1.0f - UVOffset_X) * top.width;
						uvs[index].y = top.y + (1.0f - UVOffset_Y) * top.height;
					}
					// southern cap
					else if (pitch >= latBound && i-1>=0 && lats[i-1] >= latBound)
					{
						uvs[index].x = bot.x + UVOffset_X * bot.width;
						uvs[index].y = bot.y + (1.0f - UVOffset_Y) * bot.height;
					}
					// central circle
					else {
						// Finds the xbounds segment holding yaw. A duplicated boundary column
						// matches two segments by value, so the neighbour test picks one: the
						// first copy of -156.09964 has -159 to its left and its twin to its right,
						// so it stays in segment 0, while the second copy fails segment 0 because
						// -156 to its right is past the bound, and it goes to segment 1.
						for (int k = 0; k < xbounds.Length - 1; k++) {
							if (yaw >= xbounds[k] && yaw <= xbounds[k + 1]) {
								// check east-west bounds
								var checkxinside = true;
								if (k != 0) {
									if (j - 1 < 0 || lons[j - 1] < xbounds[k]) {
										checkxinside = false;
									}
								}
								if (k != xbounds.Length - 2) {
									if (j + 1 >= lons.Count || lons[j + 1] > xbounds[k + 1]) {
										checkxinside = false;
									}
								}

								if (!checkxinside)
									continue;

								var xt = rescale01(yaw, xbounds[k], xbounds[k + 1], overlap);
								var yt = rescale01(pitch, -latBound, latBound, overlap);
								// Segment 0 is split at pitch 0: rows above take side[1] with
								// pitch rescaled over 0 to 59, the rest side[0] over -59 to 0;
								// segments 1 to 3 map to side[2] through side[4].
								if (k == 0) {
									// determine if this will be left side or front
									if (pitch >= 0f && i-1>=0 && lats[i - 1] >= 0f) {
										k += 1;
										yt = rescale01(pitch, 0f, latBound, overlap);
									} else {
										yt = rescale01(pitch, -latBound, 0f, overlap);
									}
								} else {
									k += 1;
								}

								// Net effect: side[4] gets a = xt, b = yt, while every other panel
								// gets a = yt, b = 1 - xt, so those panels hold their segment
								// turned a quarter turn.
								float a = xt;
								float b = 1f-yt;

								// left side is flipped a and b
								if (k != side.Length - 1) {
									float t = a;
									a = b;
									b = t;
									a = 1f - a;
								}
								// up side must be flipped
								b = 1f - b;

								uvs[index].x = side[k].x + a * side[k].width;
								uvs[index].y = side[k].y + b * side[k].height;
								break;
							}
						}
					}

					// Only the flip is applied here; this layout has no per-eye offset or mono
					// scaling.
					uvs[index].y = 1.0f - uvs[index].y;
				}
			}

			mesh.vertices = vertices;
			mesh.uv = uvs;

			int indexBufferSize = (lats.Count - 3) * (lons.Count - 3) * 2 * 3;
			var triangles = new int[indexBufferSize];
			int nTri = 0;
			// Zero-height rows and zero-width columns from the duplicated bounds are skipped, so
			// no triangle spans two panels.
			for (int i = 0; i < lats.Count - 1; ++i)
			{
				float lat = lats[i];
				if (lat == lats[i + 1])
					continue;

				for (int j = 0; j < lons.Count - 1; ++j)
				{
					float lon = lons[j];
					if (lon == lons[j + 1])
						continue;

					if (i + 1 < lats.Count - 1)
					{
						triangles[nTri++] = i * lons.Count + j;
						triangles[nTri++] = (i + 1)*lons.Count + (j + 1);
						triangles[nTri++] = (i + 1)*lons.Count + j;
					}
					if (i > 0)
					{
						triangles[nTri++] = i * lons.Count + j;
						triangles[nTri++] = i * lons.Count + (j + 1);
						triangles[nTri++] = (i + 1)*lons.Count + (j + 1);
					}
				}
			}
			mesh.SetIndices(triangles, MeshTopology.Triangles, 0);
		}

		/// <summary>
		/// Builds a sphere with a panel around yaw 0 for yaw within ±70.1735, a band over the
		/// remaining yaw, and two cap circles beyond ±60.16667 pitch, all packed into one half of
		/// the frame width per eye.
		/// </summary>
		private void CreateProjectionSurfacesElbevanD1(
			Mesh mesh,
			StereoEye eye,
			bool stereo)
		{
			int yawSkipSize = 3;
			int pitchSkipSize = 3;
			int pitchDiv = 90 / pitchSkipSize;
			int yawDiv = 180 / yawSkipSize; // hacky
			float overlap = 0.5f;
			float latBound = 60.16667f;
			float lonBound = 70.17350f;
			int pitchIter = (2 * pitchDiv) + 1;
			var lats = new List<float> ();

			// add base pitches
			for (int i = 0; i < pitchIter; ++i)
			{
				lats.Add (-90.0f + ((180.0f * i) / (pitchIter - 1)));
			}
			if (!lats.Contains(-latBound))
				lats.Add (-latBound);
			lats.Add (-latBound);

			if (!lats.Contains(latBound))
				lats.Add (latBound);
			lats.Add (latBound);

			lats.Sort ();

			// Both bounds are off the 3-degree grid, so each gets a duplicated pair: 65 rows and
			// 125 columns.
			int xIter = (2 * yawDiv) + 1;
			var lons = new List<float> ();

			for (int i = 0; i < xIter; ++i) {
				lons.Add (-180.0f + ((360.0f * i) / (xIter - 1)));
			}
			if (!lons.Contains(-lonBound))
				lons.Add (-lonBound);
			lons.Add (-lonBound);

			if (!lons.Contains(lonBound))
				lons.Add (lonBound);
			lons.Add (lonBound);

			lons.Sort ();

			int pointsBufferSize = lats.Count * lons.Count;
			var vertices = new Vector3[pointsBufferSize];
			var uvs = new Vector2[pointsBufferSize];

			for (int i = 0; i < lats.Count; ++i)
			{
				float pitch = lats[i];
				for (int j = 0; j < lons.Count; ++j)
				{
					float yaw = lons[j];
					int index = i * lons.Count + j;
					vertices[index] = CreateUnitVector(yaw, pitch);

					// Within one eye's half, before the flip: the panel takes u 0 to 0.5 and v 0
					// to about 0.664, the band u 0 to 0.39375 from there to v 1, and the caps a
					// column at u 0.39375 to 0.5, each about 0.168 high, starting at v about
					// 0.664.
					float half   = 0.5f;

					float side_width = 0.6644737f;
					float v_center   = 1f-side_width;

					float top_height  = 0.39375f;

					float bot_height  = side_width;

					float eq_width  = 0.10625f;
					float eq_height = 1.5789474f*eq_width;
					float eq_xoffs  = top_height;
					float eq_yoffs  = side_width;

					float Distance = (90f-Mathf.Abs(pitch))/(90f-(latBound-overlap))*0.5f;
					float RadYaw = DegToRad(yaw);
					float UVOffset_X =Distance*Mathf.Sin(RadYaw)+0.5f-0.00069444446f;
					float UVOffset_Y =Distance*Mathf.Cos(RadYaw)+0.5f-0.00069444446f;

					// northern cap
					if (pitch <= -latBound && i+1 < lats.Count && lats[i+1] <= -latBound)
					{
						uvs[index].x = eq_xoffs + (1.0f - UVOffset_X) * eq_width;
						uvs[index].y = eq_yoffs + (1.0f - UVOffset_Y) * eq_height;
					}

					// southern cap
					else if (pitch >= latBound && i-1>=0 && lats[i-1] >= latBound)
					{
						uvs[index].x = eq_xoffs + UVOffset_X * eq_width;
						uvs[index].y = eq_yoffs + (1.0f - UVOffset_Y) * eq_height + eq_height;
					}

					// western cap
					else if (yaw >= -lonBound && j-1>=0 && lons[j-1] >= -lonBound 
						&& yaw <= lonBound && j+1 < lons.Count && lons[j+1] <= lonBound)
					{
						// The two quadratic branches meet at yaw 0, where both give about 0.5 (u ≈
						// 0.25); the pitch pair likewise gives 0.5 at pitch 0, so v ≈ 0.332 before
						// the flip.
						float PanelOffset_X = (float)(-4.960575823641608e-05*yaw*yaw+0.01058061059727813*yaw+0.49999714226187384);
						if (yaw < 0f)
							PanelOffset_X = (float)(4.960575823641608e-05*yaw*yaw+0.01058061059727813*yaw+0.50000186562296158);

						float PanelOffset_Y = (float)(-6.725403853028704e-05*pitch*pitch+0.01232183657926232*pitch+0.5);
						if (pitch < 0f)
							PanelOffset_Y = (float)(6.725403853028704e-05*pitch*pitch+0.01232183657926232*pitch+0.5);

						uvs[index].x = PanelOffset_X * half;
						uvs[index].y = PanelOffset_Y * side_width;
					}

					// otherwise, do the normal stuff
					else
					{
						// magic formula to normalize
						float TrueLongitude = 180.0f - lonBound;
						yaw = yaw > 0 ? yaw - 180f : yaw + 180f;

						uvs[index].x = ((yaw   / (TrueLongitude + overlap)) + 1.0f) / 2.0f * top_height;
						uvs[index].y = bot_height + ((pitch / (latBound    + overlap)) + 1.0f) / 2.0f * v_center;
					}

					// Eyes sit side by side here: the right eye moves half the width, and mono
					// doubles u to fill the frame.
					if (stereo)
					{
						uvs[index].x += (eye == StereoEye.Left) ? 0.0f : 0.5f;
					}
					else
					{
						uvs[index].x *= 2.0f;
					}

					// flip uvs to handle the upside-down rectangle
					uvs[index].y = 1.0f - uvs[index].y;
				}
			}

			mesh.vertices = vertices;
			mesh.uv = uvs;

			int indexBufferSize = (lats.Count - 3) * (lons.Count - 3) * 2 * 3;
			var triangles = new int[indexBufferSize];
			int nTri = 0;
			for (int i = 0; i < lats.Count - 1; ++i)
			{
				float lat = lats[i];
				if (lat == lats[i + 1])
					continue;

				for (int j = 0; j < lons.Count - 1; ++j)
				{
					float lon = lons[j];
					if (lon == lons[j + 1])
						continue;

					if (i + 1 < lats.Count - 1)
					{
						triangles[nTri++] = i * lons.Count + j;
						triangles[nTri++] = (i + 1)*lons.Count + (j + 1);
						triangles[nTri++] = (i + 1)*lons.Count + j;
					}
					if (i > 0)
					{
						triangles[nTri++] = i * lons.Count + j;
						triangles[nTri++] = i * lons.Count + (j + 1);
						triangles[nTri++] = (i + 1)*lons.Count + (j + 1);
					}
				}
			}
			mesh.SetIndices(triangles, MeshTopology.Triangles, 0);
		}

		/// <summary>
		/// Switches to the layout, turns the screen root by pitch about x and yaw about y, and
		/// writes texture size and scale to the material field; the size is set to the same fixed
		/// values on every call.
		/// </summary>
		public void UpdateVideoProperties(
			ZionMedia.PanoramaLayout layout,
			float yaw,
			float pitch,
			float xscale,
			float yscale)
		{
			CreateVideoSphereGeometry (layout);
			_screenRoot.transform.localRotation = Quaternion.Euler (pitch, yaw, 0.0f);
			material.SetInt ("_textureSizeX", 3840);
			material.SetInt ("_textureSizeY", 2160);
			UpdateVideoScale (xscale, yscale);
		}

		/// <summary>
		/// Writes _xScale and _yScale on the material field; nothing here touches the renderers.
		/// </summary>
		public void UpdateVideoScale(
			float xscale,
			float yscale)
		{
			material.SetFloat ("_xScale", xscale);
			material.SetFloat ("_yScale", yscale);
		}

		/// <summary>
		/// Its names double as the eye object names that CreateVideoSphereGeometry looks up with
		/// transform.Find.
		/// </summary>
		private enum StereoEye
		{
			Left,
			Right
		}

		/// <summary>
		/// Example: 90 gives 90*2π/360 = π/2.
		/// </summary>
		public static float DegToRad(float deg){
			return deg * 2 * Mathf.PI / 360;
		}
	}
}
