/*
 * Each frame, raycasts through the gaze reticle's screen point and, when this object's collider is
 * hit first, passes its local position to the reset target's Animate once per gaze.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Elbevan.Zion
{
    public class FrontOrientationIndicatorTarget : MonoBehaviour
    {
        public ResetOrientationTargetLobby resetOrientationTarget;

        private bool shouldAnimate = true;

        void Update()
        {
            if (!ZionSingleton<ZionGaze>.HasInstance() || !ZionSingleton<ZionGaze>.Instance.isActiveAndEnabled)
            {
                return;
            }

            Vector2 reticleScreenPosition =
                ZionSingleton<ZionGaze>.Instance.GetEventCamera().WorldToScreenPoint(ZionSingleton<ZionGaze>.Instance.gazeReticle.transform.position);

            RaycastHit hit;

            Ray ray = ZionSingleton<ZionGaze>.Instance.GetEventCamera().ScreenPointToRay(reticleScreenPosition);
            
            // On a miss, hit holds no collider, so isGazedAt comes out false.
            Physics.Raycast(ray, out hit);

            bool isGazedAt = hit.collider != null && hit.collider.gameObject == gameObject;

            if (shouldAnimate && isGazedAt)
            {
                shouldAnimate = false;
                resetOrientationTarget.Animate(transform.localPosition);
            }
            else if (!isGazedAt)
            {
                // Rearms only after the gaze leaves, so a gaze held on this object calls Animate
                // just once.
                shouldAnimate = true;
            }
        }
    }
}
