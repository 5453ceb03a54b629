/*
 * Wraps one StreamRoller menu as a lobby panel. ActivatePanel focuses or unfocuses the menu and
 * crossfades the header graphics to the highlight colour or its transparent form. It also turns
 * the panel's collider off while active and back on when inactive. In VR a pointer entering the
 * panel asks the RollerPanels parent to activate it, and vertical swipes step the menu's rows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Elbevan.Zion {
    public class RollerPanel : MonoBehaviour, IZionSwipeHandler, IPointerEnterHandler, IWidgetElement {
        public RollerPanels panelsParent;
        public StreamRoller menu;
        public List<Graphic> headerGraphics = new List<Graphic>();
        public Color highlightColor = Color.white;

        public void ActivatePanel(bool active) {
            if (menu) {
                menu.Focused(active);
            }
            if (headerGraphics.Count > 0) {
                // Inactive keeps the RGB and sets alpha to 0, so headers fade out without a colour
                // jump. Fades take 0.25 s and ignore time scale.
                Color color = active ? highlightColor : new Color(highlightColor.r, highlightColor.g, highlightColor.b, 0);
                foreach (Graphic g in headerGraphics) {
                    g.CrossFadeColor(color, 0.25f, true, true);
                }
            }
            gameObject.GetComponent<Collider>().enabled = !active;
        }

        public void Setup(params object[] data) {
            // data[0] must be a Dictionary<string, object>. Any other type throws
            // InvalidCastException, and an empty array throws IndexOutOfRangeException.
            Dictionary<string, object> styleDict = (Dictionary<string, object>)data[0];
            if (styleDict.ContainsKey("color")) {
                highlightColor = HexToColor((string)styleDict["color"]);
            }
            // In VR mode the panel starts active after setup.
            if (ZionSingleton<ZionController>.Instance.vrmode) {
                ActivatePanel(true);
            }
        }

        public IEnumerator SetupWidgetElement(string layoutName, MarkupVersion markupVersion, Dictionary<string, object> styleDict, params object[] data) {
            Setup(data);
            yield return null;
        }

        public void ClearWidget() {

        }

        // The panel has nothing of its own to fade; its roller is a widget element and fades itself.
        public void Fade(float val) {
        }

        // Panel can only be activated by mouse hovering over it when in VR
        public void OnPointerEnter(PointerEventData data) {
            if (ZionSingleton<ZionController>.Instance.vrmode) {
                panelsParent.ActivatePanels(this);
            }
        }

        // Navigate through the rows of the panel
        public void OnSwipe(PointerEventData eventData, SwipeDirection direction) {
            // Down advances and Up goes back, each passing 0.5 to the menu. Other directions do
            // nothing.
            switch (direction) {
            case SwipeDirection.Down:
                if (menu != null) {
                    menu.Next(0.5f);
                }
                break;
            case SwipeDirection.Up:
                if (menu != null) {
                    menu.Previous(0.5f);
                }
                break;
            }
        }

        /// <summary>
        /// Reads the first six characters as RR, GG, BB hex pairs with alpha 255, so "FF8000" gives
        /// (255, 128, 0, 255). A leading '#' or fewer than six characters throws.
        /// </summary>
        private Color HexToColor(string hex) {
            byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            return new Color32(r, g, b, 255);
        }
    }
}
