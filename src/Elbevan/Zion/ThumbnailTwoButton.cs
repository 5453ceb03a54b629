/*
 * A pooled icon button that shows one of three textures chosen at Init and rests at the scale
 * captured there times a multiplier. It grows 20% on pointer enter, returns to rest on exit or
 * click, and then forwards the click to an assigned callback. Init must run before any pointer
 * event, because every handler multiplies the scale it captured, and Cleanup restores that scale
 * so the object can be reused.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Elbevan.Zion
{
    public class ThumbnailTwoButton : ZionButton, IPointerClickHandler, IPointerExitHandler, IPointerEnterHandler
    {
        public enum SecondStateButtonStyle
        {
            Play,
            Info,
            EnterWorld
        }

        public SecondStateButtonStyle secondStateButtonStyle;
        public bool active;
        public Texture playIcon;
        public Texture infoIcon;
        public Texture enterWorldIcon;
        /// <summary>
        /// Multiplier over the captured scale for the resting size; hover applies a further 1.2 on
        /// top of it.
        /// </summary>
        private float mButtonScale = 1f;
        private Vector3 mOriginalScale;

        public void Init(SecondStateButtonStyle style, float buttonScale = 1f)
        {
            Texture tex = null;
            switch (style)
            {
                case SecondStateButtonStyle.Play:
                    tex = playIcon;
                    break;
                case SecondStateButtonStyle.Info:
                    tex = infoIcon;
                    break;
                case SecondStateButtonStyle.EnterWorld:
                    tex = enterWorldIcon;
                    break;
            }

            GetComponent<Renderer>().material.mainTexture = tex;
            mButtonScale = buttonScale;
            // Captured before scaling so Cleanup and the handlers work from the unscaled size;
            // localScale 1 with buttonScale 0.6 rests at 0.6 and hovers at 0.72.
            mOriginalScale = transform.localScale;
            transform.localScale = mOriginalScale * mButtonScale;
        }

        void Start()
        {
            // Queue 3001 draws this material after anything in queue 3000 or below.
            gameObject.GetComponent<Renderer>().material.renderQueue = 3001;
        }
        
        public void Cleanup()
        {
            transform.localScale = mOriginalScale;
        }

        public override float GazeTriggerTimeout()
        {
            // A nonzero override wins; otherwise gaze must dwell 0.75 seconds.
            if (gazeTimeoutOverride != 0) return gazeTimeoutOverride;
            return 0.75f;
        }

        public override void OnPointerClick(PointerEventData data)
        {
            // Back to resting size first, so a click during hover does not leave the button
            // enlarged.
            transform.localScale = mOriginalScale * mButtonScale;
            base.OnPointerClick(data);

            if (onPointerClickCallback != null)
            {
                onPointerClickCallback(this);
            }
        }

        public override void OnPointerEnter(PointerEventData data)
        {
            transform.localScale = mOriginalScale * mButtonScale * 1.2f;
            base.OnPointerEnter(data);
        }
        
        public override void OnPointerExit(PointerEventData data)
        {
            transform.localScale = mOriginalScale * mButtonScale;
            base.OnPointerExit(data);
        }

        public delegate void OnPointerClickCallback(ThumbnailTwoButton button);
        public OnPointerClickCallback onPointerClickCallback;
    }
}
