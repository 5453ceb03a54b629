/*
 * Shows a button only when the local config reports sideload content and the home nav link is
 * enabled. Otherwise the button deactivates itself during Start and its parent arc is refreshed.
 * When shown, it hooks its click callback, and each click sends a ShowSideloadWorld message with a
 * "web" launch referrer.
 */
using UnityEngine;

namespace Elbevan.Zion
{
    public class ShowSideloadWorldButton : MonoBehaviour
    {
        ArcLayout parentArc;
        ZionButton button;

        public ShowSideloadWorldButton()
        {

        }

        void Start()
        {
            parentArc = transform.parent.GetComponent<ArcLayout>();
            if (!ZionSingleton<LocalConfig>.Instance.hasSideLoadContent || !ZionSingleton<LocalConfig>.Instance.showHomeNavLink)
            {
                gameObject.SetActive(false);

                // The arc refresh runs only when the parent has an ArcLayout; without one, the
                // hidden button is just left inactive.
                if (parentArc != null)
                {
                    parentArc.CollectImmediateChildren(false, true);
                    parentArc.UpdatePositions();
                }
                return;
            }


            button = GetComponent<ZionButton>();
            button.gazeTimeoutOverride = 3.0f;
            button.onPointerClickCallback += TargetOnClick;
        }

        public void TargetOnClick(ZionButton button)
        {
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.ShowSideloadWorld, new object[]
            {
                    ZionMessageFormat.LaunchReferrer,
                    "web"
            });
        }
    }
}
