// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners
// (AddListener/RemoveAllListeners/Invoke). Persistent (inspector) listeners do not exist here.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal readonly List<System.Delegate> listeners = new List<System.Delegate>();
        public void RemoveAllListeners() { listeners.Clear(); }
        // Listeners added or removed while the event runs take effect from the next Invoke, as in Unity.
        internal System.Delegate[] Snapshot() { return listeners.ToArray(); }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (UnityAction a in Snapshot()) a(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Snapshot()) a(arg0); }
    }
}
