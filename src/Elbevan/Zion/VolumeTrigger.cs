/*
 * Switches a volume icon among four sprites by level, and optionally shows a Dolby badge, shifting
 * the icon left to make room.
 */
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

		public void UpdateIcon(float level)
		{
			// Exactly 0 is mute, up to 0.33 is low, up to 0.66 is mid, and above that is high. For
			// example, 0.5 gives mid, and a negative level leaves the sprite unchanged.
			if(level == 0)
			{
				icon.sprite = volMute;
			}
			else if(level > 0 && level <= 0.33f)
			{
				icon.sprite = volLow;
			}
			else if(level > 0.33f && level <= 0.66f)
			{
				icon.sprite = volMid;
			}
			else if(level > 0.66f)
			{
				icon.sprite = volHigh;
			}
		}

		public void ShowDolby(bool show)
		{
			showDolby = show;

			if(show == true)
			{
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
