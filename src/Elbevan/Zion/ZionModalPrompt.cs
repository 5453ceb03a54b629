using UnityEngine;
using UnityEngine.UI;

namespace Elbevan.Zion {
	/// <summary>
	/// Modal prompt with up to two buttons. It resets its layout on every show, so repeated prompts
	/// of different types don't inherit the previous button placement.
	/// </summary>
	public class ZionModalPrompt : ZionModalDialog {
	    public Text status;
	    public Canvas dialogBackground;
        public Transform dimTransform;
	    public delegate void BeforeHide();

		public enum DialogType {
			NoButton,
			OkOnly,
			CancelOnly,
			OkAndCancel
		}

		/// <summary>
		/// Layout captured in Awake so each ShowPrompt can restore the authored positions before
		/// applying a DialogType.
		/// </summary>
		private Vector3 originalOkPosition;
		private Vector3 originalCancelPosition;
		/// <summary>
		/// Gaze visibility before this prompt was enabled, restored in OnDisable.
		/// </summary>
		private bool previousGazeStatus;
		private Vector2 originalBackgroundSize;
		private Vector3 originalTextLocalPosition;

		/// <summary>
		/// Capture happens once, before any ShowPrompt call moves the buttons. Missing references
		/// leave the defaults at zero.
		/// </summary>
		void Awake() {
			if (okButton) {
				originalOkPosition = okButton.transform.localPosition;
			}
			if (cancelButton) {
				originalCancelPosition = cancelButton.transform.localPosition;
			}
			if (dialogBackground) {
				originalBackgroundSize = dialogBackground.GetComponent<RectTransform>().sizeDelta;
			}
			if (status) {
				originalTextLocalPosition = status.GetComponent<RectTransform>().localPosition;
			}
		}

		/// <summary>
		/// Call this function to create the dialog
		/// </summary>
		/// <param name="statusMsg">text to show on dialog</param>
		/// <param name="promptOption">which buttons to show</param>
		/// <param name="ok">the function handler when user clicks on Ok (can be null if only show cancel)</param>
		/// <param name="cancel">the function handler when user clicks on Cancel (can be null, equal to hide dialog if pressed)</param>
		/// <param name="showDim">show the dialog dimming, the area's gaze can still be active, and user can access the gaze trigger</param>
		public void ShowPrompt(string statusMsg, Vector3 position, Quaternion rotation, DialogType promptOption, OnOk ok, OnCancel cancel, BeforeHide beforeHide = null, bool showDim = true, bool useWhitelist = true){
			// Both handlers call beforeHide first, then hide the dialog, then run the user
			// callback. A callback that opens another prompt therefore runs after this one is
			// hidden.
			ShowDialog(null,
				() => {
					if (beforeHide != null) beforeHide();
					HideDialog();
					if(ok != null)
						ok();
				},

				() => {
					if (beforeHide != null) beforeHide();
					HideDialog();
					if(cancel != null)
						cancel();
				},
                useWhitelist
				);
			
			// Position is set after ShowDialog so any placement done there is overridden by the
			// caller's position.
			UpdateDialogPosition(position, rotation);

			if (status) {
				status.text = statusMsg;
			}

			// The layout reset only runs when both buttons exist. It also assumes dialogBackground
			// and status are assigned.
			if(okButton && cancelButton) {
				// reset dialog appearance
				dialogBackground.GetComponent<RectTransform>().sizeDelta = originalBackgroundSize;
				status.GetComponent<RectTransform>().localPosition = originalTextLocalPosition;
				okButton.gameObject.SetActive(false);
				okButton.transform.localPosition = originalOkPosition;
				cancelButton.gameObject.SetActive(false);
				cancelButton.transform.localPosition = originalCancelPosition;

				if(promptOption == DialogType.OkOnly){
					okButton.gameObject.SetActive(true);
					// A single button is centred by zeroing x, keeping the authored y and z.
					okButton.transform.localPosition = new Vector3(0, okButton.transform.localPosition.y, okButton.transform.localPosition.z);
				}else if(promptOption == DialogType.CancelOnly){
					cancelButton.gameObject.SetActive(true);
					cancelButton.transform.localPosition = new Vector3(0, cancelButton.transform.localPosition.y, cancelButton.transform.localPosition.z);
				}else if(promptOption == DialogType.OkAndCancel){
					okButton.gameObject.SetActive(true);
					cancelButton.gameObject.SetActive(true);
				}else{
					// NoButton shrinks the background to a fixed 400x125 and centres the text,
					// since there is no button row.
					okButton.gameObject.SetActive(false);
					cancelButton.gameObject.SetActive(false);
					dialogBackground.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 125);
					status.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
				}
			}

			// This dereferences dimTransform without a null check, unlike UpdateDialogPosition.
			dimTransform.gameObject.SetActive(showDim);

			ZionSingleton<ZionUpdateUI>.Instance.UpdatePixelsPerUnit(transform);
		}

		/// <summary>
		/// make fake click a cancel button if it is active
		/// </summary>
		public void CancelPrompt(){
			// This only routes through the cancel path while the prompt is active, so calling it
			// on a hidden prompt does nothing.
			if(gameObject.activeSelf)
				OnCancelButtonClick(cancelButton);

		}

		public override void UpdateDialogPosition(Vector3 position, Quaternion rotation) {
			transform.rotation = rotation;
			transform.position = position;

			localTransform.localPosition = localOffset + ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().GetStatusLocalOffset();
			// Scale grows with distance from the world origin so the prompt keeps its apparent
			// size. For example, at 3 units the scale is 2.
			localTransform.localScale = Vector3.one * (Vector3.Magnitude(localTransform.position) / 1.5f);

			// Outside VR mode the prompt is shown at double size.
			if(!ZionSingleton<ZionController>.Instance.vrmode) {
				localTransform.localScale *= 2;
			}

			if (dimTransform != null) {
				// Dim is pinned to the world origin regardless of where the prompt sits.
				dimTransform.position = Vector3.zero;
				dimTransform.rotation = Quaternion.identity;
			}
		}

		public void OnEnable() {
			// Gaze is forced visible while the prompt is up. The prior state is saved first so
			// OnDisable can restore it.
			previousGazeStatus = ZionSingleton<ZionGaze>.Instance.currentState;
			ZionSingleton<ZionGaze>.Instance.Show(true);
			base.OnEnable();
		}

		public void OnDisable() {
			ZionSingleton<ZionGaze>.Instance.Show(previousGazeStatus);
		}
	}
}
