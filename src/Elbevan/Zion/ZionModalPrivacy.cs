/*
 * Opens the privacy-policy dialog at the lobby's vertical offset. It keeps the caller's OK and
 * cancel delegates in fields, and the dialog callbacks call them only when they are not null.
 */
using UnityEngine;

namespace Elbevan.Zion
{
    using OnOkDelegate = ZionModalDialog.OnOk;
    using OnCancelDelegate = ZionModalDialog.OnCancel;

    public class ZionModalPrivacy : ZionModalDialog
    {
        public LocalizableText headerText;
        public LocalizableText bodyText;
        public LocalizableText okText;
        public LocalizableText cancelText;

        private OnOkDelegate onOkDelegate = null;
        private OnCancelDelegate onCancelDelegate = null;
        public void ShowPrivacyPolicy(OnOk onOk, OnCancel onCancel)
        {
            this.onOkDelegate = onOk;
            this.onCancelDelegate = onCancel;

            // in lobby don't follow the eye
            Vector3 pos = new Vector3(transform.position.x, ZionSingleton<ZionLobbyManager>.Instance.verticalOffset, transform.position.z);
            transform.position = pos;
            ShowDialog(null, () => {
                if (onOkDelegate != null)
                    onOkDelegate();
                
            }, () => {
                if (onCancelDelegate != null)
                    onCancelDelegate();
            }, true);
            // Set after ShowDialog, so it replaces any rotation applied while opening the dialog.
            this.transform.localRotation = Quaternion.identity;

            // Outside VR mode the device yaw offset is set absolutely to zero, as ZionModalPreview
            // also does.
            if (!ZionSingleton<ZionController>.Instance.vrmode) {
                ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().SetYawOffsetAbsolute (0f);
            }

            ZionSingleton<ZionUpdateUI>.Instance.UpdatePixelsPerUnit (transform);
        }
    }
}
