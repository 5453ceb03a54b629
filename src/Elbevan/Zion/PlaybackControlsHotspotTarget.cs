/*
 * Makes its ZionButton open the theater's video UI. Start sets the button's gaze timeout override
 * and subscribes the click callback; each click logs usage events and then asks the theater
 * manager to show the controls.
 */
using UnityEngine;

namespace Elbevan.Zion
{
    public class PlaybackControlsHotspotTarget : MonoBehaviour
    {
        private ZionButton button;

        void Start()
        {
            button = GetComponent<ZionButton>();
            button.gazeTimeoutOverride = 0.75f;
            button.onPointerClickCallback += TargetOnClick;
        }

        public void TargetOnClick(ZionButton button)
        {
            // Two click events are sent per activation: one for the hotspot and one for activating
            // the playback UI.
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick, 
                                                                                ZionMessageFormat.UsageAction, 
                                                                                ZionMessageFormat.UsageActionPlaybackHotspot);

            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick, 
                                                                                ZionMessageFormat.UsageAction, 
                                                                                ZionMessageFormat.UsageActionPlaybackUIActivate);

            
            ZionSingleton<ZionTheaterManager>.Instance.ShowVideoUI();
        }
    }
}
