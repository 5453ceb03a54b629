/*
 * Cycles a frame-rate mode from auto to never-drop to always-drop and back to auto on each click,
 * applies the new setting to the controller, broadcasts the mode and shows a matching status
 * message.
 */
using UnityEngine;

namespace Elbevan.Zion {
	public class ToggleFramerateTarget : MonoBehaviour {

	    private ZionButton button;
		/// <summary>
		/// Set to auto in Start; it holds the setting that the next click moves away from.
		/// </summary>
		private string mode;

	    void Start () {
			mode = ZionMessageFormat.ToggleFramerateModeAuto;
	        button = GetComponent<ZionButton>();
	        button.gazeTimeoutOverride = 3;
	        button.onPointerClickCallback += TargetOnClick;
	    }

	    public void TargetOnClick(ZionButton button) {
			// The auto message is the default, which also covers a mode matching none of the
			// branches; in that case mode is left unchanged but is still broadcast.
			ZionStatusManager.ZionDebugMessageId messageId = ZionStatusManager.ZionDebugMessageId.debug_framerate_auto;
			if(mode == ZionMessageFormat.ToggleFramerateModeAuto) {
				mode = ZionMessageFormat.ToggleFramerateModeNeverDrop;
				messageId = ZionStatusManager.ZionDebugMessageId.debug_framerate_never;
				ZionSingleton<ZionController>.Instance.SetNoFrameDropping();
			}
			else if(mode == ZionMessageFormat.ToggleFramerateModeNeverDrop) {
				mode = ZionMessageFormat.ToggleFramerateModeAlwaysDrop;
				messageId = ZionStatusManager.ZionDebugMessageId.debug_framerate_always;
				ZionSingleton<ZionController>.Instance.SetAlwaysFrameDropping();
			}
			else if(mode == ZionMessageFormat.ToggleFramerateModeAlwaysDrop) {
				mode = ZionMessageFormat.ToggleFramerateModeAuto;
				messageId = ZionStatusManager.ZionDebugMessageId.debug_framerate_auto;
				ZionSingleton<ZionController>.Instance.SetAutoFrameDropping();
			}
	        // This is sent after the branches so that listeners receive the newly chosen mode.
	        ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.SetToggleFramerateMode, ZionMessageFormat.ToggleFramerateMode, mode);
			ZionSingleton<ZionStatusManager>.Instance.ShowStatus(messageId);
	    }
	}
}
