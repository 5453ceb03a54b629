/*
 * Runs the volume bar. Hovering maps the pointer to a 0–1 slider value, and each value change
 * moves the volume icon and updates its sprite. The volume button, or a click on the bar when the
 * video UI allows it, applies the last stored value. UpdateVolume lets outside code set the bar,
 * and panning is blocked while enabled outside VR mode.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Elbevan.Zion
{
	public class ZionVolumeSlider : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IZionHoverEvent
	{
		
		public GameObject parent;
		public Slider parentSlider;
		public Image volumeFill;
		public ZionVolumeBarThumb volumeIcon;
		public ZionButton volumeButton;
		
		private float _volumeValue;
		
		void Start()
		{
			volumeButton.onPointerClickCallback = OnVolumeButtonClick;
		}

		void OnEnable()
		{
			if(!ZionSingleton<ZionController>.Instance.vrmode)
			{
				//Disable panning in 2D mode so we don't rotate the scene
				ZionSingleton<ZionController>.Instance.touchInputModule.disablePan = true;
			}
		}

		void OnDisable()
		{
			ZionSingleton<ZionController>.Instance.touchInputModule.disablePan = false;
		}

		public void OnPointerEnter(PointerEventData data)
		{
			volumeIcon.gameObject.SetActive(true);
		}

		public void OnPointerClick(PointerEventData data)
		{
			if(ZionSingleton<ZionTheaterManager>.Instance.videoUI.clickOnVolumeBarUpdates)
			{
				OnVolumeButtonClick(null);
			}
		}

		public void OnZionHover(PointerEventData data)
		{
			var localPos = transform.InverseTransformPoint(data.pointerCurrentRaycast.worldPosition);
			var sliderWidth = parentSlider.fillRect.rect.size.x;
			// This uses the seek bar's mapping: x = -100 on a 200-wide bar gives (100 - 100) / 200
			// = 0.
			float volPercentage = (sliderWidth/2 + localPos.x) / sliderWidth;
			parentSlider.value = volPercentage;

		}

		public void OnVolumeSliderValueChange()
		{
			_volumeValue = parentSlider.value;
			var sliderWidth = parentSlider.fillRect.rect.size.x;
			float posX = _volumeValue * sliderWidth - sliderWidth/2;
			volumeIcon.transform.localPosition = new Vector3(posX * parentSlider.transform.localScale.x, 0f, 0f);
			volumeIcon.UpdateIcon(_volumeValue);
		}
		
		private void OnVolumeButtonClick(ZionButton button)
		{
			// Values at or below 0.01 mute instead of sending a near-zero volume; otherwise the
			// sound is unmuted and the level is sent as a SetVolume message.
			if(_volumeValue <= 0.01f)
			{
				ZionSingleton<ZionTheaterManager>.Instance.videoUI.MuteVolume(true);
			}
			else
			{
				ZionSingleton<ZionTheaterManager>.Instance.videoUI.MuteVolume(false);
				ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.SetVolume,
					ZionMessageFormat.SetVolumeValue, _volumeValue);
			}
			ZionSingleton<ZionTheaterManager>.Instance.videoUI.UpdateVolumeSlider(_volumeValue);
		}
		
		public void Show(bool val)
		{
			parent.SetActive(val);
		}
		
		public void UpdateVolume(float level)
		{
			// The same 0.01 threshold snaps tiny levels to zero, so the slider and fill both read
			// as empty.
			var vol = level <= 0.01f ? 0f : level;
			parentSlider.value = vol;
			volumeFill.fillAmount = vol;
		}
	}
}
