/*
 * Shows the mono-mode button only while the device is in VR mode. On tap it records a usage click
 * and asks the message center to leave VR mode. LocalConfig.hideVRModeButton deactivates it in
 * Awake before it registers for VR-mode messages. Otherwise Start sets the initial visibility and
 * each OnVRMode message updates it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Elbevan;

namespace Elbevan.Zion
{
    public class MonoButton : MonoBehaviour, IZionPriorityTapHandler
    {
        private void Awake()
        {
            // A GameObject deactivated in Awake never receives Start, so Enable is not called for
            // a hidden button.
            if (ZionSingleton<LocalConfig>.Instance.hideVRModeButton)
            {
                gameObject.SetActive(false);
                return;
            }
            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnVRMode, OnVRMode);
        }

        private void Start()
        {
            Enable(ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().GetVrMode());
        }

        private void OnDestroy()
        {
            // Registered in Awake on the message center, which outlives this button.
            if (ZionSingleton<ZionMessageCenter>.HasInstance())
                ZionSingleton<ZionMessageCenter>.Instance.RemoveMessageHandler(ZionMessageFormat.OnVRMode, OnVRMode);
        }

        public void OnPriorityTap(PointerEventData eventData)
        {
			ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick, ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionChooseMono);
            // This only sends the request after the usage click. The Image is updated by OnVRMode,
            // not here.
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.SetVRMode, ZionMessageFormat.VRMode, false);
        }

        public void OnVRMode(string messageType, Dictionary<string, object> jsonDict)
        {
            Enable((bool)jsonDict[ZionMessageFormat.VRMode]);
        }

        public void Enable(bool enable)
        {
            // Only the Image is toggled, so the GameObject stays active and keeps receiving taps
            // and messages.
            GetComponent<Image>().enabled = enable;
        }
    }
}
