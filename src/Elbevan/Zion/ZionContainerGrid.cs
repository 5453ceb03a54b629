/*
 * Container for a stream grid panel in a widget group. The group focuses or unfocuses it, and that
 * passes focus to the stream container and fades the header graphics. In VR mode a pointer
 * entering the panel asks the group to focus it. The group moves the panel by shifting its first
 * child and toggles its collider, and the recenter button shows while the collider is off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace Elbevan.Zion
{
    public class ZionContainerGrid : ZionContainer, IPointerEnterHandler, IWidgetGroupItem
    {
        private WidgetGroup widgetGroup = null;
        public StreamContainer streamContainer;
        public List<Graphic> headerGraphics = new List<Graphic>();

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
        }

        /// <summary>
        /// Header graphics fade over 0.25 s, ignoring time scale and including alpha, to the
        /// stream's highlight colour when active or to the same colour at alpha 0. For example, (1,
        /// 0.5, 0, 1) fades to (1, 0.5, 0, 0) on unfocus. streamContainer must be set whenever
        /// headerGraphics is non-empty.
        /// </summary>
        public void ActivatePanel(bool active)
        {
            if (streamContainer)
            {
                streamContainer.Focused(active);
            }

            if (headerGraphics.Count > 0)
            {
                Color highlight = streamContainer.highlightColor;
                Color col = active ? highlight : new Color(highlight.r, highlight.g, highlight.b, 0);
                foreach (var headerGraphic in headerGraphics)
                {
                    headerGraphic.CrossFadeColor(col, 0.25f, true, true);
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
            // Moves the first child at once, without a tween.
            this.transform.GetChild(0).localPosition = target;
        }

        public void WidgetCollider(bool enable)
        {
            this.GetComponent<Collider>().enabled = enable;

            // The recenter button is shown exactly when the collider is off.
            ActivateRecenterButton(!enable);
        }
    }
}
