/*
 * Handles priority taps by logging a usage event and opening the current device's viewer settings
 * dialog. It registers for VR-mode messages in Awake. It passes the mode from Start and from each
 * message to Enable, which sets the enabled state of the Image on this GameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Elbevan;

namespace Elbevan.Zion
{
    public class ViewerSettingsButton : MonoBehaviour, IZionPriorityTapHandler
    {
        // Use this for initialization
        private void Awake()
        {
            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnVRMode, OnVRMode);
        }

        // Use this for initialization
        private void Start()
        {
            Enable(ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().GetVrMode());
        }

        public void OnPriorityTap(PointerEventData eventData)
        {
            Logger.DebugLog("calling ViewerSettingsButton::OnPriorityTap");
			ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick, ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionHMDSetup);
			// The usage event goes out before the dialog call, so it is recorded even if that call
			// throws.
			ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().ShowSettingsDialog();
        }

        public void OnVRMode(string messageType, Dictionary<string, object> jsonDict)
        {
            // Casts the VRMode entry directly, so a message without it throws.
            Enable((bool)jsonDict[ZionMessageFormat.VRMode]);
        }

        public void Enable(bool enable)
        {
            enable = false;
            GetComponent<Image>().enabled = enable;
        }
    }
}
