using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using DG.Tweening;

namespace Elbevan.Zion {
	/// <summary>
	/// Expands the nav buttons when the pointer enters this object and collapses them on a button
	/// click, on gaze drift in non-positional VR, or on a null click in positional VR.
	/// </summary>
	public class GlobalNavControls : MonoBehaviour, IPointerEnterHandler {
		public List<GameObject> controls = new List<GameObject>(); //this is the collection of five control buttons in the scene
		public float collapseDistance = 18f; //maximum distance from user's center gaze at which the control buttons will collapse
		public float collapseDistanceOffset = 9f; //the above measurements are referenced from a point this many degrees up
		/// <summary>
		/// Filled in Start from the controls' local transforms, index for index with controls, so
		/// Expand can send each button back to where it was placed in the scene.
		/// </summary>
		private List<Vector3> defaultPositions = new List<Vector3>(); //this is the list of the 5 default-position positions of the 5 control buttons
		private List<Vector3> defaultRotations = new List<Vector3>(); //this is the list of the 5 default-position rotations of the 5 control buttons

		private ZionButton button;
		private bool isActive; //is the control button visible at all?
		private bool isPositionalVR; //we need to check this when deciding which Collapse() methods to do
		private WhitelistLayerId whitelistLayerId; //positional VR uses the ZionWhitelist, so we need to track the whitelist layer ID

