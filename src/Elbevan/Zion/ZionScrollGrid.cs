/*
 * Container for a scrolling stream panel in a widget group; besides the shared focus handling, it
 * turns vertical swipes into next and previous steps on the stream roller. Focus goes through
 * ActivatePanel, which passes it to the roller and, unless the roller shows its own background,
 * fades the header graphics to the highlight colour or to transparent. Swipe direction is flipped
 * when the current input device reports reversed scrolling.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace Elbevan.Zion
{
    public class ZionScrollGrid : ZionContainer, IZionSwipeHandler, IPointerEnterHandler, IWidgetGroupItem
    {
        private WidgetGroup widgetGroup = null;
        public StreamRoller streamRoller;
        public List<Graphic> headerGraphics = new List<Graphic>();

        // Use this for initialization
        void Start()
        {

        }

        public void ActivatePanel(bool active)
        {
            if (streamRoller)
            {
                streamRoller.Focused(active);
            }

            // When the roller shows a background, the header graphics are hidden whatever the
            // focus; otherwise they are turned on and cross-faded.
            if (streamRoller && headerGraphics.Count > 0)
            {
                if (streamRoller.showBackground)
                {
                    foreach (var headerGraphic in headerGraphics)
                    {
                        headerGraphic.enabled = false;
                    }
                }
                else
                {
                    foreach (var headerGraphic in headerGraphics)
                    {
                        headerGraphic.enabled = true;
                    }

                    Color highlight = streamRoller.highlightColor;
                    // Unfocused keeps the highlight's rgb at alpha 0, so (0, 0.6, 1, 1) becomes
                    // (0, 0.6, 1, 0), faded over 0.25 s while ignoring time scale.
                    Color col = active ? highlight : new Color(highlight.r, highlight.g, highlight.b, 0);
                    foreach (var headerGraphic in headerGraphics)
                    {
                        headerGraphic.CrossFadeColor(col, 0.25f, true, true);
                    }
                }
            }
        }

        public void OnPointerEnter(PointerEventData data)
        {
            if (ZionSingleton<ZionController>.Instance.vrmode
                && widgetGroup != null)
            {
                widgetGroup.WidgetGroupItemFocus(this);
            }
        }

        // IWidgetGroupItem
        public void SetWidgetGroup(WidgetGroup group)
        {
            widgetGroup = group;
        }

        public void OnWidgetFocus()
        {
            ActivatePanel(true);
        }

        public void OnWidgetUnfocus()
        {
            ActivatePanel(false);
        }

        public void WidgetTranslate(Vector3 target)
        {
            // Snaps the first child to target without a tween.
            this.transform.GetChild(0).localPosition = target;
        }

        public void WidgetCollider(bool enable)
        {
            this.GetComponent<Collider>().enabled = enable;
        }

        /// <summary>
        /// On a device without reversed scrolling, Down means next and Up means previous; a
        /// reversed device swaps them. Other directions and a missing roller do nothing.
        /// </summary>
        public void OnSwipe(PointerEventData eventData, SwipeDirection direction)
        {
            switch (direction)
            {
                case SwipeDirection.Down:
                    if (streamRoller != null)
                    {
                        if (ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().IsScrollReversed())
                        {
                            streamRoller.PreviousInputAction();
                        }
                        else
                        {
                            streamRoller.NextInputAction();
                        }
                    }
                    break;
                case SwipeDirection.Up:
                    if (streamRoller != null)
                    {
                        if (ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().IsScrollReversed())
                        {
                            streamRoller.NextInputAction();
                        }
                        else
                        {
                            streamRoller.PreviousInputAction();
                        }
                    }
                    break;
            }
        }
    }
}
