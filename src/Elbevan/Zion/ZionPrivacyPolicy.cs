/*
 * Turns its object's ZionButton into a privacy-policy entry. A click hides this object and opens
 * the lobby's privacy dialog. The dialog's OK opens the server's /privacy/ page, and both outcomes
 * show the object again.
 */
using UnityEngine;

namespace Elbevan.Zion
{
    using OnOkDelegate = ZionModalDialog.OnOk;
    using OnCancelDelegate = ZionModalDialog.OnCancel;

    public class ZionPrivacyPolicy : MonoBehaviour
    {
        private ZionButton button;
        private string privacyPolicyUrl;

        void Start()
        {
            // The url is built once at Start from the message center's server value.
            privacyPolicyUrl = ZionSingleton<ZionMessageCenter>.Instance.zionServer + "/privacy/";
            button = GetComponent<ZionButton>();
            button.gazeTimeoutOverride = 1.5f;
            button.onPointerClickCallback += OnPrivacyButtonClick;
        }

        public void OnPrivacyButtonClick(ZionButton button)
        {
            ZionSingleton<ZionLobbyManager>.Instance.ShowPrivacyPolicy (
// go to privacy policy
                () => {
                    Application.OpenURL (privacyPolicyUrl);
                    gameObject.SetActive (true);
                }, 
// back to VR mode
                () => {
                    gameObject.SetActive (true);
                }
            );
            gameObject.SetActive (false);
        }
    }
}
