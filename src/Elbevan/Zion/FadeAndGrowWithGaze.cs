/*
 * Fades and scales this object by the pitch of the gaze reticle, inside a band worked out once in
 * Start from hotspotPositionHover. Start hides the object and records its scale. Each Update maps
 * the pitch inside the band to a fade that rises from 0 to 1 at the band's middle and falls back,
 * then drives alpha (if setAlpha) and scale from it. Outside the band nothing is written, so the
 * last alpha and scale stay.
 */
using UnityEngine;

namespace Elbevan.Zion
{
    public class FadeAndGrowWithGaze : MonoBehaviour
    {
        public float currentAlpha = 0f;
        public Vector4 hotspotPositionHover = new Vector4(135, 165, 0, 360);

        public bool setAlpha = true;

        private Vector2 fadeBounds = new Vector2();
        private float extendedFadeBounds = 15f;

        private Vector3 origScale;

        private FollowGazeYaw followGazeYaw;

        void Start()
        {

            this.gameObject.GetComponent<Renderer>().material.color = Color.clear;

            // With the defaults the band runs from 135-90-15 = 30 to 165-90+15 = 90 degrees.
            fadeBounds.x = hotspotPositionHover.x - 90 - extendedFadeBounds;
            fadeBounds.y = hotspotPositionHover.y - 90 + extendedFadeBounds;

            origScale = this.transform.localScale;
            followGazeYaw = transform.parent.gameObject.GetComponent<FollowGazeYaw>();

        }


        void Update()
        {

            Vector3 hudEulerAngles = ZionSingleton<ZionGaze>.Instance.gazeReticle.transform.rotation.eulerAngles;

            if (hudEulerAngles.x > fadeBounds.x && hudEulerAngles.x < fadeBounds.y)
            {
                // Dividing by half the band width gives 1 at the middle: with 30..90, a pitch of
                // 60 gives 1 and 75 gives 1.5, which the next line folds back to 0.5.
                float fade = (hudEulerAngles.x - fadeBounds.x) / (Mathf.Abs(fadeBounds.x - fadeBounds.y) / 2f);
                fade = fade > 1f ? 1f - (fade - 1f) : fade;
                currentAlpha = fade;
                if (setAlpha)
                {
                    Color newFade = new Color(1f, 1f, 1f, fade);
                    this.gameObject.GetComponent<Renderer>().material.color = newFade;
                }
                // Scale reaches full size once fade passes 0.5, so the object grows over the first
                // quarter of the band and shrinks over the last.
                float scaleMult = fade * 2f;
                if(scaleMult > 1f)
                {
                    scaleMult = 1f;
                }
                transform.localScale = origScale * scaleMult;
            }
        }
    }
}
