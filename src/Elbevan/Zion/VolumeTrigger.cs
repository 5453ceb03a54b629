using UnityEngine;
using UnityEngine.UI;

namespace Elbevan.Zion
{
	public class VolumeTrigger : ZionButtonGrow
	{
		public Image icon;
		public Image dolby;
		public Sprite volMute, volLow, volMid, volHigh;
		public bool showDolby;

		public void UpdateIcon(float val)
		{
			// Only an exact zero shows mute; a negative value matches no branch and the sprite
			// stays unchanged.
			if(val == 0)
			{
				icon.sprite = volMute;
			}
			else if(val > 0 && val <= 0.33f)
			{
				icon.sprite = volLow;
			}
			else if(val > 0.33f && val <= 0.66f)
			{
				icon.sprite = volMid;
			}
			else if(val > 0.66f)
			{
				icon.sprite = volHigh;
			}
		}

		public void ShowDolby(bool val)
		{
			showDolby = val;

			if(val == true)
			{
				// The icon shifts left to make room for the Dolby mark.
				icon.rectTransform.anchoredPosition = new Vector2(-0.2f, 0);
				dolby.enabled = true;
			}
			else
			{
				icon.rectTransform.anchoredPosition = Vector2.zero;
				dolby.enabled = false;
			}
		}
	}
}
