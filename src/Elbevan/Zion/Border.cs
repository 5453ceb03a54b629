using UnityEngine;
using UnityEngine.UI;

namespace Elbevan.Zion
{
	/// <summary>
	/// The pooled hover border ("Border", "BorderCircle"): it sits on the tile it outlines, just in
	/// front of it, and takes the tile's border colour.
	/// </summary>
	public class Border : MonoBehaviour
	{
		public Vector3 offset = new Vector3(0.0f, 0.0f, -0.01f);

		public void SetBorder(Transform target, Color color)
		{
			transform.SetParent(target, false);
			transform.localPosition = offset;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;
			foreach (Graphic graphic in GetComponentsInChildren<Graphic>(true))
				graphic.color = color;
		}
	}
}
