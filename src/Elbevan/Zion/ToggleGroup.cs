/*
 * Swaps focus between the header navbar and the lobby panels in VR mode by tweening both at once.
 * The component sits on either object, and which one it is on decides the direction. Entering the
 * navbar moves it and the panels by their toggled offsets and shrinks the panels. Entering the
 * panels returns everything to the rest pose captured in Start. Each move also swaps which
 * collider is enabled. A VRMode message activates the panels and repositions the header items.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace Elbevan.Zion {
    // This class is responsible for animating the header and lobby trays 
    // to toggle between the two
    public class ToggleGroup : MonoBehaviour, IPointerEnterHandler {
        public GameObject navbar;
        public RollerPanels panels;

        // Defaults
        private Vector3 headerDefaultPosition;
        private Vector3 panelsDefaultPosition;
        private Vector3 panelsDefaultScale;

        // Toggled states
        public Vector3 headerToggledPosition = new Vector3(0f, -3f, -3f);
        public float headerToggledScale = 1f;
        /// <summary>
        /// Offsets and the scale factor apply to the Start defaults, so panels at (0, 0, 4) move to
        /// (0, 0, 7) and scale to 60% of their starting size with 0.6.
        /// </summary>
        public Vector3 panelsToggledPosition = new Vector3(0f, 0f, 3f);
        public float panelsToggledScale = 0.6f;

        private float animTime = 0.5f;

        private void Start() {
            // The rest pose is read once here. Every toggle target is computed from these values,
            // not the current transform, so repeated hovers never accumulate offsets.
            headerDefaultPosition = navbar.transform.localPosition;
            panelsDefaultPosition = panels.transform.localPosition;
            
            panelsDefaultScale = panels.transform.localScale;

            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnVRMode, OnVRMode);
        }

        public void OnPointerEnter(PointerEventData data) {
            NavBar headerContents = navbar.GetComponentInChildren<NavBar>();
            // Outside VR mode, hovering either object does nothing.
            if (ZionSingleton<ZionController>.Instance.vrmode) {
                if (this.gameObject == navbar) {
                    // Inserting every tween at time 0 makes the move and scale run together over
                    // animTime, 0.5 s.
                    Sequence navSequence = DOTween.Sequence();
                    navSequence.Insert(0, navbar.transform.DOLocalMove(headerDefaultPosition + headerToggledPosition, animTime));
                    navSequence.Insert(0, panels.transform.DOLocalMove(panelsDefaultPosition + panelsToggledPosition, animTime));
                    navSequence.Insert(0, panels.transform.DOScale(panelsDefaultScale * panelsToggledScale, animTime));
                    navSequence.Play();
                    // Only the side that just lost focus keeps an enabled collider, so the next
                    // hover over it triggers the reverse move.
                    navbar.GetComponent<Collider>().enabled = false;
                    panels.GetComponent<Collider>().enabled = true;
                    panels.ActivatePanels(false);
                    // Activate the header 
                    if (headerContents != null) {
                        headerContents.UpdateHeaderItemPositions(false, 1f);
                    }
                }
                else if (this.gameObject == panels.gameObject) {
                    Sequence navSequence = DOTween.Sequence();
                    navSequence.Insert(0, navbar.transform.DOLocalMove(headerDefaultPosition, animTime));
                    navSequence.Insert(0, panels.transform.DOLocalMove(panelsDefaultPosition, animTime));
                    navSequence.Insert(0, panels.transform.DOScale(panelsDefaultScale, animTime));
                    navSequence.Play();
                    navbar.GetComponent<Collider>().enabled = true;
                    panels.GetComponent<Collider>().enabled = false;
                    panels.ActivatePanels(true);
                    // Activate the header 
                    if (headerContents != null) {
                        headerContents.UpdateHeaderItemPositions(true, 1f);
                    }
                }
            }
        }

        /// <summary>
        /// Registered in Start with the message center. It activates the panels and sets the header
        /// items the same way the panels-focused branch does.
        /// </summary>
        public void OnVRMode (string messageType, System.Collections.Generic.Dictionary<string, object> jsonDict) {
            NavBar headerContents = navbar.GetComponentInChildren<NavBar>();
            // Move into position
            panels.ActivatePanels(true);
            if (headerContents != null) {
                headerContents.UpdateHeaderItemPositions(false, 1f);
            }
        }
    }
}
