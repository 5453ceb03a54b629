/*
 * Shows the information modal. ShowInfo stores the OK and cancel callbacks, requests the info flat
 * partial through a playlist-item receiver, writes the build number, and shows the dialog in front
 * of the viewer. The text panel is filled later, when the fetched FlatPartial arrives at
 * OnRenderableObjectReady.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Elbevan.Zion {
	public class ZionModalInfo : ZionModalDialog , RenderableObjectReceiver {
		public Text textPanel;
		public Text versionPanel;
		public Text didPanel;
		ZionModalDialog.OnOk onOkDelegate;
		ZionModalDialog.OnCancel onCancelDelegate;
		ZionPlaylistItemReceiver infoReceiver;

		public void ShowInfo(ZionModalDialog.OnOk onOk, ZionModalDialog.OnCancel onCancel) {
			onOkDelegate = onOk;
			onCancelDelegate = onCancel;

			// Created once on first use and reused by later ShowInfo calls.
			if (infoReceiver == null) {
				infoReceiver = new ZionPlaylistItemReceiver(this);
			}

			var pi = new RenderableObject.PlaylistItem ();
			pi.url = ZionSingleton<ZionMessageCenter>.Instance.GetInfoFlatPartial ();
			infoReceiver.FetchPlaylistItem (pi);
			versionPanel.text = "Build " + ZionSingleton<ZionMessageCenter>.Instance.buildNumber;

			// Offset the modal.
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
				if (onCancelDelegate != null) {
					onCancelDelegate();
				}
			}, true);

			transform.localPosition = new Vector3 (0, 0, 2.4f);
			transform.localRotation = Quaternion.identity;
			// Outside VR mode, the device yaw offset is reset to zero.
			if (!ZionSingleton<ZionController>.Instance.vrmode) {
				ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice ().SetYawOffsetAbsolute (0);
			}
		}

		private void PopulatePanel(RenderableObject.FlatPartial flatPartial) {
			textPanel.text = flatPartial.content;
		}

		public void CancelPreview()
		{
			// Simulates a cancel click, but only while the dialog is active in the hierarchy.
			if (gameObject.activeInHierarchy) {
				OnCancelButtonClick(cancelButton);
			}
		}

		public void OnRenderableObjectReady(RenderableObject.RenderableObject obj)
		{
			// The loading indicator is hidden whatever type arrives.
			ZionSingleton<ZionGaze>.Instance.ShowLoading(false);
			if (obj.type == Protocol.TypeFlatPartial) {
				PopulatePanel((RenderableObject.FlatPartial)obj);
			} else {
				Logger.DebugLog("ZionModalInfo.OnRenderableObjectReady, object is not of type flatpartial");
			}
		}
	}
}
