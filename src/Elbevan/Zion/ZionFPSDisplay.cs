/*
 * Writes the frame rate from ZionController's FPSChanged event into the Text on this GameObject.
 * It subscribes in Start and unsubscribes in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Elbevan.Zion
{
    public class ZionFPSDisplay : MonoBehaviour
    {
        private Text mText;
        private ZionController.OnFPSChanged mFPSChanged;

        private void Start()
        {
            mText = GetComponent<Text>();
            mText.text = string.Empty;

            // The handler captures mText, so it is kept to be removed in OnDestroy.
            ZionSingleton<ZionController>.Instance.FPSChanged += mFPSChanged = (float fps) =>
            {
                // F1 keeps one decimal, so 59.94 becomes "FPS: 59.9".
                mText.text = string.Format("FPS: {0:F1}", fps);
            };
        }

        private void OnDestroy()
        {
            if (ZionSingleton<ZionController>.HasInstance())
                ZionSingleton<ZionController>.Instance.FPSChanged -= mFPSChanged;
        }
    }
}
