// The lobby part of the Zion scene: ZionLobbyManager with its gallery, dialogs and the pooled
// templates the lobby layout asks for by name. Minimal version: what start-up and entering the
// home lobby read; the gallery's layout templates (ArcLayoutWidgetGroup, ZionScrollGrid,
// ZionContainerGrid, thumbnails...), gallery scroll, nav, preview and modals are for the lobby job.
using Elbevan.Zion;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void BuildLobby(GameObject zionRoot)
    {
        var lm = Add<ZionLobbyManager>("Lobby", zionRoot.transform);
        var lt = lm.transform;
        lm.videoSphere = Object.FindObjectOfType<ZionVideoSphere>();
        lm.blackTexture = new Texture2D(2, 2);
        lm.canvas = UICanvas("LobbyCanvas", lt);
        lm.galleryObject = Go("Gallery", lt, typeof(WidgetRoot));
        lm.galleryScroll = Add<GalleryScroll>("GalleryScroll", lt);
        lm.galleryScroll.gameObject.SetActive(false);

        var privacy = Add<ZionModalPrivacy>("PrivacyDialog", lt);
        privacy.headerText = UIText<LocalizableText>("Header", privacy.transform);
        privacy.bodyText = UIText<LocalizableText>("Body", privacy.transform);
        privacy.okButton = ZButton("AcceptButton", privacy.transform, null);
        privacy.okText = UIText<LocalizableText>("Text", privacy.okButton.transform);
        privacy.cancelButton = ZButton("DeclineButton", privacy.transform, null);
        privacy.cancelText = UIText<LocalizableText>("Text", privacy.cancelButton.transform);
        privacy.gameObject.SetActive(false);
        lm.privacyDialog = privacy;
        lm.privacyButton = ZButton("PrivacyButton", lt, "Privacy").gameObject.At(1.5f, -2f, 4f).Inactive();
        // Start reads its label before showing it, so it is active in the scene.
        lm.resetOrientation = ZButton("ResetOrientation", lt, "").gameObject.At(-1.5f, -2f, 4f);
        lm.secretButtons = Go("SecretButtons", lt);

        var preview = Add<ZionModalPreview>("PreviewDialog", lt);
        preview.gameObject.SetActive(false);
        lm.previewDialogScript = preview;
    }
}
