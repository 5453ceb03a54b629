/*
 * Works as the inverse of MonoButton. Its Image is visible only outside VR mode, and a click
 * records a usage event and requests VR mode through the message center.
 * LocalConfig.hideVRModeButton deactivates it in Awake. Otherwise it registers for VR-mode
 * messages, and Start adds a whitelist override and sets the initial visibility.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Elbevan;
using UnityEngine.EventSystems;

namespace Elbevan.Zion
{
    public class StereoButton : MonoBehaviour, IPointerClickHandler
    {
        private void Awake()
        {
            // Deactivating here skips both the message registration and Start, so a hidden button
            // never touches the whitelist or its Image.
            if (ZionSingleton<LocalConfig>.Instance.hideVRModeButton)
            {
                gameObject.SetActive(false);
                return;
            }

            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnVRMode, OnVRMode);
        }

        private void Start()
        {
            // Added in Start, so only buttons that passed the Awake check reach the whitelist.
            ZionSingleton<ZionWhitelist>.Instance.AddWhitelistOverride(gameObject);
            Enable(!ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().GetVrMode());
        }

        private void OnDestroy()
        {
            // Registered in Awake on the message center, which outlives this button.
            if (ZionSingleton<ZionMessageCenter>.HasInstance())
                ZionSingleton<ZionMessageCenter>.Instance.RemoveMessageHandler(ZionMessageFormat.OnVRMode, OnVRMode);
        }

        public void OnPointerClick(PointerEventData data)
        {
			ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick, ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionChooseHMD);
			// Sends the HMD usage click first, then requests VR mode. The Image hides only when an
			// OnVRMode message with true arrives.
			ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.SetVRMode, ZionMessageFormat.VRMode, true);
        }

        public void OnVRMode(string messageType, Dictionary<string, object> jsonDict)
        {
            // Inverted, so VRMode true hides the button. A message without the key throws on the
            // cast.
            Enable(!(bool)jsonDict[ZionMessageFormat.VRMode]);
        }

        public void Enable(bool enable)
        {
            GetComponent<Image>().enabled = enable;
        }
    }
}
