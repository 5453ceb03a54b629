/*
 * Drives a slider that shows video playback progress and hands seek and preview work to a
 * thumbnail bar. Each frame, while the theater's video UI is active, it reads current and total
 * time from the media layer and fills the highlighted part up to the played fraction. Enabling
 * adds its hover handler to the slider's enter events, and disabling removes it and hides the
 * thumbnail bar.
 */
namespace Elbevan.Zion
{
    using UnityEngine;
    using System.Collections.Generic;

    public class ZionSeekbar : ZionButtonSlider
    {
        public ZionSeekThumbnailBar thumbnailBar;

        void Start()
        {
            updateStatusOnClick = false;
        }

        void Update()
        {
            UpdateVideoPlaybackStatus();
        }

        public void PerformSeek()
        {
            thumbnailBar.PerformSeek();
        }

        void UpdateVideoPlaybackStatus()
        {
            if (ZionSingleton<ZionTheaterManager>.Instance.videoUI.active)
            {
                var videoTime = 0f;
                var totalTime = 0f;
                ZionMedia.JMGetVideoTime(ref videoTime, ref totalTime);

                // A zero total time skips the update and avoids a division by zero.
                if (totalTime > 0)
                {
                    // The normal state covers the whole bar, and the highlighted state covers 0 to
                    // the played fraction; for example, 30 of 120 seconds gives 0.25.
                    SetStatus(0, 1, ZionButtonSliderHandler.Status.Normal);
                    SetStatus(0, videoTime / totalTime, ZionButtonSliderHandler.Status.Hilighted);
                }
            }

        }

        public void HideThumbnail()
        {
            thumbnailBar.HideThumbnail();
        }

        public void SeekCompleted()
        {
            thumbnailBar.HideThumbnail();
            UpdateVideoPlaybackStatus();
        }

        public void SetVideoProperty(Dictionary<string, object> jsonDict)
        {
            thumbnailBar.SetVideoProperty(jsonDict);
        }

        public override void OnEnable()
        {
            base.OnEnable();
            onEnterHandler += OnEnterHandler;
        }

        public override void OnDisable()
        {
            base.OnDisable();
            onEnterHandler -= OnEnterHandler;
            thumbnailBar.Show(false);
        }

        void OnEnterHandler(float newValue, float maximalValue, ZionButtonSlider slider, ZionButtonSliderHandler handler)
        {
            // One is subtracted before normalizing, so newValue 51 with maximalValue 100 gives
            // 0.5.
            var moveValue = (newValue - 1) / maximalValue;
            thumbnailBar.thumbnail.seekPercentValue = moveValue;
            thumbnailBar.SetNormalizedPosition(moveValue, slider, handler);
        }
    }
}
