/*
 * Shows the welcome modal. On Start it finds a video sphere if none is assigned, clears the lobby
 * texture, starts downloading the welcome background and recenters the device. Once the image is
 * fetched, the lobby image texture is prepared through a plugin render event. ReadyToContinue
 * later shows the enter button with hover textures and opens the dialog.
 */
using UnityEngine;

namespace Elbevan.Zion
{
    using OnOkDelegate = ZionModalDialog.OnOk;
    using OnCancelDelegate = ZionModalDialog.OnCancel;

    public class ZionModalWelcome : ZionModalDialog
    {
        [Header("Welcome Modal")]
        public GameObject spinner;
        public string welcomeBackgroundUrl;
        public Texture enterOff;
        public Texture enterActive;
        public ZionVideoSphere videoSphere;

        private bool backgroundIsLoaded = false;
        private OnOkDelegate onOk;
        private OnCancelDelegate onCancel;

        public bool BackgroundIsLoaded { get { return backgroundIsLoaded; } }

        void Start()
        {
            if (videoSphere == null)
            {
                videoSphere = GameObject.FindObjectOfType<ZionVideoSphere>();
            }

            ZionSingleton<ZionLobbyManager>.Instance.ClearLobbyTexture();
            okButton.gazeTimeoutOverride = 1.2f;

            if (welcomeBackgroundUrl != null)
            {
                ZionSingleton<ZionDownloadManager>.Instance.DownloadImageAndLoadTexture(welcomeBackgroundUrl, OnTextureLoadReady);
            }
            if (enterOff != null) {
                okButton.GetComponent<Renderer> ().material.mainTexture = enterOff;
            }

            ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Recenter();
        }

        private void OnTextureReady (string url, Texture2D backgroundImage)
        {
            Logger.DebugLog("Welcome background texture ready! Displaying on video sphere. " + url);
            backgroundIsLoaded = true;
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.DoneLoadingLobby);
            ZionSingleton<ZionLobbyManager>.Instance.SetLobbyTexture(url, backgroundImage, true);
        }

        private void OnTextureLoadReady (string url, int textureFlag, int imageWidth, int imageHeight)
        {
            Logger.DebugLog("Welcome background texture fetched! Load it and display on video sphere. " + url);
            // The flag is set and DoneLoadingLobby is sent as soon as the image is fetched, before
            // the render event that prepares the texture is issued.
            backgroundIsLoaded = true;
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.DoneLoadingLobby);
            ZionSingleton<ZionLobbyManager>.Instance.PrepareLobbyImageTexture(textureFlag, imageWidth, imageHeight);

            // The plugin prepares the texture on the render thread, using the event ZionMedia maps
            // to ZionRender's image event.
            ZionMedia.IssuePluginEvent((int)ZionMedia.PluginAPI.PrepareImageTexture);
        }

        public void OnDisable()
        {
            // Any deactivation destroys this object, so a disabled welcome modal is never reused.
            GameObject.Destroy(gameObject);
        }

        private void OnContinueEnter(ZionButton zionButton)
        {
            // The hover textures are swapped only when they were assigned.
            if (enterActive != null) {
                okButton.GetComponent<Renderer> ().material.mainTexture = enterActive;
            }
        }

        private void OnContinueExit(ZionButton zionButton)
        {
            if (enterOff != null) {
                okButton.GetComponent<Renderer> ().material.mainTexture = enterOff;
            }
        }

        public void ReadyToContinue(OnOkDelegate onOk, OnCancelDelegate onCancel)
        {
            this.onOk = onOk;
            this.onCancel = onCancel;

            okButton.gameObject.SetActive(true);
            okButton.onPointerEnterCallback = OnContinueEnter;
            okButton.onPointerExitCallback = OnContinueExit;
            // Both callbacks hide the dialog, then call the stored delegate without a null check,
            // so ReadyToContinue needs non-null delegates.
            ShowDialog(null, () => {
                HideDialog();
                this.onOk();
            }, () => {
                HideDialog();
                this.onCancel();
            }, true);
        }
    }
}
