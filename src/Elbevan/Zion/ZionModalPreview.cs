/*
 * Shows a modal preview of a title in the lobby. ShowPreview fills the text, duration and tag
 * widgets, places the panel toward the object it was opened from, and downloads a thumbnail sized
 * to its apparent width. It then opens the dialog with OK and cancel callbacks. While the preview
 * is open it follows device recenter events, and each exit path here unsubscribes. The next
 * playlist item is fetched through playlistItemReceiver; once it arrives in
 * OnRenderableObjectReady, OnPlayNextClick can hand over to that title.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace Elbevan.Zion
{
    public class ZionModalPreview : ZionModalDialog, RenderableObjectReceiver
    {
        public int textureWidth = 512;
        public int textureHeight = 320;
        public ZionScrollingTextbox titleText;
        public Text nextTitleText;
        public Text description;
        public Text duration;
        public GameObject thumb;
        public GameObject nextThumb;
        public ZionButton nextPlay;
        public TagIcons tagIcons;
        public TagBadges tagBadges;
        public Texture defaultTexture;
        public bool useFixedHeight = false;
        public float fixedHeight;
        public GameObject selectedGameobject;
        public GameObject relatedGameobject;

        /// <summary>
        /// Created in the constructor with this object as its receiver.
        /// </summary>
        private ZionPlaylistItemReceiver playlistItemReceiver;
        private GameObject attachToObject;
        /// <summary>
        /// Stays null until a next title has arrived, and OnPlayNextClick does nothing before then.
        /// </summary>
        private RenderableObject.Title nextTitleObj;
        private OnOk onOkDelegate;
        private OnCancel onCancelDelegate;
        /// <summary>
        /// Kept as one delegate instance, so each -= removes the same handler ShowPreview added.
        /// </summary>
        private ZionDeviceInterface.RecenterHandler recenterHandler;

        public ZionModalPreview() : base()
        {
            playlistItemReceiver = new ZionPlaylistItemReceiver (this);
            recenterHandler = new ZionDeviceInterface.RecenterHandler (RecenterHandler);
        }

        void Start()
        {
        }

        /// <summary>
        /// Puts the panel back 2.4 units straight ahead of its parent, the spot ShowPreview uses
        /// when there is no attach object.
        /// </summary>
        void RecenterHandler(ZionDeviceInterface sender) {
            transform.localPosition = new Vector3(0f, 0f, 2.4f);
            transform.localRotation = Quaternion.identity;
        }

        public void ShowPreview(RenderableObject.Title titleObj, GameObject gameObjectAttachTo, float fade, OnOk onOk, OnCancel onCancel, MarkupVersion markupVersion, Dictionary<string, object> worldStyle)
        {
            ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice ().recenterHandler += recenterHandler;
            attachToObject = gameObjectAttachTo;

            onOkDelegate = onOk;
            onCancelDelegate = onCancel;

            // The thumbnails are reset first, so a previous preview's image is not shown while the
            // new one downloads.
            if (defaultTexture != null) {
                thumb.GetComponent<Renderer>().material.mainTexture = defaultTexture;
                if (nextThumb != null) {
                    nextThumb.GetComponent<Renderer>().material.mainTexture = defaultTexture;
                }
                ZionSingleton<ZionLobbyManager>.Instance.UnloadUnusedAssets ();
            }

            // Play-next is wired only when all three next-item widgets exist.
            if (nextPlay != null && nextThumb != null && nextTitleText != null) {
                nextPlay.onPointerClickCallback = OnPlayNextClick;
            }

            titleText.text = titleObj.title;
            description.text = titleObj.description;
            duration.text = string.Empty;
            if (!float.IsNaN (titleObj.duration)) {
                // Rounded to whole seconds and shown as minutes:seconds, so 125.6 becomes 126 and
                // shows as "02:06". 6000 seconds shows as "100:00", and a NaN duration leaves the
                // text empty.
                float totalSec = (float)Math.Round (titleObj.duration);
                duration.text = ((int)totalSec / 60).ToString ("00") + ":" + ((int)totalSec % 60).ToString ("00");
            }
            RenderableObject.PlaylistItem playlistItem = titleObj.getNextPlaylistItem ();

            if (selectedGameobject != null && relatedGameobject != null) {
                // An empty url means there is no next item, so the related panel is hidden and the
                // selected object's collider stops taking pointer hits. Otherwise the item is
                // fetched and its result arrives in OnRenderableObjectReady.
                if (playlistItem.url == string.Empty) {
                    relatedGameobject.SetActive (false);
                    selectedGameobject.GetComponent<Collider> ().enabled = false;
                } else {
                    relatedGameobject.SetActive (true);
                    selectedGameobject.GetComponent<Collider> ().enabled = true;
                    playlistItemReceiver.FetchPlaylistItem (playlistItem, true);
                }
            }

            // in lobby don't follow the eye
            Vector3 pos = new Vector3(transform.position.x, ZionSingleton<ZionLobbyManager>.Instance.verticalOffset, transform.position.z);
            transform.position = pos;

            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams (ZionMessageFormat.UsageEventPreviewEnter,
                new object[] {
                    ZionMessageFormat.UsageInfoItemID, titleObj.title,
                    ZionMessageFormat.UsageInfoVideoID, titleObj.titleId
                }
            );

            // Both callbacks read onOkDelegate and onCancelDelegate when they run, not when
            // registered. If OnPlayNextClick has already cleared them, only the exit usage event
            // is sent. Only cancel also sends NavBack.
            ShowDialog(null, () => {
                ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().recenterHandler -= recenterHandler;
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams (ZionMessageFormat.UsageEventPreviewExit, 
                    new object[] {
                        ZionMessageFormat.UsageInfoItemID, titleObj.title,
                        ZionMessageFormat.UsageInfoVideoID, titleObj.titleId
                    }
                );
                if (onOkDelegate != null) {
                    onOkDelegate();
                }
            }, () => {
                ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().recenterHandler -= recenterHandler;
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams (ZionMessageFormat.UsageEventPreviewExit, 
                    new object[] {
                        ZionMessageFormat.UsageInfoItemID, titleObj.title,
                        ZionMessageFormat.UsageInfoVideoID, titleObj.titleId
                    }
                );
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.NavBack, new object[0]);
                if (onCancelDelegate != null) {
                    onCancelDelegate();
                }
            }, true);

            if (tagIcons != null) {
                tagIcons.PopulateIcons(titleObj.tags, markupVersion, worldStyle);
            }

            if (tagBadges != null) {
                tagBadges.PopulateBadges(titleObj.tags, TagBadges.BadgeParentType.previewThumb, markupVersion, worldStyle, true);
            }

            if (attachToObject != null) {
                // MoveTowards from the origin goes at most 2.4 units toward the attach object. For
                // an object at (6, 1, 8), about 10.05 away, this gives roughly (1.43, 0.24, 1.91),
                // flattened to (1.43, 0, 1.91). A nearer object's own position is used.
                Vector3 pointTowardAttach = Vector3.MoveTowards(Vector3.zero, attachToObject.transform.position, 2.4f);
                transform.position = new Vector3(pointTowardAttach.x, 0f, pointTowardAttach.z);
                // With y zeroed, the panel's forward axis points straight out from the origin with
                // no pitch.
                transform.rotation = Quaternion.LookRotation(this.transform.position);                
            }
            else {
                transform.localPosition = new Vector3(0f, 0f, 2.4f);
                transform.localRotation = Quaternion.identity;
            }

            // Applied after placement, so it overrides the height set by either branch above.
            if (useFixedHeight) {
                transform.localPosition = new Vector3(transform.localPosition.x, fixedHeight, transform.localPosition.z);
            }

            if (!ZionSingleton<ZionController>.Instance.vrmode) {
                ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().SetYawOffsetAbsolute (0f);
            }

            if (thumb) {
                string assetUrl = titleObj.thumb; // fallback url
                float viewWidth = 1.65f;
                // The asset is chosen by the thumb's apparent width (1.65 scaled by its own and
                // this panel's x scale) and its distance from the world origin. Without a match,
                // titleObj.thumb is used.
                float distance = thumb.transform.position.magnitude;
                RenderableObject.DisplayAsset foundAsset = ZionSingleton<ZionDeviceManager> .Instance.GetDisplayAssetType (
                        viewWidth * thumb.transform.localScale.x * transform.localScale.x,
                        distance,
                        titleObj.displayAssets
                );

                if (foundAsset != null) {
                    assetUrl = foundAsset.assetURL;
                }       

                ZionSingleton<ZionDownloadManager>.Instance.DownloadTexture(titleObj.poster, new ZionDownloadManager.OnTextureReady(OnPosterTextureReady), false);
                ZionSingleton<ZionDownloadManager>.Instance.DownloadTexture(assetUrl, new ZionDownloadManager.OnTextureReady(OnTextureReady), false);
            }
            
            ZionSingleton<ZionUpdateUI>.Instance.UpdatePixelsPerUnit(this.transform);
        }

        public void CancelPreview()
        {
            // Removing a handler that is no longer subscribed leaves the event unchanged, so the
            // later removal in the cancel callback has no effect. Only an active dialog goes
            // through the cancel button path.
            ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().recenterHandler -= recenterHandler;
            if (gameObject.activeInHierarchy) {
                OnCancelButtonClick(cancelButton);
            }
        }

        public void OnPlayNextClick(ZionButton button)
        {
            if (nextTitleObj != null)
            {
                ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().recenterHandler -= recenterHandler;
                // Clearing these keeps the current dialog's callbacks from calling the caller's OK
                // or cancel once the preview switches to the next title.
                onOkDelegate = null;
                onCancelDelegate = null;
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams (ZionMessageFormat.UsageEventClick,
                    new object[] {
                        ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionNextVideo,
                        ZionMessageFormat.UsageInfoItemID, nextTitleObj.title
                    });
                ZionSingleton<ZionLobbyManager>.Instance.PreviewVideo(attachToObject, nextTitleObj, false);
                TogglePanels toggleScript = selectedGameobject.GetComponent<TogglePanels> ();
                if (toggleScript != null) {
                    toggleScript.OnPointerEnter (null);
                }
            }
        }

        public void OnFetchComplete(string messageType, Dictionary<string, object> jsonDict)
        {
            // Unregisters itself on the first call, so each registration handles a single fetch
            // result, which is only logged.
            ZionSingleton<ZionMessageCenter>.Instance.RemoveMessageHandler (ZionMessageFormat.OnFetchComplete, OnFetchComplete);

            Logger.DebugLog("Got the next item: " + jsonDict);
        }

        public void OnRenderableObjectReady (RenderableObject.RenderableObject obj)
        {
            // Only title objects are taken; anything else leaves nextTitleObj as it was.
            if (obj.type == Protocol.TypeTitle)
            {
                nextTitleObj = (RenderableObject.Title) obj;
                nextTitleText.text = nextTitleObj.title;
                if (nextThumb) {
                    ZionSingleton<ZionDownloadManager>.Instance.DownloadTexture(nextTitleObj.thumb, new ZionDownloadManager.OnTextureReady(OnNextTextureReady), false);

                    ZionSingleton<ZionDownloadManager>.Instance.DownloadTexture(nextTitleObj.poster, new ZionDownloadManager.OnTextureReady(OnPosterTextureReady), false);
                }
            }
        }

        private void OnTextureReady (string url, Texture2D tex)
        {
            // Shows a mipmapped texture built from the download rather than the raw one.
            Texture newTex = ZionExtension.GenerateMipmap(tex);
            thumb.GetComponent<Renderer>().material.mainTexture = newTex;
        }

        private void OnPosterTextureReady (string url, Texture2D tex)
        {
        }

        private void OnNextTextureReady (string url, Texture2D tex)
        {
            Texture newTex = ZionExtension.GenerateMipmap (tex);
            nextThumb.GetComponent<Renderer>().material.mainTexture = newTex;
        }
    }
}
