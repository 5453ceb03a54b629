// Stand-in for Unity's UnityEngine.EventSystems: the EventSystem with its input modules and raycasters,
// pointer event data, the handler interfaces and ExecuteEvents, which really dispatches to the active,
// enabled components of a GameObject (and up its parents), as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is ignored in this stub; Unity's BaseEventData keeps it and
        /// exposes currentInputModule and selectedObject through it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
        public Vector2 position { get; set; }
        public InputButton button { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module;
        public float distance;
        public float index;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public void Clear() { this = default; }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> all = new List<BaseRaycaster>();
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
        protected override void OnEnable() { base.OnEnable(); if (!all.Contains(this)) all.Add(this); }
        protected override void OnDisable() { all.Remove(this); base.OnDisable(); }
    }

    public class PhysicsRaycaster : BaseRaycaster
    {
        protected LayerMask m_EventMask = -1;
        Camera m_EventCamera;

        public override Camera eventCamera
        {
            get { if (m_EventCamera == null) m_EventCamera = GetComponent<Camera>(); return m_EventCamera != null ? m_EventCamera : Camera.main; }
        }
        public LayerMask eventMask { get => m_EventMask; set => m_EventMask = value; }

        // Casts a ray through the event camera at the pointer's screen position against the colliders
        // on the camera's culling mask and the event mask, nearest first, within the camera's clip range.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Camera cam = eventCamera;
            if (cam == null) return;
            Ray ray = cam.ScreenPointToRay(eventData.position);
            // The ray length here is simply far minus near clip plane, and every pointer position
            // is cast; Unity divides that span by the ray direction's z and first drops pointers
            // outside the camera's pixel rect, so hits near the frustum edges or from off-screen
            // pointers can differ.
            foreach (RaycastHit hit in Physics.RaycastAll(ray, cam.farClipPlane - cam.nearClipPlane, cam.cullingMask & m_EventMask))
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = hit.collider.gameObject, module = this, distance = hit.distance,
                    worldPosition = hit.point, worldNormal = hit.normal, index = resultAppendList.Count,
                });
        }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();
        readonly List<BaseInputModule> m_SystemInputModules = new List<BaseInputModule>();

        public static EventSystem current => m_EventSystems.Count > 0 ? m_EventSystems[0] : null;
        /// <summary>
        /// Defaults to 5 in this stub; Unity's EventSystem starts its drag threshold at 10.
        /// </summary>
        public int pixelDragThreshold { get; set; } = 5;
        public BaseInputModule currentInputModule { get; private set; }

        public void UpdateModules()
        {
            m_SystemInputModules.Clear();
            foreach (var m in GetComponents<BaseInputModule>()) if (m.isActiveAndEnabled) m_SystemInputModules.Add(m);
        }

        // Orders hits as Unity does: the raycaster whose camera draws last first, then nearest first.
        static int RaycastComparer(RaycastResult a, RaycastResult b)
        {
            // Only camera depth, then distance, then index decide the order; Unity's comparer also
            // orders by the raycasters' sort and render order priorities and by the hits' sorting
            // layer, sorting order and depth, which changes results once UI raycasters are mixed
            // in.
            if (a.module != b.module)
            {
                Camera ca = a.module.eventCamera, cb = b.module.eventCamera;
                if (ca != null && cb != null && ca.depth != cb.depth) return cb.depth.CompareTo(ca.depth);
            }
            if (a.distance != b.distance) return a.distance.CompareTo(b.distance);
            return a.index.CompareTo(b.index);
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var module in BaseRaycaster.all.ToArray())
                if (module != null && module.IsActive()) module.Raycast(eventData, raycastResults);
            raycastResults.Sort(RaycastComparer);
        }

        protected override void OnEnable() { base.OnEnable(); m_EventSystems.Add(this); UpdateModules(); }
        protected override void OnDisable()
        {
            if (currentInputModule != null) { currentInputModule.DeactivateModule(); currentInputModule = null; }
            m_EventSystems.Remove(this);
            base.OnDisable();
        }

        void ChangeEventModule(BaseInputModule module)
        {
            if (currentInputModule == module) return;
            if (currentInputModule != null) currentInputModule.DeactivateModule();
            module.ActivateModule();
            currentInputModule = module;
        }

        // Each frame the first module that wants to run becomes current (it starts processing the next
        // frame); the current module processes the input.
        protected virtual void Update()
        {
            if (current != this) return;
            m_SystemInputModules.RemoveAll(m => m == null || !m.isActiveAndEnabled);
            foreach (var m in m_SystemInputModules) m.UpdateModule();
            bool changedModule = false;
            foreach (var m in m_SystemInputModules)
                if (m.IsModuleSupported() && m.ShouldActivateModule())
                {
                    if (currentInputModule != m) { ChangeEventModule(m); changedModule = true; }
                    break;
                }
            if (currentInputModule == null)
                foreach (var m in m_SystemInputModules)
                    if (m.IsModuleSupported()) { ChangeEventModule(m); changedModule = true; break; }
            if (!changedModule && currentInputModule != null) currentInputModule.Process();
        }
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        EventSystem m_EventSystem;
        protected EventSystem eventSystem => m_EventSystem != null ? m_EventSystem : (m_EventSystem = GetComponent<EventSystem>());

        protected override void OnEnable()
        {
            base.OnEnable();
            if (eventSystem != null) eventSystem.UpdateModules();
        }
        protected override void OnDisable()
        {
            if (eventSystem != null) eventSystem.UpdateModules();
            base.OnDisable();
        }

        public abstract void Process();
        public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;
        public virtual void DeactivateModule() { }
        public virtual void ActivateModule() { }
        public virtual void UpdateModule() { }
        public virtual bool IsModuleSupported() => true;

        protected static GameObject FindCommonRoot(GameObject g1, GameObject g2)
        {
            if (g1 == null || g2 == null) return null;
            for (var t1 = g1.transform; t1 != null; t1 = t1.parent)
                for (var t2 = g2.transform; t2 != null; t2 = t2.parent)
                    if (t1 == t2) return t1.gameObject;
            return null;
        }

        // Sends exit to the old hover chain and enter to the new one, up to their common parent.
        protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
        {
            if (newEnterTarget == null || currentPointerData.pointerEnter == null)
            {
                foreach (var h in currentPointerData.hovered.ToArray()) ExecuteEvents.Execute(h, currentPointerData, ExecuteEvents.pointerExitHandler);
                currentPointerData.hovered.Clear();
                if (newEnterTarget == null) { currentPointerData.pointerEnter = null; return; }
            }
            if (currentPointerData.pointerEnter == newEnterTarget && newEnterTarget) return;

            GameObject commonRoot = FindCommonRoot(currentPointerData.pointerEnter, newEnterTarget);
            if (currentPointerData.pointerEnter != null)
                for (var t = currentPointerData.pointerEnter.transform; t != null; t = t.parent)
                {
                    if (commonRoot != null && commonRoot.transform == t) break;
                    ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerExitHandler);
                    currentPointerData.hovered.Remove(t.gameObject);
                }
            currentPointerData.pointerEnter = newEnterTarget;
            for (var t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);
                currentPointerData.hovered.Add(t.gameObject);
            }
        }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit((PointerEventData)d);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick((PointerEventData)d);

        // Components of an active GameObject that implement T; behaviours only when active and enabled.
        static List<T> GetEventList<T>(GameObject go) where T : IEventSystemHandler
        {
            var list = new List<T>();
            if (go == null || !go.activeInHierarchy) return list;
            foreach (var h in go.GetComponents<T>())
                if (!(h is Behaviour b) || b.isActiveAndEnabled) list.Add(h);
            return list;
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = GetEventList<T>(target);
            foreach (var h in handlers)
            {
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root == null ? null : root.transform; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => GetEventList<T>(go).Count != 0;

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root == null ? null : root.transform; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }

    // Unity's standalone input module, as the Doorman scene's EventSystem uses it: a press and release of
    // the pointer (mouse or touch) over a button clicks it, through the event system's raycasters.
    public class StandaloneInputModule : BaseInputModule
    {
        PointerEventData data;
        GameObject pressed;
        readonly List<RaycastResult> hits = new List<RaycastResult>();

        /// <summary>
        /// Only hover enter and exit and left-button clicks are dispatched, read from
        /// Input.mousePosition and mouse button 0; Unity's module also sends pointer down, up,
        /// drag, scroll, submit and cancel events, processes touches on their own and manages
        /// selection, none of which reach handlers here.
        /// </summary>
        public override void Process()
        {
            data ??= new PointerEventData(eventSystem);
            data.position = Input.mousePosition;
            eventSystem.RaycastAll(data, hits);
            var hit = hits.FirstOrDefault(h => h.gameObject != null);
            data.pointerCurrentRaycast = hit;
            HandlePointerExitAndEnter(data, hit.gameObject);
            var handler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit.gameObject);
            if (Input.GetMouseButtonDown(0)) pressed = handler;
            if (Input.GetMouseButtonUp(0))
            {
                if (pressed != null && pressed == handler)
                {
                    data.pointerPress = handler;
                    ExecuteEvents.Execute(handler, data, ExecuteEvents.pointerClickHandler);
                }
                pressed = null;
            }
        }
    }
}
