/*
 * Runs the video seek bar. Each frame it fills the playback bar from the media's current time.
 * Hovering, or moving the slider in 2D mode, maps the pointer to a 0–1 seek value that moves and
 * updates the thumbnail preview. The seek button, or a click on the bar when the video UI allows
 * it, acts on the last value. While enabled outside VR mode, it also blocks touch panning.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Elbevan.Zion
{
	public class ZionSeekbarSlider : MonoBehaviour, IPointerClickHandler, IZionHoverEvent, IPointerEnterHandler
	{
		public GameObject parent;
		public Slider parentSlider;
		public Image playbackFill;
		public ZionSeekThumbnailBar thumbnail;
		
		public ZionButton seekButton;
		
		private float seekValue;

		void Start()
		{
			seekButton.onPointerClickCallback = OnSeekButtonClick;
		}
		
		void Update ()
		{	
			if(ZionSingleton<ZionTheaterManager>.Instance.videoUI.active)
			{
				float currentTime = 0, length = 0;
				
				ZionMedia.JMGetVideoTime(ref currentTime, ref length);
		
				// A zero length would divide by zero, so in that case the fill is left unchanged.
				if(length > 0) 
				{
					playbackFill.fillAmount = currentTime/length;
				}
			}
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
			// This is checked first so disabling does not reach the controller through Instance
			// when no instance exists.
			if(ZionSingleton<ZionController>.HasInstance())
			{
				ZionSingleton<ZionController>.Instance.touchInputModule.disablePan = false;
			}
		}

		public void OnPointerEnter(PointerEventData data)
		{
			thumbnail.Show(true);
		}

		public void OnPointerClick(PointerEventData data)
		{
			if(ZionSingleton<ZionTheaterManager>.Instance.videoUI.clickOnSeekbarSeeks)
			{
				OnSeekButtonClick(null);
			}
		}

		public void OnZionHover(PointerEventData data)
		{
			var localPos = transform.InverseTransformPoint(data.pointerCurrentRaycast.worldPosition);
			var sliderWidth = parentSlider.fillRect.rect.size.x;
			// Local x is measured from the bar's centre, so half the width is added: on a 200-wide
			// bar, x = 50 gives (100 + 50) / 200 = 0.75.
			float seek = (sliderWidth/2 + localPos.x) / sliderWidth;
			parentSlider.value = seek;
			
			//move thumbnail to the mouse position
			thumbnail.transform.localPosition = new Vector3(localPos.x * parentSlider.transform.localScale.x, 0f, 0f);
			thumbnail.SetNormalizedPosition(seek, null, null);
			seekValue = seek;
		}

		public void OnSliderSeek()
		{
			//this will be called in 2d mode
			if(!ZionSingleton<ZionController>.Instance.vrmode)
			{
				//update thumbnail position to the slider value
				seekValue = parentSlider.value;
				var sliderWidth = parentSlider.fillRect.rect.size.x;
				// This reverses the hover mapping: 0.75 on a 200-wide bar gives 150 - 100 = 50
				// from the centre, which is then multiplied by the slider's x scale.
				float posX = seekValue * sliderWidth - sliderWidth/2;
				thumbnail.transform.localPosition = new Vector3(posX * parentSlider.transform.localScale.x, 0f, 0f);
				thumbnail.SetNormalizedPosition(seekValue, null, null);
			}
		}

		private void OnSeekButtonClick(ZionButton button)
		{
			// A seek value of exactly 1.0, the far end, stops the video instead of seeking.
			if(seekValue == 1.0f)
			{
				ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.StopVideo);
			}
			else
			{
				ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.Seek,
					ZionMessageFormat.SeekPercentage, seekValue);

				// With trackToGaze set, playback is also resumed after the seek.
				if(ZionSingleton<ZionTheaterManager>.Instance.trackToGaze)
				{
					ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.ResumeVideo);
				}
			}
		}

		public void Show(bool val)
		{
			parent.SetActive(val);
		}

		public void SetVideoProperty(Dictionary<string, object> jsonDict)
		{
			thumbnail.SetVideoProperty(jsonDict);
		}
	}
}
