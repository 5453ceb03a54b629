using UnityEngine;
using UnityEngine.UI;

namespace Elbevan.Zion
{
    public class ZionFPSDisplay : MonoBehaviour
    {
        private Text mText;

        private void Start()
        {
            mText = GetComponent<Text>();
            mText.text = string.Empty;

            // The handler captures mText and is never removed, so it keeps its place in the
            // FPSChanged list after this component goes away.
            ZionSingleton<ZionController>.Instance.FPSChanged += (float fps) =>
            {
                // One decimal place, for example 59.94 shows as "FPS: 59.9".
                mText.text = string.Format("FPS: {0:F1}", fps);
            };
        }
    }
}
