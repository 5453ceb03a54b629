/*
 * Splits one texture across the listed renderers, so each one shows an equal horizontal slice in
 * list order.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Elbevan.Zion
{
	public class ArcImage : MonoBehaviour
	{
		public Texture image;
		public List<Renderer> arcSegments = new List<Renderer>();

		void Start()
		{
			int index = 0;
			foreach(Renderer segment in arcSegments)
			{
				segment.material.mainTexture = image;
				segment.material.mainTextureScale = new Vector2(1.0f / arcSegments.Count, 1.0f);
				// With 4 segments, the third (index 2) gets offset 0.5 and scale 0.25.
				segment.material.mainTextureOffset = new Vector2(1.0f * index / arcSegments.Count, 0.0f);
				index++;
			}
		}
	}
}
