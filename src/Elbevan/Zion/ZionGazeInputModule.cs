using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Elbevan.Zion
{
    /// <summary>
    /// VR-mode input module: the gaze ray (through the centre of ZionGaze's event camera, or the
    /// device's pointer) picks the object under the reticle; the device's triggers, or dwelling for
    /// the responder's GazeTriggerTimeout, click it. Only what ZionWhitelist allows is hit, and no
    /// event is sent while ZionController.UserInteractionDisabled().
    /// </summary>
    public class ZionGazeInputModule : BaseInputModule
    {
        public delegate void OnNullClick();
        public delegate void GlobalSwipeListener(SwipeDirection direction);

        /// <summary>Runs on a click over nothing clickable, when the whitelist permits null clicks.</summary>
        public OnNullClick onNullClick;
        /// <summary>Told of every swipe, whatever the gaze is on.</summary>
        public GlobalSwipeListener globalSwipeListener;

        public bool GazeOverObject { get; private set; }
        public Vector3 GazeHit { get; private set; }

        PointerEventData pointer;
        PointerEventData tapPointer;
        GameObject twoStateTarget;
        GameObject dwellTarget;
        float dwellStart;
        bool dwellDone;

        static readonly List<RaycastResult> results = new List<RaycastResult>();
        static readonly ExecuteEvents.EventFunction<IZionHoverEvent> hoverFn = (h, d) => h.OnZionHover((PointerEventData)d);
        static readonly ExecuteEvents.EventFunction<IZionPriorityTapHandler> priorityTapFn = (h, d) => h.OnPriorityTap((PointerEventData)d);
        static readonly ExecuteEvents.EventFunction<IZionTwoStateHoverEvents> twoStateEnterFn = (h, d) => h.OnTwoStateHoverEnter((PointerEventData)d);
        static readonly ExecuteEvents.EventFunction<IZionTwoStateHoverEvents> twoStateExitFn = (h, d) => h.OnTwoStateHoverExit((PointerEventData)d);
        static readonly ExecuteEvents.EventFunction<IZionTwoStateHoverEvents> twoStateClickFn = (h, d) => h.OnTwoStateHoverClick((PointerEventData)d);

        public override void Process()
        {
            ZionController controller = ZionController.Instance;
            ZionDeviceInterface device = ZionDeviceManager.Instance.GetCurrentDevice();
            ZionGaze gaze = ZionGaze.Instance;
            Camera cam = gaze.GetEventCamera();
            if (cam == null) {
                return;
            }
            if (pointer == null) {
                pointer = new PointerEventData(eventSystem);
                tapPointer = new PointerEventData(eventSystem);
            }

            Vector2? devicePointer = device.GetPointerPosition();
            GameObject hit = RaycastAt(eventSystem, pointer, devicePointer.HasValue ? devicePointer.Value : new Vector2(cam.pixelWidth * 0.5f, cam.pixelHeight * 0.5f));
            GazeOverObject = hit != null;
            if (GazeOverObject) {
                GazeHit = pointer.pointerCurrentRaycast.worldPosition;
            }

            bool blocked = controller.UserInteractionDisabled();
            GameObject target = blocked ? null : hit;
            HandlePointerExitAndEnter(pointer, target);
            GameObject clickable = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            gaze.isOnObject = GazeOverObject;
            if (gaze.overGameObject != clickable) {
                gaze.overGameObject = clickable;
            }
            SetTwoStateTarget(device.EnableTwoStateHover() ? ExecuteEvents.GetEventHandler<IZionTwoStateHoverEvents>(target) : null);
            if (target != null) {
                ExecuteEvents.ExecuteHierarchy(target, pointer, hoverFn);
            }

            SwipeDirection? swipe = (!blocked && device.SwipeIsEnabled() && device.ShouldUseSwipe()) ? device.GetInputDirectionDown() : null;
            if (swipe.HasValue) {
                SwipeDirection direction = swipe.Value;
                if (target != null) {
                    ExecuteEvents.ExecuteHierarchy<IZionSwipeHandler>(target, pointer, (h, d) => h.OnSwipe((PointerEventData)d, direction));
                }
                if (globalSwipeListener != null) {
                    globalSwipeListener(direction);
                }
            }

            bool tap = Input.GetMouseButtonDown(0);
            bool click = !blocked && ((device.KeyboardIsTrigger() && controller.GetKeyDown(ZionKey.KeyboardSelectorKey))
                || (device.MouseClickIsTrigger() && tap)
                || (device.ScreenTapIsTrigger() && (tap || device.GetTouchDown()))
                || (device.DeviceInputIsTrigger() && device.GetTriggerDown()));

            // Dwell: the same clickable under the gaze for its responder's timeout clicks it; it
            // clicks again only if the responder allows repeat selection.
            ZionResponder responder = clickable != null ? clickable.GetComponent<ZionResponder>() : null;
            if (clickable != dwellTarget) {
                dwellTarget = clickable;
                dwellStart = Time.time;
                dwellDone = false;
            } else if (!blocked && responder != null && !dwellDone && controller.IsGazeTimeoutSelectionActive()
                && Time.time - dwellStart >= responder.GazeTriggerTimeout()) {
                click = true;
                tap = false;
            }

            if (click) {
                dwellStart = Time.time;
                dwellDone = responder != null && !responder.RepeatSelectionAllowed();
                Click(target, clickable, tap);
            }
        }

        void Click(GameObject target, GameObject clickable, bool tap)
        {
            // A tap on the screen goes first to a priority-tap handler under the finger, then to
            // one on the gazed object.
            GameObject priority = tap ? ExecuteEvents.GetEventHandler<IZionPriorityTapHandler>(RaycastAt(eventSystem, tapPointer, Input.mousePosition)) : null;
            if (priority != null) {
                ExecuteEvents.Execute(priority, tapPointer, priorityTapFn);
                return;
            }
            priority = ExecuteEvents.GetEventHandler<IZionPriorityTapHandler>(target);
            if (priority != null) {
                ExecuteEvents.Execute(priority, pointer, priorityTapFn);
            } else if (twoStateTarget != null && (clickable == null || clickable == twoStateTarget)) {
                // In two-state hover the item itself only takes the hover click; its second-state
                // buttons are clicked as usual.
                ExecuteEvents.Execute(twoStateTarget, pointer, twoStateClickFn);
            } else if (clickable != null) {
                pointer.pointerPress = clickable;
                pointer.pointerPressRaycast = pointer.pointerCurrentRaycast;
                ExecuteEvents.Execute(clickable, pointer, ExecuteEvents.pointerClickHandler);
            } else if (onNullClick != null && ZionWhitelist.Instance.NullClickIsWhitelisted()) {
                onNullClick();
            }
        }

        void SetTwoStateTarget(GameObject handler)
        {
            if (handler == twoStateTarget) {
                return;
            }
            if (twoStateTarget != null) {
                ExecuteEvents.Execute(twoStateTarget, pointer, twoStateExitFn);
            }
            twoStateTarget = handler;
            if (handler != null) {
                ExecuteEvents.Execute(handler, pointer, twoStateEnterFn);
            }
        }

        public override void DeactivateModule()
        {
            base.DeactivateModule();
            if (pointer != null) {
                HandlePointerExitAndEnter(pointer, null);
                SetTwoStateTarget(null);
            }
            dwellTarget = null;
            GazeOverObject = false;
            if (ZionGaze.HasInstance() && ZionGaze.Instance.overGameObject != null) {
                ZionGaze.Instance.overGameObject = null;
            }
        }

        /// <summary>
        /// Raycasts through the event system at a screen position and keeps the nearest hit that
        /// the whitelist lets through in data.pointerCurrentRaycast; returns its object or null.
        /// </summary>
        internal static GameObject RaycastAt(EventSystem system, PointerEventData data, Vector2 position)
        {
            data.position = position;
            results.Clear();
            system.RaycastAll(data, results);
            foreach (RaycastResult result in results) {
                if (result.gameObject != null && IsWhitelisted(result.gameObject)) {
                    data.pointerCurrentRaycast = result;
                    return result.gameObject;
                }
            }
            data.pointerCurrentRaycast = new RaycastResult();
            return null;
        }

        /// <summary>
        /// An empty top layer restricts nothing; otherwise the object or a parent must be in the
        /// top layer or in the always-raycastable overrides.
        /// </summary>
        internal static bool IsWhitelisted(GameObject go)
        {
            ZionWhitelist whitelist = ZionWhitelist.Instance;
            List<GameObject> topLayer = whitelist.GetWhitelist();
            if (topLayer == null || topLayer.Count == 0) {
                return true;
            }
            for (Transform t = go.transform; t != null; t = t.parent) {
                if (topLayer.Contains(t.gameObject) || whitelist.GetWhitelistOverride().Contains(t.gameObject)) {
                    return true;
                }
            }
            return false;
        }
    }
}
