/*
 * Reveals an in-theater playback hotspot target by gaze. Start registers enter and exit handlers
 * for a spherical hotspot region and derives a pitch band from it. Update fades the target's alpha
 * as the gaze reticle's pitch moves through that band. The enter and exit handlers show or hide
 * the reticle while a video plays. The object stays inactive when local config hides video
 * controllers, or, through Show, outside VR mode or while the downloading or finished page is up.
 */
using UnityEngine;

namespace Elbevan.Zion
{
    public class PlaybackControlsHotspot : MonoBehaviour
    {
        public ZionButton target;
        public ZionTheaterVideoButtons playbackControls;
        public ZionSphericalHotSpot playbackHotspot;
        /// <summary>
        /// Region handed to the hotspot manager; its x and y also set the pitch band used for
        /// fading.
        /// </summary>
        public Vector4 hotspotPositionHover = new Vector4(135, 165, 0, 360);

        private FollowGazeYaw followGazeYaw;

        private Vector2 fadeBounds = new Vector2();
        private float extendedFadeBounds = 15;

        private void OnEnable()
        {
            if(ZionSingleton<LocalConfig>.Instance.hideVideoControllers)
            {
               this.gameObject.SetActive(false);
            }
        }

        void Start()
        {
            playbackHotspot = ZionSingleton<ZionHotSpotManager>.Instance.AddHotSpotHandlers( hotspotPositionHover, OnEnterPositionHotSpot, OnExitPositionHotSpot);
            target.gameObject.GetComponent<Renderer>().material.color = Color.clear;

            // With the defaults 135 and 165, this gives a band of 30 to 90 degrees, extended 15
            // degrees past each end.
            fadeBounds.x = hotspotPositionHover.x - 90 - extendedFadeBounds;
            fadeBounds.y = hotspotPositionHover.y - 90 + extendedFadeBounds;            
        }

        private void Update()
        {
            if(ZionSingleton<ZionTheaterManager>.Instance.inTheater 
            && playbackControls != null && !playbackControls.active)
            {
                Vector3 gazeRotation = ZionSingleton<ZionGaze>.Instance.gazeReticle.transform.rotation.eulerAngles;
                if(gazeRotation.x > fadeBounds.x && gazeRotation.x < fadeBounds.y)
                {
                    // Alpha rises from 0 to 1 over the first half of the band, then falls back.
                    // For the 30–90 band, pitch 45 gives 0.5, 60 gives 1, and 75 gives 1.5, which
                    // is mirrored to 0.5. Outside the band the last alpha stays.
                    float alpha = (gazeRotation.x - fadeBounds.x) / (Mathf.Abs(fadeBounds.x - fadeBounds.y) / 2);

                    // 2nd part of ternary reversed the opacity to get the mirrored gradient
                    alpha = alpha > 1 ? 1 - (alpha - 1) : alpha;
                    Color fadeColor = new Color(1,1,1, alpha);
                    target.gameObject.GetComponent<Renderer>().material.color = fadeColor;
                }
            }
        }

        private void OnEnterPositionHotSpot(ZionSphericalHotSpot hotspot)
        {
            if(ZionSingleton<ZionTheaterManager>.Instance.trackHotspotToGaze && ZionSingleton<ZionTheaterManager>.Instance.IsPlaying())
            {
                ZionSingleton<ZionGaze>.Instance.Show(true);
            }
        }

        private void OnExitPositionHotSpot(ZionSphericalHotSpot hotspot)
        {
            // The reticle stays visible while the playback controls are open.
            if(ZionSingleton<ZionTheaterManager>.Instance.trackHotspotToGaze 
            && ZionSingleton<ZionTheaterManager>.Instance.IsPlaying() 
            && playbackControls != null && !playbackControls.active)
            {
                ZionSingleton<ZionGaze>.Instance.Show(false);
            }
        }

        public void Show(bool show)
        {
            this.gameObject.SetActive(show 
                && ZionSingleton<ZionController>.Instance.vrmode 
                && !ZionSingleton<ZionTheaterManager>.Instance.videoDownloadingPage.gameObject.activeSelf
                && !ZionSingleton<ZionTheaterManager>.Instance.videoFinishedPage.gameObject.activeSelf);
        }
    }
}
