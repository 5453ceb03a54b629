/*
 * A volume slider that shows a second thumb at the hovered handler's position, carrying the
 * previewed level and icon. Start reads the theater manager's gaze-tracking flag once to decide
 * whether clicks update status. Enabling sets the enter handler and refreshes the slider through
 * the video UI, while disabling clears the handler and hides the thumb.
 */
namespace Elbevan.Zion
{
    using UnityEngine;

    public class ZionVolumeBar : ZionButtonSlider
    {
        public ZionVolumeBarThumb volumeSecondState;

        void Start()
        {
            if (ZionSingleton<ZionTheaterManager>.Instance.trackToGaze)
            {
                updateStatusOnClick = true;
            }
            else
            {
                updateStatusOnClick = false;
            }
        }        

        public override void OnEnable()
        {
            base.OnEnable();
            // Plain assignment replaces any handler already set, unlike adding one.
            onEnterHandler = OnEnterHandler;
            ZionSingleton<ZionTheaterManager>.Instance.videoUI.UpdateVolumeSlider();
        }

        public override void OnDisable()
        {
            base.OnDisable();
            onEnterHandler = null;
            volumeSecondState.gameObject.SetActive(false);
        }

        void OnEnterHandler(float newValue, float maximalValue, ZionButtonSlider slider, ZionButtonSliderHandler handler)
        {
            // Values at or below one eighth of the maximum snap to zero; for example, 12 of 100
            // gives 0 while 13 stays 13.
            var soundValue = newValue / maximalValue <= 0.125f ? 0f : newValue;

            volumeSecondState.gameObject.SetActive(true);
            volumeSecondState.targetVolume = soundValue;
            volumeSecondState.maxVolume = maximalValue;

            volumeSecondState.UpdateIcon(soundValue / maximalValue);

            volumeSecondState.transform.localPosition = handler.transform.localPosition;
            volumeSecondState.transform.localRotation = handler.transform.localRotation;
        }
    }
}
