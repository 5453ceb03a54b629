/*
 * Shows the volume marker icon, choosing one of four sprites by level and hiding itself when the
 * pointer leaves.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Elbevan.Zion
{
	public class ZionVolumeBarThumb : MonoBehaviour, IPointerExitHandler
	{
		public Image icon;
		public Sprite volMute;
		public Sprite volLow;
		public Sprite volMid;
		public Sprite volHigh;
		public float targetVolume, maxVolume;

		public void UpdateIcon(float level)
		{
			// The bands are: up to 0.1 mute, up to 0.4 low, up to 0.7 mid, and above that high, so
			// 0.5 shows mid.
			if(level <= 0.1f)
			{
				icon.sprite = volMute;
			} 
			else if(level > 0.1f && level <= 0.4f)
			{
				icon.sprite = volLow;
			}
			else if(level > 0.4f && level <= 0.7f)
			{
				icon.sprite = volMid;
			}
			else if(level > 0.7f)
			{
				icon.sprite = volHigh;
			}
		}

		public void OnPointerExit(PointerEventData data)
		{
			this.gameObject.SetActive(false);
		}
	}
}
