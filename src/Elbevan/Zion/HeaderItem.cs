/*
 * HeaderItem is a header tab for one playlist item, drawn as a textured quad with a title label.
 * Awake sets the base size and scale and attaches a ZionButton whose enter, click and exit
 * callbacks call the handlers here. Setup then applies per-item state, making the active item
 * larger and turning off its collider. The class keeps a normal and an active texture: hover
 * switches to the active one, and exit switches back unless the tab was clicked. SetActive fades
 * the alpha and records isActive, and SetAlpha reads that flag to keep hidden tabs transparent and
 * unclickable.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using DG.Tweening;

namespace Elbevan.Zion
{
    public class HeaderItem : ZionNavItem
    {
        public Texture2D defaultTexture;

        public Text title;

        /// <summary>
        /// Filled by the two thumbnail callbacks and cleared in Setup, so textures from an earlier
        /// item aren't applied on hover or exit.
        /// </summary>
        Texture normalTexture, activeTexture;
        /// <summary>
        /// Set by a click so that pointer exit keeps the active texture; Setup clears it.
        /// </summary>
        bool showActive;
        /// <summary>
        /// Starts true so that SetAlpha shows the tab before any SetActive call.
        /// </summary>
        bool isActive = true;

        /// <summary>
        /// Needs title, playlistItem, a Renderer and a Collider. It resets scale, colour, textures
        /// and the clicked state for the current playlist item.
        /// </summary>
        public void Setup()
        {
            if (defaultTexture != null)
                gameObject.GetComponent<Renderer>().material.mainTexture = defaultTexture;

            title.enabled = false;
            title.text = playlistItem.title.ToUpper();

            if (activeItem)
            {
                // The active tab is 1.3 times the normal size: 1.25 × 1.3 gives 1.625 on x and y.
                originalScale = (new Vector3(1.25f, 1.25f, 1f)) * 1.3f;
                gameObject.GetComponent<Collider>().enabled = false; //disable the collider when you're active state
                DOTween.Complete(gameObject);
            }
            else
            {
                originalScale = new Vector3(1.25f, 1.25f, 1f);
                gameObject.GetComponent<Collider>().enabled = true;
            }

            showActive = false;
            gameObject.transform.localScale = originalScale;
            gameObject.GetComponent<Renderer>().material.color = Color.white;
            normalTexture = null;
            activeTexture = null;
            // Runs after both texture references are cleared, so textures nothing else refers to
            // can be freed.
            Resources.UnloadUnusedAssets();
        }



        void Awake()
        {
            textureWidth = 256;
            textureHeight = 256;
            
            originalScale = new Vector3(1.25f, 1.25f, 1f);
            SetHoverScale(0.3f);			

            // Pointer events arrive through these callbacks, and the gaze timeout override is set
            // to 2.
            ZionButton button = gameObject.AddComponent<ZionButton>();
            button.onPointerEnterCallback = OnPointerEnter;
            button.onPointerClickCallback = OnPointerClick;
            button.onPointerExitCallback = OnPointerExit;
            button.gazeTimeoutOverride = 2f;
        }

        public override void OnThumbnailReady(Texture thumb)
        {
            normalTexture = thumb;
            if(!activeItem)
                gameObject.GetComponent<Renderer>().material.mainTexture = normalTexture;
        }

        public override void OnActiveThumbnailReady(Texture thumb)
        {
            activeTexture = thumb;
            if(activeItem)
                gameObject.GetComponent<Renderer>().material.mainTexture = activeTexture;
        }

        public void SetActive(bool active, float fadeTime)
        {
            Material material = gameObject.GetComponent<Renderer>().material;
            // The running fade is killed first so two tweens don't drive the alpha at once; the
            // new fade starts from the current alpha.
            if(DOTween.IsTweening(material))
                DOTween.Kill(material);

            material.DOFade(active ? 1 : 0, fadeTime);
            // isActive changes at once, while the alpha reaches 1 or 0 only after fadeTime.
            isActive = active;
        }

        /// <summary>
        /// For example, with isActive false, SetAlpha(1) gives alpha 0 and no collider; with
        /// isActive true, SetAlpha(0.5) gives alpha 0.5 and still no collider.
        /// </summary>
        public void SetAlpha(float val)
        {
            Renderer rend = gameObject.GetComponent<Renderer>();
            Color c = rend.material.color;
            c.a = isActive ? val : 0; // be sure only active items show up
            rend.material.color = c;
            // The tab is clickable only when shown and fully opaque, so hidden or partly faded tabs
            // ignore input.
            gameObject.GetComponent<Collider>().enabled = isActive && val >= 1f;
        }



        public void OnPointerEnter(ZionButton button)
        {
            // activeTexture stays null until OnActiveThumbnailReady runs, and until then hover
            // leaves the texture unchanged.
            if (activeTexture != null)
                gameObject.GetComponent<Renderer>().material.mainTexture = activeTexture;
            
            // The title label and hover scale apply only in VR mode.
            if (ZionSingleton<ZionController>.Instance.vrmode)
            {
                title.enabled = true;
                transform.DOScale(hoverScale, 0.25f);
            }
        }

        public void OnPointerExit(ZionButton button)
        {
            if (normalTexture != null && !showActive)
                gameObject.GetComponent<Renderer>().material.mainTexture = normalTexture;
            
            if (ZionSingleton<ZionController>.Instance.vrmode)
            {
                title.enabled = false;
                transform.DOScale(originalScale, 0.25f);
            }
        }

        public void OnPointerClick(ZionButton button)
        {

            // Sends a click usage event that uses the playlist item title as the item ID.
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams( 
                ZionMessageFormat.UsageEventClick, 
                ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionPlaylistItemSelect,
                ZionMessageFormat.UsageInfoItemID, playlistItem.title);

            if (ZionSingleton<ZionController>.Instance.vrmode)
            {
                transform.DOScale(originalScale, 0.25f);
            }

            Logger.DebugLog("OnPointerClick: HeaderItem");
            Logger.DebugLog("URL is: " + playlistItem.url);
            FollowLink();

            // Marks the tab as selected so that the next pointer exit keeps the active texture.
            showActive = true;
        }
    }
}
