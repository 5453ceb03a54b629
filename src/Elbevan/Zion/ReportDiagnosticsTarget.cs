/*
 * Makes the attached button send a diagnostic-info message through the message center each time it
 * is clicked.
 */
using UnityEngine;

namespace Elbevan.Zion
{
    public class ReportDiagnosticsTarget : MonoBehaviour {

        private ZionButton button;

        void Start () {
            // The ZionButton must sit on the same GameObject, since the next lines use it
            // unchecked.
            button = GetComponent<ZionButton>();
            button.gazeTimeoutOverride = 3;
            button.onPointerClickCallback += TargetOnClick;
        }

        public void TargetOnClick(ZionButton button) {
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.SendDiagnosticInfo);
        }
    }
}
