/*
 * Hovering in VR mode reports a usage event for the panel's type, slides this panel to its local
 * origin and pushes the other panel back, then hides, dims, shows and brightens the listed
 * objects. Turning VR mode off reverses this by bringing both panels to the origin, reactivating
 * the hidden and shown objects and returning the dimmed ones to white. Hovering outside VR mode
 * changes nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using DG.Tweening;

namespace Elbevan.Zion {
	/// <summary>
	/// Toggles Panels on mouse hover. In VR, opening a panel has the side effect of hiding the other panel, hiding other objects, dimming other objects, and true-ing up the head position. Closing resets the panels, unhides all gameobjects, and undims all gameobjects.
	/// </summary>
	public class TogglePanels : MonoBehaviour, IPointerEnterHandler {
		/// <summary>
		/// The panel type only chooses which usage action is reported on hover.
		/// </summary>
		public enum PanelType {PreviewSelected, PreviewRelated, PostPlayReplay, PostPlayNext};
		public PanelType panelType;
		public GameObject thisPanel;
		public GameObject otherPanel;
		public List<GameObject> objectsToShow = new List<GameObject>();
		public List<GameObject> objectsToHide = new List<GameObject>();
		public List<GameObject> objectsToLight = new List<GameObject>();
		public List<GameObject> objectsToDim = new List<GameObject>();

		/// <summary>
		/// Duration in seconds of each panel slide.
		/// </summary>
		private float animTime = 0.25f;

		private void Awake() {
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnVRMode, OnVRMode);
		}

		public void OnPointerEnter(PointerEventData data) {
			if(ZionSingleton<ZionController>.Instance.vrmode) {
				switch(panelType) {
					case PanelType.PreviewSelected:
						ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventHover, ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionCurrentVideo);
						break;
					case PanelType.PreviewRelated:
						ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventHover, ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionNextVideo);
						break;
					case PanelType.PostPlayNext:
						ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventHover, ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionPlayNext);
						break;
					case PanelType.PostPlayReplay:
						ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventHover, ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionReplay);
						break;
					default:
						break;
				}
				// The panels move only when both are set.
				if(thisPanel != null && otherPanel != null) {
					thisPanel.transform.DOLocalMove(Vector3.zero, animTime);
					// Pushes the other panel 2 units along local z; OnVRMode later returns it to
					// zero.
					otherPanel.transform.DOLocalMove(new Vector3(0, 0, 2.0f), animTime);
				}
				// The loops run in the order hide, dim, show, light, so later loops win: an object
				// listed in both hide and show ends up active, and one listed in both dim and
				// light ends up white.
				foreach(GameObject goHide in objectsToHide) {
					goHide.SetActive(false);
				}
				foreach(GameObject goDim in objectsToDim) {
					DimObject(goDim, true);
				}
				foreach(GameObject goShow in objectsToShow) {
					goShow.SetActive(true);
				}
				foreach(GameObject goLight in objectsToLight) {
					DimObject(goLight, false);
				}
			}
		}

		/// <summary>
		/// Dimmed is grey at 0.3125 on each channel with alpha 1, and undimmed is white. A Renderer
		/// takes precedence over a Text, and an object with neither is left unchanged.
		/// </summary>
		private void DimObject(GameObject go, bool dim) {
			Color color = dim ? new Color(0.3125f, 0.3125f, 0.3125f) : Color.white;
			if(go.GetComponent<Renderer>() != null) {
				go.GetComponent<Renderer>().material.color = color;
			}
			else if(go.GetComponent<UnityEngine.UI.Text>() != null) {
				go.GetComponent<UnityEngine.UI.Text>().color = color;
			}
		}

		public void OnVRMode(string messageType, Dictionary<string, object> jsonDict) {
			// The cast throws if the message has no bool under the VRMode key.
			bool vrMode = (bool) jsonDict[ZionMessageFormat.VRMode];
			if(!vrMode) { //VR mode turned off
				// The panels are reset only when neither is mid-tween, so a running slide is not
				// interrupted and the panels end wherever that slide takes them.
				if(thisPanel != null && otherPanel != null && !DOTween.IsTweening(thisPanel.transform) && !DOTween.IsTweening(otherPanel.transform)) {
					thisPanel.transform.DOLocalMove(Vector3.zero, animTime);
					otherPanel.transform.DOLocalMove(Vector3.zero, animTime);
				}
				// Hidden objects come back and dimmed ones return to white, undoing every change
				// made on hover.
				foreach(GameObject goHide in objectsToHide) {
					goHide.SetActive(true);
				}
				foreach(GameObject goDim in objectsToDim) {
					DimObject(goDim, false);
				}
				foreach(GameObject goShow in objectsToShow) {
					goShow.SetActive(true);
				}
				foreach(GameObject goLight in objectsToLight) {
					DimObject(goLight, false);
				}
			}
		}
	}
}
