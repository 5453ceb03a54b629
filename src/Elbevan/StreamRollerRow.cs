using UnityEngine;
using System.Collections.Generic;

namespace Elbevan.Zion
{
	/// <summary>
	/// One row of a StreamGrid: its entries are the row's immediate children (the pooled tiles), and
	/// the grid drives their colour, activity and focus from the row's place on the curve.
	/// </summary>
	public class StreamRollerRow : MonoBehaviour
	{
		public List<GameObject> entries = new List<GameObject>();
		public float normalizedScrollPosition;
		private bool active;

		public void ClearEntries()
		{
			foreach (GameObject go in entries)
			{
				Thumbnail thumb = go.GetComponent<Thumbnail>();
				if (thumb != null)
					thumb.CleanupWidget();
				ZionSingleton<ZionObjectPool>.Instance.Release(go);
			}
			entries.Clear();
		}

		public void CollectImmediateChildren()
		{
			entries.Clear();
			foreach (Transform child in transform)
				entries.Add(child.gameObject);
		}

		public void SetColor(Color color)
		{
			foreach (GameObject go in entries)
			{
				ZionNavItem navItem = go.GetComponent<ZionNavItem>();
				if (navItem != null)
					navItem.SetColor(color);
			}
		}

		/// <summary>
		/// Like StreamMosaic, only full brightness (1.0) counts as active.
		/// </summary>
		public void SetActive(float alpha)
		{
			active = alpha == 1.0f;
			foreach (GameObject go in entries)
			{
				ZionNavItem navItem = go.GetComponent<ZionNavItem>();
				if (navItem != null && go.activeSelf)
					navItem.SetActive(active);
			}
		}

		public void SetFocus(bool focus)
		{
			foreach (GameObject go in entries)
			{
				ZionNavItem navItem = go.GetComponent<ZionNavItem>();
				if (navItem != null && navItem.badges != null)
					navItem.badges.SetBadgesVisibility(focus && active);
			}
		}
	}
}
