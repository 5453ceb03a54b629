/*
 * A lobby thumbnail tile that loads a normal and an active texture, taking each from a baked scene
 * copy matched by URL path or else from a download, and hands both to virtual hooks that
 * subclasses implement. Standard pointer events grow the tile in VR mode and follow its link on
 * click. The two-state hover path instead borrows pooled ThumbnailTwoButton objects that fade and
 * slide in, and a click on an active one follows the link. Following a link fetches the playlist
 * item through a receiver built with this tile, and OnRenderableObjectReady enters a lobby or
 * previews or downloads a title.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Elbevan.Zion
{
    public class ZionNavItem : ZionResponder, RenderableObjectReceiver
    {
        public enum NavItemType
        {
            thumbrect,
            thumbcircle,
            thumbtallrect,
            parallax,
            diorama,
        }

        public int textureWidth = 256;
        public int textureHeight = 160;
        public Color borderColor = Color.white;
        public RenderableObject.PlaylistItem playlistItem;
        public string url;
        public TagBadges badges;

        /// <summary>
        /// Shared by every tile and keyed by each baked child's BakedNavItem.Url, which
        /// SetThumbnail compares against a URL's AbsolutePath; it is filled only while empty, and a
        /// duplicate Url among the children makes Add throw.
        /// </summary>
        private static Dictionary<string, GameObject> bakedNavItemsDict = new Dictionary<string, GameObject>();

        private ZionPlaylistItemReceiver playlistItemReceiver;
        
        public string GetThumbUrl()
        {
            return thumbUrl;
        }

        /// <summary>
        /// Non-null while a download of the normal thumbnail may be pending, so CleanupWidget can
        /// cancel it; it is cleared when the texture arrives, after which GetThumbUrl returns null.
        /// </summary>
        private string thumbUrl;
        private string thumbActiveUrl;
        /// <summary>
        /// Local positions of the play button: it starts below the tile at y -0.6, slides up to y
        /// -0.396 when shown, and slides to the centre at y 0 when a click sends it away.
        /// </summary>
        private Vector3 playFinishedPosition = new Vector3(0, 0, -0.1f);
        private Vector3 playActivePosition = new Vector3(0, -0.396f, -0.1f);
        private Vector3 playStartPosition = new Vector3(0, -0.6f, -0.1f);
        public bool showInfoButton = true;
        /// <summary>
        /// infoStartPosition and infoActivePosition are recomputed from infoOffsetOrigin and the
        /// two world offsets whenever an info button is created, so their initial values are
        /// replaced before any shown code reads them.
        /// </summary>
        private Vector3 infoOffsetOrigin = new Vector3(-0.5f, 0.5f, -0.1f);
        private Vector3 infoActiveWorldPositionOffset = new Vector3(0.1f, -0.1f, 0.0f);
        private Vector3 infoStartWorldPositionOffset = new Vector3(0.1f, 0.0f, 0.0f);
        private Vector3 infoActivePosition = new Vector3(-0.38f, 0.3f, -0.1f);
        private Vector3 infoStartPosition = new Vector3(-0.5f, 0.5f, -0.1f);
        private ThumbnailTwoButton secondStatePlayButton;
        private ThumbnailTwoButton secondStateInfoButton;
        public Vector3 originalScale;
        public Vector3 hoverScale;
        public bool scaleOnHover = true;
        /// <summary>
        /// The move that releases a button runs 0.26 seconds against the 0.25-second fade, so its
        /// completion callback, which returns the button to the pool, fires after the fade has
        /// ended.
        /// </summary>
        private float uiAnimDuration = 0.25f;
        private float uiAnimDurationWithRelease = 0.26f;
        public bool depthCursorOnly;
        public bool activeItem;

        /// <summary>
        /// Set when hover re-enters while a button still exists; the next deactivation callback
        /// then only clears the flag and keeps the button, which lets a re-hover cancel a release
        /// queued by the exit tween.
        /// </summary>
        private bool playButtonAbortDeactivation;
        private bool infoButtonAbortDeactivation;

        public enum ButtonAction
        {
            preview,
            play,
        }

        /// <summary>
        /// Read by OnRenderableObjectReady to choose between preview and download; its default
        /// value is preview.
        /// </summary>
        ButtonAction buttonAction;

        void Start()
        {
            // Hover size is derived from the scale the tile has when it starts; with x 1, the 0.3
            // growth gives a hover scale of 1.3 times.
            originalScale = transform.localScale;
            SetHoverScale(0.3f);
        }

        public ZionNavItem()
        {
            // The receiver is given this tile, which implements RenderableObjectReceiver.
            playlistItemReceiver = new ZionPlaylistItemReceiver(this);
        }

        /// <summary>
        /// Resets a tile for reuse: pending downloads are cancelled with the same callbacks they
        /// were started with, the virtual hooks clear border, active state, colour and title, and
        /// the scale is restored.
        /// </summary>
        public virtual void CleanupWidget()
        {
            // Without a download manager instance, the cancellations are skipped and both URL
            // fields keep their values.
            if (ZionSingleton<ZionDownloadManager>.HasInstance())
            {
                if (thumbUrl != null)
                {
                    ZionSingleton<ZionDownloadManager>.Instance.CancelDownloadTexture(thumbUrl, OnTextureReady);
                    thumbUrl = null;
                }

                if (thumbActiveUrl != null)
                {
                    ZionSingleton<ZionDownloadManager>.Instance.CancelDownloadTexture(thumbActiveUrl, OnActiveTextureReady);
                    thumbActiveUrl = null;
                }
            }

            url = string.Empty;

            ShowBorder(false);
            SetActive(false);
            SetColor(Color.white);
            SetTitle(string.Empty);
            
            transform.localScale = originalScale;
            // From here on, hover and reset tweens scale toward Vector3.one unless the next user
            // sets originalScale again.
            originalScale = Vector3.one;

            playlistItem = null;
            showInfoButton = true;
        }

        #region EventSystemCallbacks

        public override float GazeTriggerTimeout()
        {
            // A nonzero override wins; otherwise the tile needs a two-second gaze, longer than the
            // 0.75 seconds of its second-state buttons.
            if (gazeTimeoutOverride != 0) return gazeTimeoutOverride;
            return 2.0f;
        }

        #endregion

        public virtual void ShowBorder(bool active) { }

        public void SetThumbnail(string thumbUrl)
        {
            // This overload always downloads and never consults the baked set.
            this.thumbUrl = thumbUrl;
            ZionSingleton<ZionDownloadManager>.Instance.DownloadTexture(thumbUrl, OnTextureReady);
        }

        public void SetThumbnail(string thumbUrl, string thumbActiveUrl)
        {
            // Requires a scene object named BakedNavItems whose children each carry a
            // BakedNavItem; the scan runs only while the dictionary is empty, so with no children
            // it repeats on every call.
            if (bakedNavItemsDict.Count == 0)
            {
                var bakedNavItemsRoot = GameObject.Find("BakedNavItems");

                for (int childIndex = 0; childIndex < bakedNavItemsRoot.transform.childCount; ++childIndex)
                {
                    var child = bakedNavItemsRoot.transform.GetChild(childIndex).gameObject;
                    bakedNavItemsDict.Add(child.GetComponent<BakedNavItem>().Url, child);
                }
            }

            this.thumbUrl = thumbUrl;
            this.thumbActiveUrl = thumbActiveUrl;

            // A null or empty active URL becomes an empty path, which is then looked up in the baked
            // set instead of being parsed as a URI, and is not downloaded.
            var thumbActivePath = string.IsNullOrEmpty(thumbActiveUrl) ? string.Empty : new System.Uri(thumbActiveUrl).AbsolutePath;

            // Matching is by path only, so two URLs on different hosts that share a path find the
            // same baked child; a match is handed over at once and nothing is downloaded.
            if (bakedNavItemsDict.ContainsKey(thumbActivePath))
            {
                OnActiveThumbnailReady(bakedNavItemsDict[thumbActivePath].GetComponent<Renderer>().material.mainTexture);
            }
            else if (!string.IsNullOrEmpty(thumbActiveUrl))
            {
                ZionSingleton<ZionDownloadManager>.Instance.DownloadTexture(thumbActiveUrl, OnActiveTextureReady);
            }

            if (thumbUrl != null && thumbUrl != string.Empty)
            {
                // System.Uri throws on a relative or malformed string, so a non-empty thumbUrl
                // must be an absolute URI.
                var thumbPath = new System.Uri(thumbUrl).AbsolutePath;

                if (bakedNavItemsDict.ContainsKey(thumbPath))
                {
                    OnThumbnailReady(bakedNavItemsDict[thumbPath].GetComponent<Renderer>().material.mainTexture);
                }
                else
                {
                    ZionSingleton<ZionDownloadManager>.Instance.DownloadTexture(thumbUrl, OnTextureReady);
                }
            }
        }

        public void SetHoverScale(float growWidthBy)
        {
            var originalWidth = originalScale.x;  // Assumes calling function has sized the nav item to the size we want to construct the hover scale from. x used here for square items, but could use y in future.
            // For example, originalScale (0.5, 0.5, 1) grown by 0.3 gives newWidth 0.8 and a
            // factor of 1.6, so hoverScale is (0.8, 0.8, 1.6); an x of zero makes the factor
            // non-finite.
            float newWidth = originalWidth + growWidthBy;
            hoverScale = originalScale * (newWidth / originalWidth);
        }

        void OnTextureReady(string url, Texture2D tex)
        {
            // A null texture leaves thumbUrl set, so CleanupWidget still cancels by that URL.
            if (tex == null) return;
            Texture mipmapped = tex.GenerateMipmap();
            // Clearing the URL marks the download finished, so CleanupWidget does not cancel it.
            this.thumbUrl = null;
            OnThumbnailReady(mipmapped);
        }

        void OnActiveTextureReady(string url, Texture2D tex)
        {
            if (tex == null) return;
            Texture mipmapped = tex.GenerateMipmap();
            // Only the active URL is cleared, so CleanupWidget still cancels a normal thumbnail
            // download that is in flight.
            this.thumbActiveUrl = null;
            OnActiveThumbnailReady(mipmapped);
        }

        public virtual void SetActive(bool active)
        {
        }

        public virtual string GetAssetType()
        {
            return string.Empty;
        }

        // ===============================
        // Begin ZionNavItem Subclass
        // ===============================
        public virtual void OnThumbnailReady(Texture thumb)
        {
        }

        public virtual void OnActiveThumbnailReady(Texture thumb)
        {
        }

        public virtual void SetTitle(string title)
        {
        }

        public virtual void SetColor(Color c)
        {
        }

        public virtual void FollowLink()
        {
            // The loading indicator shown here is turned off in the title branch of
            // OnRenderableObjectReady.
            ZionSingleton<ZionGaze>.Instance.ShowLoading(true, false);
            playlistItemReceiver.FetchPlaylistItem(playlistItem, false);
        }

        /// <summary>
        /// The playlist item's display assets, when present, replace the list passed in; the device
        /// manager then picks one from the tile's accumulated x scale and its distance from the
        /// world origin, and the default URL is used when it picks none.
        /// </summary>
        public string GetDisplayAssetUrl(List<RenderableObject.DisplayAsset> displayAssets, string defaultUrl)
        {
            if (null != playlistItem && null != playlistItem.displayAssets)
            {
                displayAssets = playlistItem.displayAssets;
            }
            
            // Get current hierarchical size of this gameObject
            float globalScale = 1f;
            for(Transform objTransform = this.transform; objTransform != null; objTransform = objTransform.parent)
            {
                // Multiplies local x scales up to the root; a tile at 0.5 under a parent at 2
                // gives 1.
                globalScale *= objTransform.localScale.x;
            }
            
            RenderableObject.DisplayAsset displayAsset = ZionSingleton<ZionDeviceManager>.Instance.GetDisplayAssetType(globalScale, this.transform.position.magnitude, displayAssets);
            
            return (null != displayAsset) ? displayAsset.assetURL : defaultUrl;
        }

        protected string GetDisplayAssetForType(string requestedAssetType) 
        {
            // Starts from url and scans the whole list, so when several assets share the requested
            // type the last one wins; with no match, url is returned.
            string assetUrl = this.url;

            List<RenderableObject.DisplayAsset> displayAssets = null;

            if (null != playlistItem && null != playlistItem.displayAssets)
            {
                displayAssets = playlistItem.displayAssets;
            }

            if (null != displayAssets)
            {
                foreach (RenderableObject.DisplayAsset da in displayAssets)
                {
                    if (da.assetType == requestedAssetType)
                    {
                        assetUrl = da.assetURL;
                    }
                }
            }

            return assetUrl;
        }


        // ===============================
        // End ZionNavItem Subclass
        // ===============================

        #region StandardPointerEvents
        public void OnPointerEnter(PointerEventData data)
        {
            // Hover scaling here happens only in VR mode, unlike the two-state path, which scales
            // whenever scaleOnHover is set.
            if(scaleOnHover && ZionSingleton<ZionController>.Instance.vrmode)
                transform.DOScale(hoverScale, uiAnimDuration);

            ShowTitle();
        }

        public void OnPointerExit(PointerEventData data)
        {
            if (scaleOnHover && ZionSingleton<ZionController>.Instance.vrmode)
                transform.DOScale(originalScale, uiAnimDuration);

            HideTitle();
        }

        public void OnPointerClick(PointerEventData data)
        {
            // playlistItem must be set before a click, since its title is read for the usage
            // event.
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick, ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionPlaylistItemSelect, ZionMessageFormat.UsageInfoItemID, playlistItem.title);

            FollowLink();

            if (scaleOnHover && ZionSingleton<ZionController>.Instance.vrmode)
                transform.DOScale(originalScale, uiAnimDuration);

            HideTitle();
        }
        #endregion

        protected virtual void ShowTitle() { }
        protected virtual void HideTitle() { }

        protected virtual NavItemType GetNavItemType() 
        {
            return NavItemType.thumbrect;
        }

        #region TwoStatePointerEvents

        /// <summary>
        /// Completion handler for the slide tweens: true enables the collider so the button can be
        /// clicked, while false disables it, restores its scale, releases it to the pool and
        /// forgets it, unless a pending abort flag consumes the call. Every path ends with the flag
        /// cleared.
        /// </summary>
        void ActivatePlayButton(bool activate)
        {
            if (!activate && playButtonAbortDeactivation)
            {
                playButtonAbortDeactivation = false;
                return;
            }

            // Nothing to update, as when the button has already been released.
            if (secondStatePlayButton == null)
            {
                playButtonAbortDeactivation = false;
                return;
            }
            secondStatePlayButton.active = activate;
            if (activate)
            {
                secondStatePlayButton.GetComponent<Collider>().enabled = true;
            }
            else
            {
                secondStatePlayButton.GetComponent<Collider>().enabled = false;
                secondStatePlayButton.Cleanup();
                ZionSingleton<ZionObjectPool>.Instance.Release(secondStatePlayButton.gameObject);
                secondStatePlayButton = null;
            }

            playButtonAbortDeactivation = false;
        }

        void ActivateInfoButton(bool activate)
        {
            if (!activate && infoButtonAbortDeactivation)
            {
                infoButtonAbortDeactivation = false;
                return;
            }

            if (secondStateInfoButton == null)
            {
                infoButtonAbortDeactivation = false;
                return;
            }
            secondStateInfoButton.active = activate;
            if (activate)
            {
                secondStateInfoButton.GetComponent<Collider>().enabled = true;
            }
            else
            {
                secondStateInfoButton.GetComponent<Collider>().enabled = false;
                secondStateInfoButton.Cleanup();
                ZionSingleton<ZionObjectPool>.Instance.Release(secondStateInfoButton.gameObject);
                secondStateInfoButton = null;
            }
            infoButtonAbortDeactivation = false;
        }

        /// <summary>
        /// Both second-state buttons record preview as the action and share one click path.
        /// </summary>
        void PlayButtonOnClick(ThumbnailTwoButton button)
        {
            buttonAction = ButtonAction.preview;
            SecondButtonOnClick(button);
        }

        void InfoButtonOnClick(ThumbnailTwoButton button)
        {
            buttonAction = ButtonAction.preview;
            SecondButtonOnClick(button);
        }

        void SecondButtonOnClick(ThumbnailTwoButton button)
        {
            // The active flag is set only once the slide-in completes, so a click on a button that
            // is still moving in does nothing.
            if (button.active)
            {
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick, ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionPlaylistItemTwoStateSelect, ZionMessageFormat.UsageInfoItemID, playlistItem.title);

                if (secondStatePlayButton)
                {
                    // Each button fades out while sliding away and is released to the pool when
                    // the slide completes.
                    secondStatePlayButton.GetComponent<Renderer>().material.DOFade(0, uiAnimDuration);
                    secondStatePlayButton.transform.DOLocalMove(playFinishedPosition, uiAnimDurationWithRelease).OnComplete(delegate() { ActivatePlayButton(false); });
                }

                if (secondStateInfoButton)
                {
                    secondStateInfoButton.GetComponent<Renderer>().material.DOFade(0, uiAnimDuration);
                    secondStateInfoButton.transform.DOLocalMove(infoStartPosition, uiAnimDurationWithRelease).OnComplete(delegate() { ActivateInfoButton(false); });
                }

                HideTitle();
                // Scaled back without the VR-mode check used by the standard pointer handlers.
                if (scaleOnHover)
                    transform.DOScale(originalScale, uiAnimDuration);

	            FollowLink();
            }
        }
            
        /// <summary>
        /// Shows the title, grows the tile and brings in the play button and, when showInfoButton
        /// is set, a smaller info button, taking each from the TwoStateButton pool only when none
        /// is held.
        /// </summary>
        public void OnTwoStateHoverEnter(PointerEventData eventData)
        {
            ShowTitle();
            if (scaleOnHover)
                transform.DOScale(hoverScale, uiAnimDuration);

            if (secondStatePlayButton != null)
            {
                playButtonAbortDeactivation = true;
            }

            if (secondStatePlayButton == null)
            {
                var go = ZionSingleton<ZionObjectPool>.Instance.Acquire("TwoStateButton");
                secondStatePlayButton = go.GetComponent<ThumbnailTwoButton>();
                // A pooled object without the component ends the method before any setup, so the
                // info button is not shown either.
                if (secondStatePlayButton == null)
                {
                    return;
                }

                secondStatePlayButton.transform.position = transform.position;
                secondStatePlayButton.transform.rotation = transform.rotation;
                // Matching the tile's world pose before parenting makes the local position and
                // rotation set below relative to the tile.
                secondStatePlayButton.transform.SetParent(transform);

                // Rect and tall rect tiles get the Play icon, circle tiles the EnterWorld icon,
                // and parallax, diorama or any other type the Info icon.
                switch (GetNavItemType())
                {
                    case NavItemType.thumbrect:
                    case NavItemType.thumbtallrect:
                        secondStatePlayButton.Init(ThumbnailTwoButton.SecondStateButtonStyle.Play);
                        break;

                    case NavItemType.thumbcircle:
                        secondStatePlayButton.Init(ThumbnailTwoButton.SecondStateButtonStyle.EnterWorld);
                        break;

                    default:
                    case NavItemType.parallax:
                    case NavItemType.diorama:
                        secondStatePlayButton.Init(ThumbnailTwoButton.SecondStateButtonStyle.Info);
                        break;
                }
                
                // The collider stays off until the slide-in completes and ActivatePlayButton(true)
                // turns it on.
                secondStatePlayButton.GetComponent<Collider>().enabled = false;
                secondStatePlayButton.onPointerClickCallback = PlayButtonOnClick;
            }
            secondStatePlayButton.transform.localPosition = playFinishedPosition;
            secondStatePlayButton.transform.localRotation = Quaternion.identity;
            secondStatePlayButton.gameObject.SetActive(true);
            // Completing a running exit tween fires its callback now; with the abort flag set
            // above, that callback keeps the button instead of releasing it.
            if (DOTween.IsTweening(secondStatePlayButton.transform))
            {
                DOTween.Complete(secondStatePlayButton.transform);
            }
            // Alpha is reset to zero so every entry fades in from transparent.
            secondStatePlayButton.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 0);
            secondStatePlayButton.GetComponent<Renderer>().material.DOFade(1, uiAnimDuration);
            secondStatePlayButton.transform.localPosition = playStartPosition;
            secondStatePlayButton.transform.DOLocalMove(playActivePosition, uiAnimDuration).OnComplete(delegate() { ActivatePlayButton(true); });

            if (showInfoButton)
            {
                if (secondStateInfoButton != null)
                {
                    infoButtonAbortDeactivation = true;
                }
                
                if (secondStateInfoButton == null)
                {
                    var go = ZionSingleton<ZionObjectPool>.Instance.Acquire("TwoStateButton");
                    secondStateInfoButton = go.GetComponent<ThumbnailTwoButton>();
                    if (secondStateInfoButton == null)
                    {
                        return;
                    }

                    secondStateInfoButton.transform.position = transform.position;
                    secondStateInfoButton.transform.rotation = transform.rotation;
                    secondStateInfoButton.transform.SetParent(transform);
                    // The info button rests at 0.6 of its captured scale.
                    secondStateInfoButton.Init(ThumbnailTwoButton.SecondStateButtonStyle.Info, 0.6f);
                    secondStateInfoButton.GetComponent<Collider>().enabled = false;
                    secondStateInfoButton.onPointerClickCallback = InfoButtonOnClick;
	                secondStateInfoButton.transform.localPosition = infoOffsetOrigin;
	                // The world offsets are added in world space and converted back to local;
	                // under a uniform world scale of 2 with no rotation, origin (-0.5, 0.5, -0.1)
	                // and offset (0.1, 0, 0) give a start of (-0.45, 0.5, -0.1).
	                infoStartPosition = transform.InverseTransformPoint(transform.TransformPoint(secondStateInfoButton.transform.localPosition) + infoStartWorldPositionOffset);
	                infoActivePosition = transform.InverseTransformPoint(transform.TransformPoint(secondStateInfoButton.transform.localPosition) + infoActiveWorldPositionOffset);
	            }
                secondStateInfoButton.transform.localPosition = infoStartPosition;
                secondStateInfoButton.transform.localRotation = Quaternion.identity;
                secondStateInfoButton.gameObject.SetActive(true);
                if (DOTween.IsTweening(secondStateInfoButton.transform))
                {
                    DOTween.Complete(secondStateInfoButton.transform);
                }
                secondStateInfoButton.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 0);
                secondStateInfoButton.GetComponent<Renderer>().material.DOFade(1, uiAnimDuration);
                secondStateInfoButton.transform.localPosition = infoStartPosition;
                secondStateInfoButton.transform.DOLocalMove(infoActivePosition, uiAnimDuration).OnComplete(delegate() { ActivateInfoButton(true); });
            }
        }

        public void OnTwoStateHoverExit(PointerEventData eventData)
        {
            HideTitle();
            ResetTwoStateButtons();
        }

        public void OnTwoStateHoverClick(PointerEventData eventData)
        {
        }

        /// <summary>
        /// With immediate true, the tile and buttons snap back and the buttons are released at
        /// once; otherwise everything animates and the buttons are released by the slide's
        /// completion callback.
        /// </summary>
        public void ResetTwoStateButtons(bool immediate = false)
        {
            //  Reset scale
            if (immediate)
            {
                transform.localScale = originalScale;
                if (secondStatePlayButton)
                {
                    secondStatePlayButton.transform.localPosition = playStartPosition;
                    ActivatePlayButton(false);
                }

                if (secondStateInfoButton)
                {
                    secondStateInfoButton.transform.localPosition = infoStartPosition;
                    ActivateInfoButton(false);
                }
            }
            else
            {
                if (scaleOnHover)
                    transform.DOScale(originalScale, this.uiAnimDuration);

                if (secondStatePlayButton)
                {
                    // Colliders go off at the start of the fade so a leaving button cannot be
                    // clicked.
                    secondStatePlayButton.GetComponent<Collider>().enabled = false;
                    secondStatePlayButton.GetComponent<Renderer>().material.DOFade(0, this.uiAnimDuration);
                    secondStatePlayButton.transform.DOLocalMove(playStartPosition, uiAnimDurationWithRelease).OnComplete(delegate() { ActivatePlayButton(false); });
                }

                if (secondStateInfoButton)
                {
                    secondStateInfoButton.GetComponent<Collider>().enabled = false;
                    secondStateInfoButton.GetComponent<Renderer>().material.DOFade(0, this.uiAnimDuration);
                    secondStateInfoButton.transform.DOLocalMove(infoStartPosition, uiAnimDurationWithRelease).OnComplete(delegate() { ActivateInfoButton(false); });
                }
            }
        }

        #endregion

        /// <summary>
        /// A lobby resets the modal stack and is entered; a title is previewed or downloaded
        /// according to buttonAction, and then the loading indicator is hidden. Other types do
        /// nothing.
        /// </summary>
        public void OnRenderableObjectReady(RenderableObject.RenderableObject obj)
        {
            if (obj.type == Protocol.TypeLobby)
            {
                ZionSingleton<ZionLobbyManager>.Instance.ResetModalStack(); // New feature where lobbies reset modal stack unless adding a modal, like title. This helps gaze return to a sane state for VR.
                ZionSingleton<ZionLobbyManager>.Instance.EnterLobby((RenderableObject.Lobby)obj, true);
            }
            else if (obj.type == Protocol.TypeTitle)
            {
                if (buttonAction == ButtonAction.preview)
                {
                    // In VR mode with no active gallery scroll, the preview is anchored at this
                    // tile; otherwise it is anchored at the ArcLayout found under this tile's root
                    // transform.
                    if(ZionSingleton<ZionController>.Instance.vrmode && !(ZionSingleton<ZionLobbyManager>.Instance.galleryScroll && ZionSingleton<ZionLobbyManager>.Instance.galleryScroll.gameObject.activeSelf))
                        ZionSingleton<ZionLobbyManager>.Instance.PreviewVideo(gameObject, (RenderableObject.Title)obj, true);
                    else
                        ZionSingleton<ZionLobbyManager>.Instance.PreviewVideo(transform.root.GetComponentInChildren<ArcLayout>().gameObject, (RenderableObject.Title)obj, true);
                }
                else if (buttonAction == ButtonAction.play)
                {
                    ZionSingleton<ZionLobbyManager>.Instance.ResetModalStack(); // New feature where lobbies reset modal stack unless adding a modal, like title. This helps gaze return to a sane state for VR.
                    ZionSingleton<ZionController>.Instance.DownloadMovie((RenderableObject.Title)obj);
                }
                ZionSingleton<ZionGaze>.Instance.ShowLoading(false, false);
            }
        }
    }
}
