/*
 * Thumbnail is a navigation item drawn as one textured mesh, with an optional title and a pooled
 * border. The shape property swaps the mesh, material, canvas scale and title layout for a rect,
 * circle or tall-rect shape. The Shape field also picks the NavItemType and the border pool key.
 * SetActive requests the image from url once, until CleanupWidget clears the flag, and sets title
 * visibility and depthCursorOnly. ShowBorder takes a border from the object pool and gives it
 * back. showTitle and showPersistentTitle decide whether ShowTitle and HideTitle change the label:
 * OnThumbnailReady clears showTitle, and SetTitle sets it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Elbevan.Zion;

namespace Elbevan.Zion
{
    public class Thumbnail : ZionNavItem, IPointerClickHandler, IZionTwoStateHoverEvents, IPointerEnterHandler, IPointerExitHandler
    {
        public enum BorderShape
        {
            rect,
            circle,
            tallrect
        }

        public bool showTitle = false;
        public bool showPersistentTitle = false;
        public bool showBorder = true;
        public Text title;
        public Image titleVignette;
        /// <summary>
        /// Assigning this field directly skips the mesh and material swap done by the shape setter,
        /// though GetNavItemType and ShowBorder still read it.
        /// </summary>
        public BorderShape Shape;
        public Material rectMat;
        public Material circleMat;
        public Material rectTallMat;
        public Mesh rectMesh;
        public Mesh circleMesh;
        public Canvas thumbCanvas;

        // private
        private Border borderCanvas;
        /// <summary>
        /// Label text shown until SetTitle replaces it.
        /// </summary>
        private string titleText = "Elbevan";
        /// <summary>
        /// Set when a load is requested; CleanupWidget clears it so a reused widget loads its image
        /// again.
        /// </summary>
        private bool thumbnailLoaded = false;

        /// <summary>
        /// Sets and updates the border shape accordingly
        /// </summary>
        public BorderShape shape
        {
            set
            {
                Shape = value;
                // If a listed reference is missing, Shape is still stored but nothing visual
                // changes and an error is logged.
                if (rectMat != null && circleMat != null && rectMesh != null && circleMesh != null && title != null)
                {
                    // The canvas y scale is 1.667/1000 for every shape, while x is 1.0/1000 for
                    // rect, 1.667/1000 for circle and 2.98/1000 for tallrect. Tallrect reuses
                    // rectMesh with its own material.
                    switch (Shape)
                    {
                        case BorderShape.rect:
                            GetComponent<MeshFilter>().mesh = rectMesh;
                            GetComponent<Renderer>().material = rectMat;
                            thumbCanvas.transform.localScale = new Vector3(1.0f / 1000f, 1.667f / 1000f, 1.0f / 1000f); //make sure to apply the 1/1000 conversion factor because its designed to be 1 unit (1 meter) wide 
                            title.transform.localScale = Vector3.one;
                            title.alignment = TextAnchor.LowerLeft;
                            showInfoButton = false;
                            break;
                        case BorderShape.circle:
                            GetComponent<MeshFilter>().mesh = circleMesh;
                            GetComponent<Renderer>().material = circleMat;
                            thumbCanvas.transform.localScale = new Vector3(1.667f / 1000f, 1.667f / 1000f, 1.0f / 1000f); //make sure to apply the 1/1000 conversion factor because its designed to be 1 unit (1 meter) wide                             
                            // The circle title is stretched 1.6 times on x and centred.
                            title.transform.localScale = new Vector3(1.6f, 1f, 1f);
                            title.alignment = TextAnchor.MiddleCenter;
                            showInfoButton = false;
                            break;
                        case BorderShape.tallrect:
                            GetComponent<MeshFilter>().mesh = rectMesh;
                            GetComponent<Renderer>().material = rectTallMat;
                            thumbCanvas.transform.localScale = new Vector3(2.98f / 1000f, 1.667f / 1000f, 1.0f / 1000f); //make sure to apply the 1/1000 conversion factor because its designed to be 1 unit (1 meter) wide                             
                            title.transform.localScale = Vector3.one;
                            title.alignment = TextAnchor.MiddleCenter;
                            showInfoButton = false;
                            break;
                    }
                }
                else
                {
                    Logger.LogError("Thumbnail references improperly set in Unity editor.");
                }
            }
            get { return Shape; }
        }

        /// <summary>
        /// Sets the base-class texture size for thumbnails to 512 × 320.
        /// </summary>
        void Awake()
        {
            textureWidth = 512;
            textureHeight = 320;
        }

        public override void CleanupWidget()
        {
            // The base cleanup runs first; the local flag is then cleared so the next activation
            // reloads.
            base.CleanupWidget();
            thumbnailLoaded = false;
        }

        public override void SetActive(bool active)
        {
            // The thumbnail request and the title visibility are applied only on the first
            // activation with a non-empty url.
            if (url != string.Empty && !thumbnailLoaded)
            {
                SetThumbnail(url);
                thumbnailLoaded = true;

                if (showPersistentTitle)
                {
                    ShowTitle();
                }
                else
                { 
                    HideTitle();
                }
            }

            // Deactivation resets the two-state buttons through the base class.
            if (!active)
            {
                ResetTwoStateButtons(true);
            }

            // The collider stays enabled either way; an inactive thumbnail is marked
            // depthCursorOnly instead of losing its collider.
            depthCursorOnly = !active;
            gameObject.GetComponent<Collider>().enabled = true;
        }

        public override void ShowBorder(bool active)
        {
            // Only rect uses the "Border" pool entry; circle and tallrect both use "BorderCircle".
            if (active && showBorder)
            {
                // A border is taken from the pool once and reused on later calls until it is
                // hidden.
                if (borderCanvas == null)
                {
                    if(Shape == BorderShape.rect)
                        borderCanvas = ZionSingleton<ZionObjectPool>.Instance.Acquire("Border").GetComponent<Border>();
                    else
                        borderCanvas = ZionSingleton<ZionObjectPool>.Instance.Acquire("BorderCircle").GetComponent<Border>();
                }

                if(borderCanvas != null)
                    borderCanvas.SetBorder(transform, borderColor);
            }
            else
            {
                // Hiding, or having showBorder false, returns the border to the pool and clears
                // the reference so the next show takes a new one.
                if (borderCanvas != null)
                {
                    ZionSingleton<ZionObjectPool>.Instance.Release(borderCanvas.gameObject);
                    borderCanvas = null;
                }
            }
        }

        public override void SetColor(Color c)
        {
            // Tints both the mesh material and the title text.
            gameObject.GetComponent<Renderer>().material.color = c;
            title.color = c;
        }

        protected override void ShowTitle()
        {
            // Needs one of the two flags plus both title and titleVignette, though only title is
            // changed.
            if (showPersistentTitle || showTitle)
            {
                if (title != null && titleVignette != null)
                {
                    title.text = titleText;
                    title.enabled = true;
                }
            }
        }

        protected override void HideTitle()
        {
            // A persistent title is never hidden here.
            if (!showPersistentTitle && title != null && titleVignette != null)
            {
                title.enabled = false;
            }
        }

        protected override NavItemType GetNavItemType()
        {
            // rect, and any value not listed, maps to thumbrect.
            switch (Shape)
            {
                case BorderShape.tallrect:
                    return NavItemType.thumbtallrect;
                case BorderShape.circle:
                    return NavItemType.thumbcircle;
                default:
                    return NavItemType.thumbrect;
            }
        }


        //* Override for the ZionButton object
        public override float GazeTriggerTimeout()
        {
            // Zero means no override and gives the 3-second default; an override of 2 gives 2.
            return gazeTimeoutOverride != 0 ? gazeTimeoutOverride : 3f;
        }

        //Add a check for Unity becoming null
        public override void OnThumbnailReady(Texture thumb)
        {
            if (this == null)
            {
                return;
            }

            // After the image arrives, showTitle is cleared so the text title hides, unless
            // showPersistentTitle keeps it visible.
            gameObject.GetComponent<Renderer>().material.mainTexture = thumb;
            showTitle = false;
            HideTitle();
        }

        public override void SetTitle(string text)
        {
            // Only stores the text and turns the flag on; the label changes on the next ShowTitle
            // call.
            titleText = text;
            showTitle = true;
        }

        public override bool PlayAltSound()
        {
            // The alternate sound plays only when the current device enables two-state hover and
            // VR mode is on.
            return ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().EnableTwoStateHover() && ZionSingleton<ZionController>.Instance.vrmode;
        }

        /// <summary>
        /// Explicit implementations route event-system calls to the base-class handlers.
        /// </summary>
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) { OnPointerEnter(eventData); }
        void IPointerExitHandler.OnPointerExit(PointerEventData eventData) { OnPointerExit(eventData); }
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) { OnPointerClick(eventData); }

        void IZionTwoStateHoverEvents.OnTwoStateHoverEnter(PointerEventData eventData) { OnTwoStateHoverEnter(eventData); }
        void IZionTwoStateHoverEvents.OnTwoStateHoverExit(PointerEventData eventData) { OnTwoStateHoverExit(eventData); }
        void IZionTwoStateHoverEvents.OnTwoStateHoverClick(PointerEventData eventData) { OnTwoStateHoverClick(eventData); }
    }
}
