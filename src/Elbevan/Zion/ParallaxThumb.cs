/*
 * ParallaxThumb is a navigation item that shows its parallax-thumb display asset as a texture on
 * its child meshes. Each SetActive call looks up that asset URL and requests the thumbnail once,
 * on the first call where the URL isn't empty. It then enables or disables all child colliders to
 * match the flag. OnThumbnailReady puts the delivered texture on every child mesh except the
 * two-state button. The explicit interface members pass pointer and two-state hover events to the
 * base handlers.
 */
using Elbevan.Zion;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Elbevan.Zion
{
    public class ParallaxThumb : ZionNavItem, IPointerClickHandler, IZionTwoStateHoverEvents, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Set when the load is requested, so repeated activation doesn't request the same
        /// thumbnail again.
        /// </summary>
        private bool thumbnailLoaded = false;

        public override string GetAssetType()   { return Protocol.DisplayAssetTypeParallaxThumb; }

        public override void SetActive(bool active)
        {
            string url = GetDisplayAssetForType(GetAssetType());

            // While the URL is empty, the flag stays false and the lookup is repeated on the next
            // call.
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
                // .material creates a per-renderer material instance, so the colour change stays
                // on this item.
                renderer.material.color = c;
            }
        }

        public override void OnThumbnailReady(Texture thumb)
        {            
            // A destroyed Unity object compares equal to null; the texture is ignored if this item
            // is gone.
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

            // If there is no ThumbnailTwoButton, the excluded renderer is null and all meshes
            // receive the texture.
            foreach (MeshRenderer r in meshRenderers)
            {
                if (r != twoButtonRenderer)
                    r.material.mainTexture = thumb;
            }
           
        }


        protected override NavItemType GetNavItemType()
        {
            return NavItemType.parallax;
        }
        
        /// <summary>
        /// Routes event-system calls to the base-class handlers.
        /// </summary>
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) { OnPointerEnter(eventData); }
        void IPointerExitHandler.OnPointerExit(PointerEventData eventData) { OnPointerExit(eventData); }
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) { OnPointerClick(eventData); }

        void IZionTwoStateHoverEvents.OnTwoStateHoverEnter(PointerEventData eventData) { OnTwoStateHoverEnter(eventData); }
        void IZionTwoStateHoverEvents.OnTwoStateHoverExit(PointerEventData eventData) { OnTwoStateHoverExit(eventData); }
        void IZionTwoStateHoverEvents.OnTwoStateHoverClick(PointerEventData eventData) { OnTwoStateHoverClick(eventData); }
    }
}
