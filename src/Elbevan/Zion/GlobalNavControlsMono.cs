/*
 * Owns the slide-out global navigation panel and the two graphics that open it (globalNavTarget)
 * or stand in during a theater (globalNavBack). Clicking this object toggles the panel with a
 * DOTween slide along x, and GlobalNavButtonMono collapses it after each nav button click. The
 * controls are shown only in Debug builds outside VR mode. Start and each VR-mode message pass
 * that decision to Enable, which picks the theater or non-theater layout from ZionTheaterManager.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Elbevan.Zion
{
    public class GlobalNavControlsMono : MonoBehaviour, IPointerClickHandler, IPointerExitHandler, IPointerEnterHandler
    {
        public Image globalNavControlsPanel;
        public Image globalNavTarget;
        public Image globalNavBack;

        /// <summary>
        /// Set as soon as a slide starts, not when it finishes, so a click mid-slide reverses the
        /// direction.
        /// </summary>
        private bool panelOpen;

        private void Awake()
        {
            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnVRMode, OnVRMode);
        }

        // Use this for initialization
        private void Start()
        {
            ZionSingleton<ZionWhitelist>.Instance.AddWhitelistOverride(gameObject);

            // Non-Debug builds start with both graphics hidden and the panel collapsed.
            if (ZionSingleton<Logger>.Instance.buildlevel == Logger.BuildLevel.Debug)
            {
                Enable(!ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().GetVrMode());
            }
            else
            {
                Enable(false);
            }
        }

        public void OnPointerClick(PointerEventData data)
        {
            if (panelOpen)
            {
                CollapseControls();
            }
            else
            {
                ExpandControls();
            }

            // GetComponent<Image> runs on each pointer event, so this GameObject needs an Image or
            // these handlers throw.
            GetComponent<Image>().color = Color.white;
        }

        public void OnPointerEnter(PointerEventData data)
        {
            GetComponent<Image>().color = Color.grey;
        }

        public void OnPointerExit(PointerEventData data)
        {
            GetComponent<Image>().color = Color.white;
        }

        public void ExpandControls()
        {
            // Tweens the panel's world x to 0 over 0.25 s with an ease-out, which is the open
            // position.
            globalNavControlsPanel.rectTransform.DOMoveX(0, 0.25f).SetEase(Ease.OutExpo);
            panelOpen = true;
        }

        public void CollapseControls()
        {
            // The collapsed target is one and a half panel widths left of 0. For example, a
            // 200-wide panel slides to x = -300.
            float panelWidth = globalNavControlsPanel.rectTransform.rect.width;
            globalNavControlsPanel.rectTransform.DOMoveX((-panelWidth * 1.5f), 0.25f).SetEase(Ease.OutExpo);
            panelOpen = false;
        }

        public void EnterTheater()
        {
            // Uses the same Debug and non-VR gate as Start, so in other builds the graphics are
            // left as they are.
            if (ZionSingleton<Logger>.Instance.buildlevel == Logger.BuildLevel.Debug && !ZionSingleton<ZionController>.Instance.vrmode)
            {
                CollapseControls();
                // During a theater the open target is hidden and only the back graphic remains.
                globalNavTarget.enabled = false;
                globalNavBack.enabled = true;
            }
        }

        public void ExitTheater()
        {
            if (ZionSingleton<Logger>.Instance.buildlevel == Logger.BuildLevel.Debug && !ZionSingleton<ZionController>.Instance.vrmode)
            {
                globalNavTarget.enabled = true;
                globalNavBack.enabled = false;
            }
        }

        public void OnVRMode(string messageType, Dictionary<string, object> jsonDict)
        {
            // Cast directly, so a message without a VRMode entry throws instead of defaulting.
            bool vrMode = (bool)jsonDict[ZionMessageFormat.VRMode];
            if (ZionSingleton<Logger>.Instance.buildlevel == Logger.BuildLevel.Debug)
            {
                Enable(!vrMode);
            }
            else
            {
                Enable(false);
            }
        }

        public void Enable(bool enable)
        {
            if (enable)
            {
                // Enabling picks the layout from whether a theater is playing right now. Later
                // theater changes take effect only when EnterTheater or ExitTheater is called.
                if (ZionSingleton<ZionTheaterManager>.Instance.IsPlaying())
                    EnterTheater();
                else
                    ExitTheater();
            }
            else
            {
                globalNavTarget.enabled = false;
                globalNavBack.enabled = false;
                CollapseControls();
            }
        }
    }
}
