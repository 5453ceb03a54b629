/*
 * Fades the renderer's "_Alpha" in and out in a loop. fTimeCount advances by a fixed fDeltaTime
 * each frame rather than by elapsed time. The loop starts by fading out, since isAscending begins
 * false.
 */
using UnityEngine;

namespace Elbevan.Zion
{
    public class SocialScreenFading : MonoBehaviour
    {
        private float fTimeCount;
        public int coolDownThreshold = 1000;
        public int coolDownFrame;
        private bool isAscending = false;

        public float fThreshold = 1.0f;
        public float fDeltaTime = 0.003f;

        void Start()
        {
            fTimeCount = 0;
            coolDownFrame = coolDownThreshold;
        }

        void Update()
        {
            GetComponent<Renderer>().material.SetFloat("_Alpha", CalcCurrentAlpha());

            // With the defaults (0.003 per frame, threshold 1.0) this passes after 334 frames,
            // then holds for coolDownThreshold frames. The counter keeps growing during the hold,
            // so CalcCurrentAlpha's clamps keep alpha at 1 or 0.
            if (fTimeCount > fThreshold)
            {
                if (coolDownFrame > 0) coolDownFrame--;
                else
                {
                    fTimeCount = 0;
                    coolDownFrame = coolDownThreshold;
                    isAscending = !isAscending;
                }
            }

            fTimeCount += fDeltaTime;
        }

        private float CalcCurrentAlpha()
        {
            if(isAscending) return (fTimeCount > 1.0f ? 1.0f : fTimeCount);
            else
            {
                float fAlpha = (fThreshold - fTimeCount);
                return (fAlpha < 0.0f ? 0.0f : fAlpha);
            }
        }

    }

}
