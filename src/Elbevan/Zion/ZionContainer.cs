/*
 * Base for panel containers. It holds an inner "LocalTransform" child that can move on its own,
 * plus an optional recenter button and "more" button. SetupRecenterButton takes its button from
 * the object pool, while SetMoreButton adopts a button passed in. ClearContainer resets both
 * buttons, returns them to the pool and moves the inner transform back to the origin, so a pooled
 * container starts without leftovers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Elbevan.Zion
{
    public class ZionContainer : MonoBehaviour
    {
        /// <summary>
        /// Found by name in Awake; buttons are parented to it, and subclasses move it.
        /// </summary>
        protected Transform localTransform;
        public ZionButtonRecenter recenterButton;
        public ZionMoreButton moreButton;

        void Awake()
        {
            localTransform = this.transform.Find("LocalTransform");
        }

        /// <summary>
        /// The button is given the gallery and index it refers back to, and position is local to
        /// localTransform.
        /// </summary>
        public void SetupRecenterButton(GalleryScroll galleryScroll, int index, Vector3 position)
        {
            GameObject buttonObject = ZionSingleton<ZionObjectPool>.Instance.Acquire("ToCenterButton");
            buttonObject.transform.SetParent(localTransform);
            buttonObject.transform.localPosition = position;
            buttonObject.transform.localRotation = Quaternion.identity;
            ZionButtonRecenter recenter = buttonObject.GetComponent<ZionButtonRecenter>();
            recenter.galleryScroll = galleryScroll;
            recenter.index = index;
            recenterButton = recenter;
        }

        public void ActivateRecenterButton(bool active)
        {
            if (recenterButton != null)
            {
                recenterButton.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// A null argument is ignored and any earlier button is kept; an adopted button starts
        /// hidden.
        /// </summary>
        public void SetMoreButton(ZionMoreButton moreButton, Color highlightColour)
        {
            if (moreButton != null)
            {
                this.moreButton = moreButton;
                this.moreButton.SetHighlightColour(highlightColour);
                this.moreButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// A playlistCount of -1 or less leaves the shown count unchanged. A button must already
        /// have been set through SetMoreButton.
        /// </summary>
        public void ActivateMoreButton(bool active, int playlistCount)
        {
            moreButton.gameObject.SetActive(active);

            if (playlistCount > -1)
            {
                moreButton.SetPlaylistCount(playlistCount);
            }
        }

        /// <summary>
        /// Colour and click callback are reset before pooling so the next user of each instance
        /// gets no state from this container. Nulling the fields makes ActivateRecenterButton do
        /// nothing afterwards.
        /// </summary>
        public void ClearContainer()
        {
            if (recenterButton != null)
            {
                recenterButton.highlightColour = Color.white;
                ZionSingleton<ZionObjectPool>.Instance.Release(recenterButton.gameObject);
                recenterButton = null;
            }

            if (moreButton != null)
            {
                moreButton.SetHighlightColour(Color.clear);
                moreButton.button.onPointerClickCallback = null;
                ZionSingleton<ZionObjectPool>.Instance.Release(moreButton.gameObject);
                moreButton = null;
            }

            localTransform.localPosition = Vector3.zero;
        }
    }
}
