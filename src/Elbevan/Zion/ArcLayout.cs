using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using DG.Tweening;

namespace Elbevan.Zion
{

	/// <summary>
	/// Layout children in an arc.
	/// </summary>
	public class ArcLayout : MonoBehaviour, ConfigurableObject, IWidgetLayout
	{

		/// <summary>
		/// The helper.
		/// </summary>
		[HideInInspector]
		public Transform helper;

		/// <summary>
		/// The number of children to layout.
		/// </summary>
		public int steps = 5;

		/// <summary>
		/// The radius of the arc.
		/// </summary>
		public float radius = 4f;

		/// <summary>
		/// The spread between children.
		/// </summary>
		public float spread = 1f;

		/// <summary>
		/// The rotation offset.
		/// </summary>
		public float rotationOffset = 0f;

		/// <summary>
		/// The layout alignment.
		/// </summary>
		public LayoutAlignment layoutAlignment;

		/// <summary>
		/// The layout rotation.
		/// </summary>
		public LayoutRotation layoutRotation = LayoutRotation.ARC;

		/// <summary>
		/// The children.
		/// </summary>
		public List<Transform> children = new List<Transform>();

		/// <summary>
		/// The positions.
		/// </summary>
		[HideInInspector]
		[NonSerialized]public List<Vector3> positions = new List<Vector3>();

		/// <summary>
		/// The rotations.
		/// </summary>
		[HideInInspector]
		[NonSerialized]public List<Quaternion> rotations = new List<Quaternion>();

		/// <summary>
		/// The parent arc for this layout.
		/// </summary>
		public ArcLayout parentArc;

		/// <summary>
		/// Determines if should update every frame
		/// </summary>
		public bool updateEveryFrame = false;

		/// <summary>
		/// The previousParentPosition.
		/// </summary>
		private Vector3 previousPosition;

		/// <summary>
		/// The previousParentRotation.
		/// </summary>
		private Quaternion previousRotation;

		//---------------------------------------------------------------------------

		/// <summary>
		/// This function is called when the behaviour becomes disabled or inactive.
		/// </summary>
		void OnDisable()
		{
			// Destroy is deferred and only valid in play mode, so edit mode uses DestroyImmediate.
			// GetHelper makes a new helper on the next layout pass.
			if (helper != null)
			{
				if (Application.isPlaying)
				{
					Destroy(helper.gameObject);
				}
				else
				{
					DestroyImmediate(helper.gameObject);
				}
			}
		}
		//---------------------------------------------------------------------------

		/// <summary>
		/// Updates  the rotation offset
		/// </summary>
		public void SetRotationOffsetIndex(int index) {
			// Spread is an arc length. Dividing it by the circumference gives the angle between
			// slots: radius 4 gives a circumference of about 25.13, so spread 1 is about 14.32
			// degrees. Like UpdatePositions, this uses parentArc's radius when there is one.
			float circumference =  (parentArc != null ? parentArc.radius : radius) * 2 * Mathf.PI;
			float gap = spread / circumference * 360;

			// Index is zero-based and midpoint is one-based. With 5 steps the midpoint is 3, so
			// index 0 needs an offset of 2 gaps and index 2 needs 0.
			float midpoint = (steps + 1) / 2f;
			float targetOffset = (midpoint - ( index + 1)) * gap;

			// 0.3 s plus 0.01 s per degree still to travel, so a 28.6 degree move takes about 0.59
			// s.
			float travelTime =  (Mathf.Abs(GetRotationOffset() - targetOffset) * .01f) + .3f;

			updateEveryFrame = true;

			// Completing a running tween fires its OnComplete, which clears updateEveryFrame, so
			// the flag is set again afterwards.
			if (DOTween.IsTweening (this)) {
				DOTween.Complete (this);
				updateEveryFrame = true;
			}

			// The id ties the tween to this layout so IsTweening and Complete can find it. Update
			// keeps re-laying out until the tween ends.
			DOTween.To (GetRotationOffset, UpdateRotationOffset, targetOffset, travelTime)
				.SetId(this).SetEase(Ease.OutExpo)
				.OnComplete (() => updateEveryFrame = false);
		}

		float GetRotationOffset() {
			return rotationOffset;
		}

		void UpdateRotationOffset(float val) {
			rotationOffset = val;
		}

		/// <summary>
		/// Helper for creating a game object if one doesn't exist yet.
		/// </summary>
		public Transform GetHelper()
		{

			// Created lazily as a root object and reused by every layout pass.
			if (helper == null)
			{
				GameObject go = new GameObject("helper");

				helper = go.transform;
			}

			return helper;
		}
		//---------------------------------------------------------------------------

