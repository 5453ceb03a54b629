using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace Elbevan.Zion {
	/// <summary>
	/// Switches our app from mono Vr to stereo Vr. Called on a stereo "target" gaze and a mono "target" gaze.
	/// </summary>
	public class VRToggleButton : MonoBehaviour, IZionPriorityTapHandler {

	    public enum ButtonType {stereo, mono};
	    public ButtonType buttonType;

		private void Awake () {
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnVRMode, OnVRMode);
		}

		private void Start() {
			bool vrMode = ZionSingleton<ZionController>.Instance.vrmode;
			Image startIcon = GetComponent<UnityEngine.UI.Image>();
			// Shows the icon for switching to the other mode: the mono icon in stereo VR and the
			// stereo icon in mono.
			startIcon.enabled = (vrMode && buttonType == ButtonType.mono || !vrMode && buttonType == ButtonType.stereo);
		}

		/// <summary>
		/// Asks for the mode change by message; the icon updates later, when the OnVRMode message
		/// arrives.
		/// </summary>
		public void OnPriorityTap(PointerEventData eventData) {
			if(buttonType == ButtonType.stereo) {
				ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.SetVRMode, ZionMessageFormat.VRMode, true);
			}
			else if(buttonType == ButtonType.mono) {
				ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.SetVRMode, ZionMessageFormat.VRMode, false);
			}
	    }

		public void OnStereoButton() {

		}

		public void OnMonoButton() {

		}

		public void OnVRMode(string messageType, Dictionary<string, object> jsonDict) {
			bool vrMode = (bool) jsonDict[ZionMessageFormat.VRMode]; //current VR status (true for stereo VR, false for mono VR)
    		Image toggleIcon = GetComponent<UnityEngine.UI.Image>();
    		toggleIcon.enabled = (vrMode && buttonType == ButtonType.mono || !vrMode && buttonType == ButtonType.stereo);
		}
	}
}
