/*
 * Briefly flashes a logo over paused video. Start hides the child renderer at zero alpha and turns
 * gaze following off; Show pauses playback, fades the logo in, then fades it out and resumes
 * playback.
 */
using UnityEngine;
using DG.Tweening;

namespace Elbevan.Zion
{
    public class AtmosLogo : MonoBehaviour
    {
        private Renderer atmosLogoRenderer;
        private FollowGazeYaw follow;

        void Start()
        {
            atmosLogoRenderer = transform.Find("AtmosLogoTarget").GetComponent<Renderer>();
            follow = GetComponent<FollowGazeYaw>();

            atmosLogoRenderer.material.color = new Color(1, 1, 1, 0);
            atmosLogoRenderer.enabled = false;

            if(follow){ follow.enabled = false; }
        }

        public void Show()
        {
            // Pause video
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.PauseVideo);

            if(follow){ follow.enabled = true; }
            atmosLogoRenderer.enabled = true;
            atmosLogoRenderer.material.DOFade(1, 0.25f);
            // Both tweens act on the same alpha, and this one waits 2 s. The logo fades in over
            // 0–0.25 s, holds, and fades out over 2–2.5 s; only then is video resumed.
            atmosLogoRenderer.material.DOFade(0, 0.5f).SetDelay(2).OnComplete(() => {
                if(follow){ follow.enabled = false; }

                // Resume video
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.ResumeVideo);

                atmosLogoRenderer.enabled = false;
            });
        }

    }
}
