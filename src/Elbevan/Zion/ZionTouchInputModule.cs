using UnityEngine;
using UnityEngine.EventSystems;

namespace Elbevan.Zion
{
    /// <summary>
    /// 2D-mode input module: a tap (a touch or mouse press released without dragging) clicks
    /// what lies under the pointer, seen through ZionGaze's event camera; a drag pans the view
    /// unless disablePan is set or the device disables touch panning.
    /// </summary>
    public class ZionTouchInputModule : BaseInputModule
    {
        /// <summary>Set by sliders while they are shown, so dragging on them does not turn the scene.</summary>
        public bool disablePan;

        PointerEventData pointer;
        bool pressed;
        bool dragging;
        Vector2 pressPosition;
        Vector2 lastPosition;

        static readonly ExecuteEvents.EventFunction<IZionHoverEvent> hoverFn = (h, d) => h.OnZionHover((PointerEventData)d);
        static readonly ExecuteEvents.EventFunction<IZionPriorityTapHandler> priorityTapFn = (h, d) => h.OnPriorityTap((PointerEventData)d);

        public override void Process()
        {
            ZionDeviceInterface device = ZionDeviceManager.Instance.GetCurrentDevice();
            Camera cam = ZionGaze.Instance.GetEventCamera();
            if (cam == null) {
                return;
            }
            if (pointer == null) {
                pointer = new PointerEventData(eventSystem);
            }
            Vector2 position = Input.mousePosition;

            if (Input.GetMouseButtonDown(0)) {
                pressed = true;
                dragging = false;
                pressPosition = lastPosition = position;
            } else if (pressed && Input.GetMouseButton(0)) {
                if (!dragging && (position - pressPosition).magnitude >= eventSystem.pixelDragThreshold) {
                    dragging = true;
                }
                if (dragging && !disablePan && !device.DisableTouchPan()) {
                    // Degrees per pixel from the camera's vertical field of view; the view follows
                    // the finger.
                    Vector2 delta = position - lastPosition;
                    float scale = cam.fieldOfView / Mathf.Max(1, cam.pixelHeight);
                    device.SetYawPitchOffsetDegrees(-delta.x * scale, delta.y * scale);
                }
                lastPosition = position;
            }

            if (pressed && Input.GetMouseButtonUp(0)) {
                pressed = false;
                if (!dragging && !ZionController.Instance.UserInteractionDisabled()) {
                    Vector2? devicePointer = device.GetPointerPosition();
                    Tap(ZionGazeInputModule.RaycastAt(eventSystem, pointer, devicePointer.HasValue ? devicePointer.Value : pressPosition));
                }
            }
        }

        void Tap(GameObject target)
        {
            GameObject priority = ExecuteEvents.GetEventHandler<IZionPriorityTapHandler>(target);
            if (priority != null) {
                ExecuteEvents.Execute(priority, pointer, priorityTapFn);
                return;
            }
            GameObject clickable = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            if (clickable == null) {
                return;
            }
            // As a touch does: enter and hover (sliders take their value from it), click, exit.
            HandlePointerExitAndEnter(pointer, target);
            ExecuteEvents.ExecuteHierarchy(target, pointer, hoverFn);
            pointer.pointerPress = clickable;
            pointer.pointerPressRaycast = pointer.pointerCurrentRaycast;
            ExecuteEvents.Execute(clickable, pointer, ExecuteEvents.pointerClickHandler);
            HandlePointerExitAndEnter(pointer, null);
        }

        public override void DeactivateModule()
        {
            base.DeactivateModule();
            pressed = false;
        }
    }
}