		private void Awake() {
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnVRMode, OnVRMode);
			ZionSingleton<ZionWhitelist>.Instance.AddWhitelistOverride(gameObject);
		}
		private void Start() {
			// Default positions and rotations must be captured before Collapse(0) moves every
			// control to zero, or the recorded defaults would be the collapsed ones.
			foreach(GameObject control in controls) { //for each of the five gameobjects in the controls list
				defaultPositions.Add(control.transform.localPosition); //add the localPosition of each of the five gameobjects in the controlslist to a Vector3 list
				defaultRotations.Add(control.transform.localEulerAngles); //add the localRotations of each of the five gameobjects in the controlslist to a Vector3 list
				ZionButton ctrlButton = control.GetComponent <ZionButton>(); //grab the ZionButton of each of the five gameobjects in the controlslist
				if (ctrlButton != null) {
					ctrlButton.onPointerClickCallback += OnControlButtonClick; //add collapse to a list of methods we do when any of the five buttons in the controlslist are clicked
				}
			}
			// A time of zero snaps the buttons into the collapsed state, faded out and with
			// colliders off, on the first frame.
			Collapse(0); //Initial collapse, no animation
		}
		private void OnDestroy() {
			if (ZionSingleton<ZionMessageCenter>.HasInstance())
				ZionSingleton<ZionMessageCenter>.Instance.RemoveMessageHandler(ZionMessageFormat.OnVRMode, OnVRMode);
		}
		private void Update() {
			if (!isPositionalVR && isActive) { //in non-positional VR check how far the controls have deviated from their active position
				// Compares the gaze reticle's rotation with this object's rotation tilted by
				// collapseDistanceOffset around X; with the defaults, a gaze more than 18 degrees
				// away from a point 9 degrees off the hub collapses the buttons.
				float diff = Quaternion.Angle(ZionSingleton<ZionGaze>.Instance.gazeReticle.transform.rotation, Quaternion.Euler(transform.eulerAngles + new Vector3(collapseDistanceOffset, 0.0f, 0.0f))); //from our line of sight, how far away are the five control buttons? offset up by X degrees from the "hub" of the gaze dot
				if (diff > collapseDistance) { //if the distance from our center gaze of the five buttons is greater than collapseDistance...
					Collapse(0.5f); //...collapse animation time=X...another way to say 0.5f would be a half second
				}
			}
		}
		public void OnPointerEnter(PointerEventData data) {
			Expand(0.5f); //expand animation time = X...another way to say 0.5f would be a half second
		}
		private void OnControlButtonClick(ZionButton button) {
			Collapse(0.5f); //collapse back to base with animation time=X...another way to say 0.5f would be a half second
		}
		public void SetPositionalVRMode() {
			// Stops any fade of the top material still running so it cannot re-show the hidden
			// renderer's material state later.
			if(DOTween.IsTweening(this.GetComponent<Renderer>().material)) { //if the "top" of the five control buttons is being expanded or collapsed...
				DOTween.Kill(this.GetComponent<Renderer>().material, false); //stop the expand or collapse
			}
			this.GetComponent<Renderer>().enabled = false; //hide the "top" of the GlobalNavControls gameObject, to be optically supplanted by the five control buttons of the controlslist
			this.GetComponent<Collider>().enabled = false; //don't allow pointer tests to interact with the "top" of the GlobalNavControls gameObject
			isPositionalVR = true;
		}
		/// <summary>
		/// Safe to call repeatedly; Update calls it every frame while active only until isActive
		/// turns false at the end.
		/// </summary>
		public void Collapse(float time = 0.5f) {
			foreach(GameObject control in controls) { //for each of the five buttons in the controlslist
				// Finishing earlier tweens first keeps an unfinished expand from fighting the new
				// collapse tweens on the same transform.
				DOTween.Complete(control.transform); //if the collection of five buttons is being collapsed or expanded, kill the action in place and finish it immediately for all five buttons
				control.transform.DOLocalMove(Vector3.zero, time).SetEase(Ease.InOutCubic); //over the time in seconds indicated by "time=", animate the collapse of the control buttons to "top" of the GlobalNavControls gameObject using this easing equation
				control.transform.DOLocalRotate(Vector3.zero, time, RotateMode.Fast); //over the time in seconds indicated by "time=", animate the collapse of the control button rotations with rotation speed optimized properly to the time the animation object will take to travel
				control.GetComponent<Renderer>().material.DOFade(0, time); //over the time in seconds indicated by "time=", fade out the materials of the control buttons
				// Colliders go off at once, not at the end of the fade, so a half-faded button
				// cannot be clicked.
				control.GetComponent<Collider>().enabled = false; //don't allow pointer tests to interact with the now-hidden control buttons anymore
			}
			if(isPositionalVR) { //if we're in positional VR...
				ZionSingleton<ZionWhitelist>.Instance.ClearWhitelistLayer(whitelistLayerId); //...clear the whitelist layer...the whitelist layer is the reason you can't move to the "top" of this gameObject in positional VR
				// Removing a handler that was never added is harmless for a C# delegate, so the
				// initial Collapse(0) before any Expand is fine here.
				ZionSingleton<ZionController>.Instance.zionInputModule.onNullClick -= CollapseDelegate; //we also need to stop listening for a null click so our look position resets
			} else { //otherwise in non-positional VR
				this.GetComponent<Renderer>().material.DOFade(1, time / 2f); //over half the time we were fading out the GlobalNavControls "top" gameObject controls window behind the buttons so the scene doesn't look weird...fade it back in
				this.GetComponent<Collider>().enabled = this.GetComponent<Renderer>().enabled; //allow the gameObject to be interacted with again, as we just brought it back into view, unless OnVRMode hid it
			}
			isActive = false; //we're no longer activating controls so we don't have to check for drift
		}
		public void Expand(float time = 0.5f) {
			// Counts differ if controls were changed after Start recorded the defaults; indexing
			// would then go out of range.
			if(controls.Count != defaultPositions.Count || controls.Count != defaultRotations.Count) { //if somehow we ended up with a weird setup where different amounts of positions and rotations are specified than controls
				Logger.DebugLog("GlobalNavControls, controls count " + controls.Count + " does not match defaultPositions.Count " + defaultPositions.Count + " or defaultRotations.Count " + defaultRotations.Count); //log an error irregularity
				return; //avoid list-index-out-of-bounds errors and do nothing to prevent weirdness in the UI
			}

			List<GameObject> raycastTargets = new List<GameObject>(); //we need this additional gameobject list for positional VR to stop our raycasts at the buttons intercept, but in non-positional VR, we want the default raycast targets since there's no panel movement
			for(int i = 0; i < controls.Count; i++) { //as long as there are controls in the GlobalControl's set of control buttons...
				GameObject control = controls[i]; //preserve comprehensibility
				DOTween.Complete(control.transform); //if there's something already trying to expand or contract this control button, abort it with a vengeance so we can do this quite unexpected new animation instead!
				control.transform.DOLocalMove(defaultPositions[i], time).SetEase(Ease.InOutCubic); //over the time in seconds indicated by "time=", animate the expansion of the control buttons from "top" of the GlobalNavControls gameObject back to their default positions using this easing equation
				// Colliders are turned back on only in OnComplete, so a button cannot be clicked
				// while it is still moving into place.
				control.transform.DOLocalRotate(defaultRotations[i], time, RotateMode.Fast).OnComplete(() => { //over the time in seconds indicated by "time=", animate the expansion of the control button rotations with rotation speed optimized properly to the time the animation object will take to travel
					control.GetComponent<Collider>().enabled = true; //restore the collider only at the completion of the control button being moved into position, to prevent premature clicking
				});
				control.GetComponent<Renderer>().material.DOFade(1, time); //over the time in seconds indicated by "time=", fade control buttons back in to normal
				raycastTargets.Add(control); //while we were iterating all the control buttons, might as well create a whitelist mask of them so we can stop the raycasts at their colliders in positional VR
			}
			if(isPositionalVR) { //if we're in positional VR
				// The layer id is kept so Collapse can clear the same layer; expanding again
				// while expanded first clears the earlier layer and handler, so one Collapse
				// undoes both.
				if(isActive) {
					ZionSingleton<ZionWhitelist>.Instance.ClearWhitelistLayer(whitelistLayerId);
					ZionSingleton<ZionController>.Instance.zionInputModule.onNullClick -= CollapseDelegate;
				}
				whitelistLayerId = ZionSingleton<ZionWhitelist>.Instance.AddWhitelistLayer(raycastTargets, true); //remember the whitelist layer so we can remove it later...the whitelist layer is the reason you can't move to the "top" of this gameObject in positional VR
				ZionSingleton<ZionController>.Instance.zionInputModule.onNullClick += CollapseDelegate; //if the player moves their gaze off all clickables, we also want to start matching our look direction to theirs again
			} else { //otherwise in non-positional VR
				this.GetComponent<Renderer>().material.DOFade(0, time / 2f); //over half the time we were fading in the control buttons, fade out the GlobalNavControls "top" gameObject controls window behind the buttons so the scene doesn't look weird
				this.GetComponent<Collider>().enabled = false; //while our nav panel is out, don't allow spurious clicks on the GlobalNavControls "top" gameObject controls window
			}
			isActive = true; //we're actively showing the control buttons so we have to check for drift
		}
		private void CollapseDelegate() { //bit of a hack for a callback because our one Collapse() function overload can't quite do triple-duty
			Collapse(0.5f); //this whole mess happens in positional VR when the look direction wanders so far away the buttons would be behind you or something and they'd be unclickable, so using a null click version in positional VR yanks the buttons "back" to your line-of-sight, mitigating this bizarre condition...
							//..."when in doubt about whether user intent is still there, back everything back off to 'the middle'"
		}
		public void OnVRMode(string messageType, Dictionary<string, object> jsonDict) {
			bool vrMode = (bool) jsonDict[ZionMessageFormat.VRMode]; //current VR status (true for stereo VR, false for mono VR)
			// Only stereo, non-positional VR shows the top object; in mono or positional VR it
			// stays hidden and unclickable.
			this.GetComponent<Renderer>().enabled = (vrMode && !isPositionalVR); //hide the top, as it can show behind the nav buttons when in Daydream, cardboard, or positional VR
			this.GetComponent<Collider>().enabled = (vrMode && !isPositionalVR); //disable input for the top gameobject
		}
	}
}
