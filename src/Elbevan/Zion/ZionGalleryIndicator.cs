/*
 * Shows the filled texture when current and the empty one otherwise, and changes nothing unless
 * both textures are assigned.
 */
using UnityEngine;

namespace Elbevan.Zion{
	public class ZionGalleryIndicator : MonoBehaviour {

		public Texture2D empty;
		public Texture2D filled;

		public void IsCurrent(bool val)
		{
			if (filled && empty)
			{
				this.GetComponent<Renderer>().material.mainTexture = (val ? filled : empty);
			}
		}
	}
}
