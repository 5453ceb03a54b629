/*
 * Turns video-ready data into a seek preview. It reads how many thumbnails the atlas holds per row
 * and in total, then downloads the atlas. As the seek position moves, it picks the matching cell
 * and writes the hovered time over the total length. PerformSeek sends the thumbnail's stored
 * seekPercentValue as a Seek message.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace Elbevan.Zion
{
	public class ZionSeekThumbnailBar : MonoBehaviour, IPointerExitHandler
	{
		public ZionSeekThumbnail thumbnail;
		public ZionSeekbarSlider seekbar;

		public Text seekTime;

		/// <summary>
		/// A value of -1 in these three fields means no layout is known, and SetNormalizedPosition
		/// skips cell selection while totalNumber is -1.
		/// </summary>
		public int thumbnailPerRow = -1;
		public int totalRows = -1;
		public int totalNumber = -1;

		public void Start()
		{
			thumbnail.thumbsPerRow = thumbnailPerRow;
			thumbnail.totalRows = totalRows;
		}

		public void SetVideoProperty(Dictionary<string, object> jsonDict)
		{
			if(jsonDict.ContainsKey(ZionMessageFormat.OnVideoReadyThumbsPerRow) && jsonDict.ContainsKey(ZionMessageFormat.OnVideoReadyTotalThumbs))
			{
				// The values must be boxed longs: the cast unboxes to long, then narrows to int.
				thumbnailPerRow = (int) (long) jsonDict[ZionMessageFormat.OnVideoReadyThumbsPerRow];
				totalNumber = (int) (long) jsonDict[ZionMessageFormat.OnVideoReadyTotalThumbs];
				// Ceiling division: 25 thumbnails at 10 per row gives (25 + 9) / 10 = 3 rows.
				totalRows = (totalNumber + thumbnailPerRow - 1) / thumbnailPerRow;
			}
			else
			{
				totalNumber = thumbnailPerRow = totalRows = -1;
			}

			thumbnail.thumbsPerRow = thumbnailPerRow;
			thumbnail.totalRows = totalRows;

			var thumbnailAtlasUrl = ZionExtension.GetString(jsonDict, ZionMessageFormat.OnVideoReadyThumbPath, String.Empty);
			// The atlas is cleared first so the previous video's thumbnails do not show during the
			// download, and the download callback then sets the new texture.
			SetThumbnailAtlas(null);
			if(thumbnailAtlasUrl != null && thumbnailAtlasUrl != String.Empty)
			{
				ZionSingleton<ZionDownloadManager>.Instance.DownloadTexture(thumbnailAtlasUrl, delegate(string url, Texture2D tex) {
					SetThumbnailAtlas(tex);
				}, false);
			}
		}

		public void Show(bool isShown)
		{
			thumbnail.gameObject.SetActive(isShown);
		}

		public void HideThumbnail()
		{
			Show(false);
		}

		public void PerformSeek()
		{
			ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.Seek, ZionMessageFormat.SeekPercentage, thumbnail.seekPercentValue);
		}

		public virtual void SetThumbnailAtlas(Texture texture)
		{
			thumbnail.thumbnailAtlas = texture;
		}
		
		/// <summary>
		/// Positions the thumbnail at a normalized position of the thumbnail bar.
		/// Computes which image of the thumbnail atlas to display based on that normalized value.
		/// </summary>
		/// <param name="position">Position.</param>
		public void SetNormalizedPosition(float position, ZionButtonSlider slider, ZionButtonSliderHandler handler)
		{
			if(handler != null)
			{
				this.gameObject.transform.localPosition = handler.transform.localPosition;
				this.gameObject.transform.localRotation = handler.transform.localRotation;
			}

			if(totalNumber != -1)
			{
				// With 25 thumbnails and position 0.5, thumbNo is 12, which at 10 per row is
				// column 2 of row 1.
				int thumbNo = (int) (totalNumber * position);
				int xIndex = thumbNo % thumbnailPerRow;
				int yIndex = thumbNo / thumbnailPerRow;
				thumbnail.Set(xIndex, yIndex);
			}
			
			if(seekTime)
			{
				float currentTime = 0;
				float videoLength = 0;
				
				// Only the video length is used here; the current time is read and ignored.
				ZionMedia.JMGetVideoTime(ref currentTime, ref videoLength);
				
				TimeSpan ts = TimeSpan.FromSeconds(position * videoLength);
				TimeSpan length = TimeSpan.FromSeconds(videoLength);
				// Whole minutes count the hours in too, so 1:02:05 shows as 62:05.
				seekTime.text = string.Format("{0:D2}:{1:D2}/{2:D2}:{3:D2}",(int)ts.TotalMinutes, ts.Seconds, (int)length.TotalMinutes, length.Seconds);
			}
			
			Show(true);
		}

		public void OnPointerExit(PointerEventData data)
		{
			Show(false);
		}
	}
}
