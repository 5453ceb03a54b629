/*
 * Shows objectToReveal while the gaze reticle points near this object, fading it in and out.
 * Update compares directions each frame, flips the activated flag with hysteresis, steps opacity
 * toward 0 or 1, and calls UpdateOpacity only when opacity changed. UpdateOpacity writes the alpha
 * and deactivates the object at zero. SetEnabled switches the behaviour off.
 */
using UnityEngine;
using System;

namespace Elbevan.Zion
{
    public class RevealWithGaze : MonoBehaviour
    {
        public GameObject objectToReveal;
        public float revealDegrees = 9f;
        public float hideDegrees = 12f;

        private bool activated;
        private float opacity;

        private void Start()
        {
            UpdateOpacity();
        }

        private void Update()
        {
            // Compares the rotations that turn forward toward the reticle's position and toward
            // this object's position.
            float diff = Quaternion.Angle(Quaternion.FromToRotation(Vector3.forward, ZionSingleton<ZionGaze>.Instance.gazeReticle.transform.position),
                                          Quaternion.FromToRotation(Vector3.forward, this.transform.position));

            // Reveals below revealDegrees but hides only above hideDegrees, so a gaze between 9
            // and 12 degrees keeps the current state instead of flickering.
            if (!activated && diff < revealDegrees)
            {
                activated = true;
            }
            else if (activated && diff > hideDegrees)
            {
                activated = false;
            }

            float oldOpacity = opacity;

            if (activated)
            {
                // Opacity moves by one unit per second and stays within 0..1, so a full fade takes
                // about one second.
                opacity = Math.Min(1f, opacity + Time.deltaTime);
            }
            else
            {
                opacity = Math.Max(0f, opacity - Time.deltaTime);
            }

            if (opacity != oldOpacity)
            {
                UpdateOpacity();
            }
        }

        private void UpdateOpacity()
        {
            Renderer renderer = objectToReveal.GetComponent<Renderer>();
            if (renderer != null)
            {
                Color color = renderer.material.color;
                color.a = opacity;
                renderer.material.color = color;
            }

            // At Start opacity is 0, so the object begins inactive.
            objectToReveal.SetActive(opacity > 0);
        }

        public void SetEnabled(bool enabled)
        {
            this.enabled = enabled;

            if (!enabled)
            {
                objectToReveal.SetActive(false);
                opacity = 0;
            }
        }
    }
}
