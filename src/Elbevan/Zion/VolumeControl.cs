using UnityEngine;
using UnityEngine.EventSystems;

namespace Elbevan.Zion
{
    /// <summary>
    /// Shows the volume bar only while the pointer is over this object.
    /// </summary>
    public class VolumeControl : MonoBehaviour, IPointerExitHandler, IPointerEnterHandler
    {
        public GameObject volumeBar;

        void Start()
        {
            // The bar starts hidden until the pointer first enters.
            Show(false);
        }

        void Update()
        {
        }

        private void Show(bool show)
        {
            // Renderers and colliders are toggled rather than deactivating the object, so a hidden
            // bar also takes no pointer hits.
            if (volumeBar)
            {
                // GetComponentsInChildren includes volumeBar's own transform.
                Transform[] allChildren = volumeBar.GetComponentsInChildren<Transform>();

                foreach (Transform child in allChildren)
                {
                    if (child.GetComponent<Renderer>() != null)
                    {
                        child.GetComponent<Renderer>().enabled = show;
                    }

                    if (child.GetComponent<Collider>() != null)
                    {
                        child.GetComponent<Collider>().enabled = show;
                    }
                }
            }
        }

        //Do this when the cursor enters the rect area of this selectable UI object.
        public virtual void OnPointerEnter(PointerEventData data)
        {
            Show(true);
        }

        //Do this when the cursor exits the rect area of this selectable UI object.
        public virtual void OnPointerExit(PointerEventData data)
        {
            Show(false);
        }
    }
}
