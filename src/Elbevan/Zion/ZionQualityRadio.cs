/*
 * Makes four buttons act as a radio group for playback quality. Clicking one greys all four,
 * whitens the chosen one and sends a SetQuality message with the matching value through the
 * message center.
 */
using UnityEngine;

namespace Elbevan.Zion
{
	public class ZionQualityRadio : MonoBehaviour
	{
		public ZionButton low;
		public ZionButton med;
		public ZionButton high;
		public ZionButton auto;

		void Start()
		{
			// Assigned with =, so this replaces any click handler the buttons already had.
			low.onPointerClickCallback = ButtonSelect;
			med.onPointerClickCallback = ButtonSelect;
			high.onPointerClickCallback = ButtonSelect;
			auto.onPointerClickCallback = ButtonSelect;
		}

		void ButtonSelect(ZionButton button)
		{
			// Greying all four before whitening the clicked one leaves exactly one button white
			// after any click.
			ToggleAllButtons(false);
			ToggleButton(button, true);
			
			if(button == low)
			{
				ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.SetQuality,
					ZionMessageFormat.SetQualityValue, ZionMessageFormat.SetQualityValueLow);
			}
			else if(button == med)
			{
				ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.SetQuality,
					ZionMessageFormat.SetQualityValue, ZionMessageFormat.SetQualityValueMedium);
			}
			else if(button == high)
			{
				ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.SetQuality,
					ZionMessageFormat.SetQualityValue, ZionMessageFormat.SetQualityValueHigh);
			}
			else if(button == auto)
			{
				ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.SetQuality,
					ZionMessageFormat.SetQualityValue, ZionMessageFormat.SetQualityValueAuto);
			}
		}

		void ToggleButton(ZionButton button, bool active)
		{
			// Selection is shown only by tint: white for the chosen button, grey for the rest.
			var col = active ? Color.white : Color.grey;
			button.GetComponent<Renderer>().material.color = col;
		}

		void ToggleAllButtons(bool active)
		{
			ToggleButton(low, active);
			ToggleButton(med, active);
			ToggleButton(high, active);
			ToggleButton(auto, active);
		}

		public void Show(bool val)
		{
			gameObject.SetActive(val);
		}
	}
}
