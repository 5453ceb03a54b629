/*
 * Container for a mosaic stream panel in a widget group. Focus changes go through ActivatePanel,
 * which passes focus to the mosaic, tints the title and header graphics, shows the more button
 * with the playlist count, and shows the recenter button only while unfocused. Moving the panel
 * tweens the inner localTransform instead of snapping a child.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace Elbevan.Zion
{
    public class ZionContainerMosaic : ZionContainer, IPointerEnterHandler, IWidgetGroupItem
    {
        private WidgetGroup widgetGroup = null;
        public StreamMosaic streamMosaic;
        public Graphic title;
        public List<ZionContainerGraphic> headerGraphics = new List<ZionContainerGraphic>();

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
        }

        /// <summary>
        /// streamMosaic must be set whenever there are header graphics, a more button or a recenter
        /// button, because those branches read it without a check.
        /// </summary>
        public void ActivatePanel(bool active)
        {
            if (streamMosaic)
            {
                streamMosaic.Focused(active);
            }

            if (title)
            {
                // An unfocused title is light grey (0.75, 0.75, 0.75) at full alpha.
                title.color = active ? Color.white : new Color(0.75f, 0.75f, 0.75f);
            }

            if (headerGraphics.Count > 0)
            {
                Color col = streamMosaic.highlightColor;
                Color altCol = Color.gray;

                Color finalCol = active ? col : altCol;

                foreach (var headerGraphic in headerGraphics)
                {
                    headerGraphic.ChangeColour(finalCol);
                }
            }

            if (moreButton)
            {
                ActivateMoreButton(active, streamMosaic.playlistItemCount);
            }

            if (recenterButton)
            {
                // The recenter button takes the highlight colour before it is shown or hidden.
                recenterButton.highlightColour = streamMosaic.highlightColor;
                ActivateRecenterButton(!active);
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

        /// <summary>
        /// A running tween on localTransform is killed before the new 0.5 s move starts, so two
        /// moves never run at once. ClearContainer later sets the position back to zero.
        /// </summary>
        public void WidgetTranslate(Vector3 target)
        {
            if (DOTween.IsTweening(localTransform))
            {
                DOTween.Kill(localTransform);
            }
            localTransform.DOLocalMove(target, 0.5f);
        }

        public void WidgetCollider(bool enable)
        {
            this.GetComponent<Collider>().enabled = enable;
        }
    }
}
