/*
 * Listens for clicks on a set of buttons and unlocks the debug UI once they are clicked in the
 * order given by secretSequence, whose entries are indices into buttons.
 */
using UnityEngine;

namespace Elbevan.Zion {
	public class SecretButtonsTarget : MonoBehaviour {

	    public ZionButton[] buttons;
		public int[] secretSequence;
		public GameObject debugUi;
		public GameObject debugButton;

		private int currentSequencePosition = 0;

	    void Start() {
		    foreach(ZionButton button in buttons) {
			    button.onPointerClickCallback += TargetOnClick;
	    	}
	    }

	    public void TargetOnClick(ZionButton button) {
			for(int i = 0; i < buttons.Length; i++) {
				if(button == buttons[i]) {
					ZionSingleton<ZionGaze>.Instance.FlashReticleDebug();
					// A wrong button resets progress even when it is the sequence's first entry;
					// for example, with sequence {0,1} the clicks 0,0,1 do not unlock, and 0,1
					// must follow.
					if(i == secretSequence[currentSequencePosition]) {
						currentSequencePosition++;
						if(currentSequencePosition == secretSequence.Length) {
							ActivateDebugMenu();
							// Progress restarts after unlocking, so the sequence can be entered
							// again.
							currentSequencePosition = 0;
						}
					}
					else {
						currentSequencePosition = 0;
					}
				}
			}
	    }

		public void ActivateDebugMenu() {
			Logger.DebugLog("Secret debug UI unlocked");
			ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick, ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionDebugMenuUnlock);

			if(debugUi != null)
		    	debugUi.SetActive(true);
			if(debugButton != null)
		    	debugButton.SetActive(true);
			ZionSingleton<ZionController>.Instance.DebugMode = true;
		}
	}
}
