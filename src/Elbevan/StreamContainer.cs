using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Elbevan.Zion
{
	/// <summary>
	/// The container-grid's stream: a StreamGrid that holds a whole playlist in rows of columns and
	/// lays the rows out on its curve at the current list position.
	/// </summary>
	public class StreamContainer : StreamGrid, IPlaylist
	{
		public void Focused(bool focus)
		{
			focused = focus;
			UpdateRows();
		}

		public override void SetFade(float val)
		{
			fadeVal = val;
			UpdateRows();
		}

		public IEnumerator ApplyPlaylistObject(RenderableObject.Playlist pl, string lobbyUrl, MarkupVersion markupVersion, Dictionary<string, object> worldStyle)
		{
			// 7 items in 3 columns make 3 rows.
			int rowCount = Mathf.CeilToInt((float)pl.playlistItems.Count / columns);
			yield return ApplyPlaylist(pl, rowCount, markupVersion, worldStyle);
			yield return Init();
		}

		/// <summary>
		/// Not an iterator: the rows are placed when this is called, and the returned routine may
		/// be yielded or dropped.
		/// </summary>
		public override IEnumerator Init()
		{
			UpdateRows();
			return base.Init();
		}

		protected void UpdateRows()
		{
			// Ascending order: UpdateRow reads the previous row's place.
			for (int i = 0; i < rows.Count; i++)
				UpdateRow(i, listPosition);
		}
	}
}