		/// <summary>
		/// Updates positions for the current parameters.
		/// </summary>
		public void UpdatePositions()
		{
			GetHelper();

			positions.Clear();
			rotations.Clear();

			Transform trans = transform;

			// Use the parent arc layout radius if one exists.
			float r = parentArc != null ? parentArc.radius : radius;

			// Calculate a point at a certain distance from this
			// transform backwards based on its forward direction.
			Vector3 origin = trans.TransformPoint(new Vector3(0, 0, -r));

			// Same arc-length-to-degrees conversion as SetRotationOffsetIndex, using r.
			float circumference =  r * 2 * Mathf.PI;
			float gap = spread / circumference * 360;

			// Total angle from the first slot to the last.
			float range = gap * ( steps - 1);

			float startingAngle = 0;

			int min = 0;

			bool bias = false;

			// Slot indices run from min to min+steps-1. CENTER centres them on zero: 5 steps give
			// -2..2. With an even count, 4 steps give -1..2, and bias shifts every slot back half
			// a gap, giving -1.5..1.5 gaps.
			switch(layoutAlignment) {
			case LayoutAlignment.LEFT:
				break;
			case LayoutAlignment.CENTER:
				startingAngle = range / -2;
				min = - ((steps - 1 ) / 2);
				bias = steps % 2 == 0;
				break;
			case LayoutAlignment.RIGHT:
				min = -(steps -1);
				startingAngle = -range;
				break;
			}

			int max = min + steps;

			helper.position = trans.position;
			helper.rotation = trans.rotation;

			helper.Rotate(0, startingAngle, 0);

			for (int i = min; i < max; i++)
			{
				// Reset the helper's position.
				helper.position = trans.position;

				// Rotate that point the specified degrees around a certain local position.
				helper.RotateAround(origin, trans.up, gap * i - (bias == true ? gap / 2 : 0) + rotationOffset);

				// Set the helper's rotation to look in the direction of
				// the circumference from the origin or to the forward direction.
				if (layoutRotation == LayoutRotation.ARC)
				{
					helper.rotation = Quaternion.LookRotation(helper.position - origin, trans.up);
				}
				else
				{
					// World up keeps panels upright even when the layout itself is tilted.
					helper.rotation = Quaternion.LookRotation(trans.forward, Vector3.up);
				}

				// Slots are stored in ascending angle order. Entry 0 is the slot for children[0].
				positions.Add(helper.position);
				rotations.Add(helper.rotation);
			}

			UpdateChildren();
		}
		//---------------------------------------------------------------------------

		/// <summary>
		/// Updates the children position and rotation.
		/// </summary>
		public void UpdateChildren()
		{
			// Children past the step count are parked at the arc's centre point, using this
			// layout's radius.
			Vector3 offScreen = transform.TransformPoint(new Vector3(0, 0, -radius));

			// positions must hold at least steps entries, so UpdatePositions has to run first
			// after steps changes. Null entries keep their slot.
			for (int i = 0; i < children.Count && i < steps; i++)
			{
				if (children[i] == null) continue;

				children[i].position = positions[i];
				children[i].rotation = rotations[i];
			}

			if (children.Count > steps)
			{
				for (int i = steps; i < children.Count; i++)
				{
					if (children[i] == null) continue;

					children[i].position = offScreen;
					children[i].rotation = transform.rotation;
				}
			}
		}
		//---------------------------------------------------------------------------

		public class TransformAlphabetizer : Comparer<Transform> {
			/// <summary>
			/// Culture-sensitive comparison of names.
			/// </summary>
			public override int Compare(Transform x, Transform y) {
				return x.name.CompareTo(y.name);
			}
		}

		//---------------------------------------------------------------------------

		/// <summary>
		/// Collects the immediate children of this game object.
		/// </summary>
		/// <param name="includeInactive">Include inactive game objects.</param>
		public void CollectImmediateChildren(bool includeInactive = true, bool assignToSteps = false)
		{
			List<Transform> tempList = new List<Transform>();

			foreach (Transform child in transform)
			{

				if (!includeInactive && !child.gameObject.activeSelf) continue;

				tempList.Add(child);
			}

			// The child list is replaced wholesale in hierarchy order.
			children.Clear();

			foreach (Transform child in tempList) {
				children.Add(child);
			}

			// Making steps match the child count means no child is parked off the arc.
			if (assignToSteps) {
				steps = children.Count;
			}
		}
		//---------------------------------------------------------------------------

		/// <summary>
		/// This function is called every frame, if the MonoBehaviour is enabled.
		/// </summary>
		void Update () {
			// While false, the layout only changes through explicit calls.
			if (updateEveryFrame) {
				UpdatePositions();
			}
		}
		//---------------------------------------------------------------------------

		/// <summary>
		/// Setup from JSON.
		/// </summary>
		/// <param name="data"></param>
		public void Setup(params System.Object[] data)
		{
			// data[0] must be a Dictionary<string, object>; any other type makes the cast throw.
			Dictionary<string,object> dict = (Dictionary<string, object>)data[0];
			JSONSetup(dict);
		}
		//--------------------------------------------------------------------------

		/// <summary>
		/// Configure widget from JSON.
		/// </summary>
		/// <param name="dict">Dict.</param>
		public void JSONSetup(Dictionary<string,object> dict)
		{
			// Only keys that are present change a value. Invariant culture keeps decimal points
			// parsing the same on any device locale.
			if (dict.ContainsKey("radius"))
			{
				radius = Convert.ToSingle(dict["radius"], CultureInfo.InvariantCulture);
			}

			if (dict.ContainsKey("spread"))
			{
				spread = Convert.ToSingle(dict["spread"], CultureInfo.InvariantCulture);
			}

			if (dict.ContainsKey("offset"))
			{
				rotationOffset = Convert.ToSingle(dict["offset"], CultureInfo.InvariantCulture);
			}

			if (dict.ContainsKey("steps"))
			{
				steps = Convert.ToInt32(dict["steps"], CultureInfo.InvariantCulture);
			}

			if (dict.ContainsKey("alignment"))
			{
				// Upper-cased so "center" matches CENTER. Enum.Parse throws on unknown names.
				layoutAlignment = (LayoutAlignment)Enum.Parse(typeof(LayoutAlignment), ((string)dict["alignment"]).ToUpperInvariant());
			}

			if (dict.ContainsKey("arcrotation"))
			{
				layoutRotation = (LayoutRotation)Enum.Parse(typeof(LayoutRotation), ((string)dict["arcrotation"]).ToUpperInvariant());
			}
		}

		public void UpdateLayout() {
			CollectImmediateChildren (true, true);
			UpdatePositions ();
		}

		/// <summary>
		/// Clear the layout parameters and children
		/// </summary>
		public void Clear() {
			// Steps, radius, spread and cached positions are left as they are.
			children.Clear();
			rotationOffset = 0f;
		}
	}
}
