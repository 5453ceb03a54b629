/*
 * Diorama is a navigation item whose child meshes show the thumbnail of its diorama display asset.
 * SetActive looks up that asset's URL and starts a thumbnail load the first time the URL is
 * non-empty. It then turns every child collider on or off to match the active flag. When a texture
 * is delivered, OnThumbnailReady applies it to every child mesh except the two-state button. The
 * explicit interface members pass Unity pointer and two-state hover events on to the base-class
 * handlers of the same names.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Elbevan.Zion
{
    public class Diorama : ZionNavItem, IPointerClickHandler, IZionTwoStateHoverEvents, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Set as soon as the load is requested, not when it completes, so later SetActive calls
        /// don't request the thumbnail again.
        /// </summary>
        private bool thumbnailLoaded = false;

        public override string GetAssetType()   { return Protocol.DisplayAssetTypeDiorama; }

        public override void SetActive(bool active)
        {
            string url = GetDisplayAssetForType(GetAssetType());

            // An empty URL leaves the flag false, so the lookup is tried again on the next
            // SetActive call.
            if (url != string.Empty && !thumbnailLoaded)
            {
                SetThumbnail(url);
                thumbnailLoaded = true;
            }

            Collider[] colliders = GetComponentsInChildren<Collider>();

            foreach (var c in colliders)
            {
                c.enabled = active;
            }
        }

        public override void SetColor(Color c)
        {
            MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
            foreach (var renderer in meshRenderers)
            {
                // Reading .material gives each renderer its own material instance, so the tint
                // doesn't alter a shared material.
                renderer.material.color = c;
            }
        }

        public override void OnThumbnailReady(Texture thumb)
        {            
            // Unity reports a destroyed component as null, so this returns early if the object was
            // destroyed before the texture arrived.
            if (this == null)
            {
                return;
            }

            ThumbnailTwoButton twoButton = GetComponentInChildren<ThumbnailTwoButton>();

            MeshRenderer twoButtonRenderer = null;

            if (twoButton)
            {
                twoButtonRenderer = twoButton.GetComponent<MeshRenderer>();
            }


            MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();

            // With no ThumbnailTwoButton child, twoButtonRenderer stays null and every renderer
            // gets the texture; otherwise the button keeps its own texture.
            foreach (MeshRenderer r in meshRenderers)
            {
                if (r != twoButtonRenderer)
                    r.material.mainTexture = thumb;
            }

            
        }


        protected override NavItemType GetNavItemType()
        {
            return NavItemType.diorama;
        }        

        /// <summary>
        /// Explicit implementations route the event system's calls to the base-class handlers.
        /// </summary>
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) { OnPointerEnter(eventData); }
        void IPointerExitHandler.OnPointerExit(PointerEventData eventData) { OnPointerExit(eventData); }
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) { OnPointerClick(eventData); }

        void IZionTwoStateHoverEvents.OnTwoStateHoverEnter(PointerEventData eventData) { OnTwoStateHoverEnter(eventData); }
        void IZionTwoStateHoverEvents.OnTwoStateHoverExit(PointerEventData eventData) { OnTwoStateHoverExit(eventData); }
        void IZionTwoStateHoverEvents.OnTwoStateHoverClick(PointerEventData eventData) { OnTwoStateHoverClick(eventData); }
    }
}
