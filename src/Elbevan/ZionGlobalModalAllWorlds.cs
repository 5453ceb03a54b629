/*
 * Opens the all-worlds dialog. ShowAllWorlds shows a loading indicator and asks a playlist
 * receiver, created in Start with this object as its callback target, to fetch the all-worlds
 * playlist URL, so Start must run first. When OnRenderableObjectReady delivers a playlist, loading
 * is hidden, a cached layout JSON is read and its structure and style are passed with the playlist
 * to the lobby manager's more-view dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using MiniJSON;

using RenderableObject;
using Elbevan.Native;

namespace Elbevan
{
	namespace Zion
	{
		public class ZionGlobalModalAllWorlds : MonoBehaviour, RenderableObjectReceiver
		{
			ZionPlaylistItemReceiver allWorldsReceiver;

			/// <summary>
			/// File name of the cached layout, looked up under "CachedLayouts".
			/// </summary>
			public string allWorldsLayoutPath = "AllWorldsLayout.json";

			// Use this for initialization
			void Start ()
			{
				allWorldsReceiver = new ZionPlaylistItemReceiver(this);
			}

			/// <summary>
			/// Shows the playlist of allWorlds
			/// </summary>
			public void ShowAllWorlds()
			{
				ZionSingleton<ZionGaze>.Instance.ShowLoading(true, false);

				RenderableObject.PlaylistItem plItem = new PlaylistItem();
				plItem.url = ZionSingleton<ZionMessageCenter>.Instance.GetAllWorldsPlaylist();
				allWorldsReceiver.FetchPlaylistItem(plItem, false);
			}

			private void CreateAllWorldsModal(RenderableObject.Playlist allWorldsPlaylist)
            {
				// Unity's streamingAssetsPath is a URL inside the package on Android, which File
				// cannot read, so ReadLayout detects that case.
				string layoutPath = Path.Combine(Application.streamingAssetsPath, "zion/CachedLayouts/" + allWorldsLayoutPath);
				Logger.DebugLog("ZionGlobalModalAllWorlds.CreateAllWorldsModal, filePath: " + layoutPath);
				ReadLayout(layoutPath, allWorldsPlaylist);
            }


			private void ReadLayout(string filePath, RenderableObject.Playlist allWorldsPlaylist)
            {
				string fileContents = string.Empty;

				// A "://" path means the streaming assets are not plain files, so the layout is
				// read from the app data directory instead.
				if (filePath.Contains("://"))
                {
					// android
					NativeString nativeAppDataDir = new NativeString();
					ZionMedia.JMGetApplicationDataDir(ref nativeAppDataDir);
					string appsDir = nativeAppDataDir.GetStringAndRelease();

					filePath = appsDir + "/CachedLayouts/" + allWorldsLayoutPath;
					Logger.DebugLog("ZionGlobalModalAllWorlds.CreateAllWorldsModal, filePath: " + filePath);
					fileContents = File.ReadAllText(filePath);
				}
				else
                {
					fileContents = File.ReadAllText(filePath);
				} 

				// File.ReadAllText throws when the file is missing; an empty file just shows
				// nothing.
				if (fileContents != string.Empty)
				{
					Dictionary<string, object> layout = Json.Deserialize(fileContents) as Dictionary<string, object>;

					// Both "structure" and "style" are required; otherwise no dialog opens.
					if (layout != null && layout.ContainsKey("structure") && layout.ContainsKey("style"))
					{
						ZionSingleton<ZionLobbyManager>.Instance.ShowMoreViewDialog((Dictionary<string, object>)layout["structure"], (Dictionary<string, object>)layout["style"], allWorldsPlaylist);
					}
				}
			}

			public void OnRenderableObjectReady(RenderableObject.RenderableObject obj)
			{
				// Reset loading
				ZionSingleton<ZionGaze>.Instance.ShowLoading(false, false);

				// Only playlists open the dialog; any other type is logged and dropped.
				if (obj.type == Protocol.TypePlaylist)
				{
					CreateAllWorldsModal((RenderableObject.Playlist)obj);

				}
				else
				{
					Logger.DebugLog("ZionGlobalModalAllWorlds.OnRenderableObjectReady, object is not of type playlist");
				}
			}
		}
	}
}
