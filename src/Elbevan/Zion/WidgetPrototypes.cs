/*
 * Takes a pooled object by id and places it under a parent with the given local position, rotation
 * and scale. It then starts setup of every widget element found inside it, passing along the
 * caller's data. If the pool returns nothing, null is returned and nothing else happens.
 */
namespace Elbevan.Zion
{
    using UnityEngine;

    public class WidgetPrototypes : MonoBehaviour 
    {
        public static GameObject Spawn(string id,
            string name,
            Transform parent,
            Vector3 position,
            Quaternion rotation,
            Vector3 scale,
            params object[] data)
        {
            var spawned = ZionSingleton<ZionObjectPool>.Instance.Acquire(id);
            if (spawned != null)
            {
                if (name != null)
                {
                    spawned.name = name;
                }
                var trans = spawned.transform;
                // Parent is set before the local values so that they are measured in the new
                // parent's space.
                trans.parent = parent;
                trans.localPosition = position;
                trans.localRotation = rotation;
                trans.localScale = scale;

                var elements = spawned.GetComponentsInChildren<IWidgetElement>();

                foreach(var element in elements)
                {
                    // Coroutines run on the pool singleton, because the static method has no
                    // component of its own to host them.
                    ZionSingleton<ZionObjectPool>.Instance.StartCoroutine(element.SetupWidgetElement(string.Empty, MarkupVersion.BaseVersion, null, data));
                }
               
                return spawned;
            }
            return null;
        }
    }
}
