/*
 * Modal loading dialog for a video. ShowLoading activates it with a title and thumbnail, starts
 * the gaze loading indicator and wires a cancel action. Message-center handlers registered in
 * Awake show, update and hide a percent label as the player reports loading. The handlers are
 * removed in OnDestroy, and HideDialog also stops the gaze indicator before the base dialog hides.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Elbevan.Zion
{
    public class ZionModalVideoLoading : ZionModalDialog
    {
        public GameObject thumb;
        public Text titleText;
        public Text percentText;
        public GameObject spinner;

        public int textureWidth = 512;
        public int textureHeight = 320;

        private void Awake()
        {
            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnLoading, UpdateLoadingPercent);
            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnPlayerStartLoading, ShowPercent);
            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnPlayerEndLoading, HidePercent);
        }

        private void OnDestroy()
        {
            // Cleanup is skipped when no message center instance exists, so Instance is not
            // touched in that case.
            if (ZionSingleton<ZionMessageCenter>.HasInstance())
            {
                ZionSingleton<ZionMessageCenter>.Instance.RemoveMessageHandler(ZionMessageFormat.OnLoading, UpdateLoadingPercent);
                ZionSingleton<ZionMessageCenter>.Instance.RemoveMessageHandler(ZionMessageFormat.OnPlayerStartLoading, ShowPercent);
                ZionSingleton<ZionMessageCenter>.Instance.RemoveMessageHandler(ZionMessageFormat.OnPlayerEndLoading, HidePercent);
            }
        }

        public void ShowLoading(string title, Texture thumbTex, GameObject positionTo, OnCancel onCancel)
        {

            localTransform.gameObject.SetActive(true);

            SetLoadingScreen(title, thumbTex);
            // The percent text is cleared so a previous video's value does not show before the
            // first OnLoading message arrives.
            if(percentText != null){ percentText.text = string.Empty; }

            // Outside VR mode, the current device's rotation is clamped while the dialog shows.
            if (!ZionSingleton<ZionController>.Instance.vrmode)
            {
                ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().ClampRotation = true;
            }

            // Cancel callback: logs a usage cancel event, runs the caller's onCancel, then stops
            // the gaze indicator and deactivates the dialog itself.
            ShowDialog(positionTo, null, () => {

                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick, 
                                                                                    ZionMessageFormat.UsageAction, 
                                                                                    ZionMessageFormat.UsageActionCancel);


                onCancel();

                ZionSingleton<ZionGaze>.Instance.ShowLoading(false, false);
                localTransform.gameObject.SetActive(false);

            }, true);

            // The gaze indicator restarts at 0 percent for each load.
            ZionSingleton<ZionGaze>.Instance.ShowLoading(true, true);
            ZionSingleton<ZionGaze>.Instance.UpdateProgressPercent(0);

            ZionSingleton<ZionUpdateUI>.Instance.UpdatePixelsPerUnit(transform);

        }

        public void HideDialog()
        {
            ZionSingleton<ZionGaze>.Instance.ShowLoading(false, false);
            base.HideDialog();
        }

        public void SetLoadingScreen(string title, Texture thumbTex)
        {
            if (titleText != null)
            {
                titleText.text = title;
            }

            // A null thumbnail keeps whatever texture the thumb material already had.
            if (thumbTex != null)
            {
                thumb.GetComponent<Renderer>().material.mainTexture = thumbTex;
            }

        }

        public void OnTextureReady(string url, Texture2D tex)
        {
            // Swap in the thumb

            Texture mipped = tex.GenerateMipmap();
            // Replaces the thumbnail with the result of GenerateMipmap on the delivered texture.
            thumb.GetComponent<Renderer>().material.mainTexture = mipped;
        }

        private void ShowPercent(string messageType, Dictionary<string, object> jsonDict)
        {
            Logger.DebugLog("ZionModalVideoLoading: ShowPercent");
            if (percentText != null)
            {
                percentText.gameObject.SetActive(true);
            }
        }

        private void UpdateLoadingPercent(string messageType, Dictionary<string, object> jsonDict)
        {
            if (percentText != null)
            {
                // Reads the percent from the message's OnLoadingPercent entry. The format "{0:0}%"
                // rounds to a whole number, so 42.6 becomes "43%".
                float percent = DataHelpers.getFloatFromObject(jsonDict, ZionMessageFormat.OnLoadingPercent);
                
                percentText.text = string.Format("{0:0}%", percent);
            }            
        }

        private void HidePercent(string messageType, Dictionary<string, object> jsonDict)
        {
            Logger.DebugLog("ZionModalVideoLoading: HidePercent");
            if (percentText != null)
            {
                // Only the label is hidden; its text remains until the next ShowLoading or
                // OnLoading.
                percentText.gameObject.SetActive(false);
            }
        }
    }
}
