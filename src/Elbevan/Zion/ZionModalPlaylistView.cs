/*
 * Shows a full playlist as a modal. ShowPlaylistView stores the callbacks, positions and shows the
 * dialog, then starts a coroutine. The coroutine builds a "playlistViewWidget" under
 * playlistViewRoot from the structure and style dictionaries and applies the playlist to the
 * IPlaylist found inside it. ClearPlaylistView tears those widgets down on cancel, and
 * ZionLobbyManager calls it when it resets its modal stack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Elbevan.Zion {
	public class ZionModalPlaylistView : ZionModalDialog {
		public WidgetRoot widgetRoot;
		public GameObject playlistViewRoot;

		ZionModalDialog.OnOk onOkDelegate;
		ZionModalDialog.OnCancel onCancelDelegate;

		public void ShowPlaylistView( ZionModalDialog.OnOk onOk, ZionModalDialog.OnCancel onCancel, Dictionary<string, System.Object> structDict, Dictionary<string, System.Object> styleDict, RenderableObject.Playlist pl, Dictionary<string, System.Object> worldStyleDict ) {
			onOkDelegate = onOk;
			onCancelDelegate = onCancel;
			
			Vector3 pos = new Vector3 (
				this.transform.position.x, 
				ZionSingleton<ZionLobbyManager>.Instance.verticalOffset, 
				this.transform.position.z
			);
			this.transform.position = pos;

			// Skip the loading and show the dialog box.
			ShowDialog(null, delegate() {
				if (onOkDelegate != null) {
					onOkDelegate();
				}
			}, delegate() {
				// Widgets are torn down before the caller's cancel handler runs.
				ClearPlaylistView();
				if (onCancelDelegate != null) {
					onCancelDelegate();
				}
			}, false);

			transform.localPosition = new Vector3 (0, 0, 2.4f);
			transform.localRotation = Quaternion.identity;
			if (!ZionSingleton<ZionController>.Instance.vrmode) {
				ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice ().SetYawOffsetAbsolute (0);
			}

			StartCoroutine( PopulatePlaylistViewWidget(structDict, styleDict, pl, worldStyleDict));
		}

		/// <summary>
		/// Children are walked from last to first because each one is reparented out of
		/// playlistViewRoot during the loop, which shrinks the child list immediately. Destroy
		/// itself only takes effect at the end of the frame. For each child, its widget elements
		/// (inactive ones included) and any container are cleared, and it is removed from
		/// widgetRoot.childWidgets before it is moved and destroyed.
		/// </summary>
		public void ClearPlaylistView() {
			// Delete all previously cached playlist widgets.
			for( int i=playlistViewRoot.transform.childCount-1; i>=0; i-- ) {
				Transform oldTransform = playlistViewRoot.transform.GetChild( i );
				var elements = oldTransform.GetComponentsInChildren<IWidgetElement>(true);
				foreach ( IWidgetElement element in elements ) {
					element.ClearWidget();
				}
				if (oldTransform.GetComponent<ZionContainer>() != null) {
					oldTransform.GetComponent<ZionContainer>().ClearContainer();
				}

				if( widgetRoot.childWidgets.Contains( oldTransform.gameObject ) ) {
					widgetRoot.childWidgets.Remove( oldTransform.gameObject );		
				}
				
				oldTransform.SetParent( ZionSingleton<ZionObjectPool>.Instance.transform );
				oldTransform.localPosition = Vector3.zero;
				Destroy( oldTransform.gameObject );
			}
		}
		
		IEnumerator PopulatePlaylistViewWidget( Dictionary<string, System.Object> structDict, Dictionary<string, System.Object> styleDict, RenderableObject.Playlist pl, Dictionary<string, System.Object> worldStyleDict ) {
			// Nothing is built when playlistViewRoot is unassigned.
			if(playlistViewRoot != null) {
				WidgetLayoutJML2 playlistViewLayout = new WidgetLayoutJML2( this.widgetRoot );
				string widgetName = "playlistViewWidget";
				string widgetType = playlistViewLayout.GetStructureType(structDict, widgetName);
				// CoroutineWithData runs ProcessWidget on this component and keeps its final
				// result, which is read as the new widget GameObject once the yield completes.
				CoroutineWithData processWidgetCoroutine = new CoroutineWithData( this, playlistViewLayout.ProcessWidget( this.playlistViewRoot.transform, structDict, widgetName, widgetType, styleDict ));
				yield return processWidgetCoroutine.coroutine;

				GameObject newWidget = (GameObject)processWidgetCoroutine.result;
				IPlaylist widgetPlaylist = newWidget.GetComponentInChildren<IPlaylist>();
				// The playlist is applied with an empty source URL and markup version v1d2,
				// whatever the current lobby uses.
				yield return widgetPlaylist.ApplyPlaylistObject( pl, string.Empty, MarkupVersion.v1d2, worldStyleDict );

				// If the new widget contains a StreamRoller, it is given focus.
				if(newWidget.GetComponentInChildren<StreamRoller>() != null) {
					newWidget.GetComponentInChildren<StreamRoller>().Focused(true);
				}
			}
		}
	}
}
