/*
 * Shows one line of UI text that becomes a looping marquee when it is wider than its box. The text
 * setter doubles over-long text with a spacer. Update then slides it left by scrollRate each
 * frame, but in VR mode only while the pointer hovers. When the pointer leaves, the text tweens
 * back to its start.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Elbevan.Zion
{
	public class ZionScrollingTextbox : MonoBehaviour, IPointerExitHandler, IPointerEnterHandler
	{
		const string spacer = "   -   \r";
		
		public RectTransform thisRect;
		public Text textObject;
		public bool scroll;
		public float scrollRate = 1.25f;
		
		private bool scrollHover = false;
		private float textWidth = 0;
		private float spacerWidth = 0;
		private float scrollPosition = 0;
		
		public string text
		{
			get { return textObject.text; }
			set
			{
				textObject.text = value;
				textWidth = textObject.preferredWidth;
				
				if(textWidth > thisRect.rect.width)
				{
					// Two copies with spacers let the scroll wrap after half the width without a
					// visible jump, because the second copy then sits where the first began.
					textObject.text = textObject.text + spacer + textObject.text + spacer;
					textWidth = textObject.preferredWidth;
				
					scrollPosition = textWidth/2;
					textObject.rectTransform.anchoredPosition = new Vector2(scrollPosition, 0);	

					scroll = true;
				}
				else
				{
					scrollPosition = textWidth/2;
					textObject.rectTransform.anchoredPosition = new Vector2(scrollPosition, 0);
					scroll = false;
				}
			}
		}

		void Awake()
		{
			string sceneText = textObject.text;
			textObject.text = spacer;
			spacerWidth = textObject.preferredWidth;
			textObject.text = sceneText;
		}

		void Update ()
		{
			if(scroll)	
			{	
				if(scrollHover || !ZionSingleton<ZionController>.Instance.vrmode)
				{
					textObject.rectTransform.anchoredPosition = new Vector2(scrollPosition, 0);
				
					// Once the position reaches zero, it moves forward by half the doubled width,
					// which shows the same frame again and keeps the loop seamless.
					if(scrollPosition <= 0)
					{
						scrollPosition += textWidth/2;
					}
				
					scrollPosition -= scrollRate;
				}
			}
		}

		public void OnPointerEnter(PointerEventData data)
		{
			scrollHover = true;
		}

		public void OnPointerExit(PointerEventData data)
		{
			scrollHover = false;
			scrollPosition = textWidth/2;
			DOTween.To(() => textObject.rectTransform.anchoredPosition.x , x => textObject.rectTransform.anchoredPosition = new Vector2(x , 0), scrollPosition, 0.5f);
		}
	}
}
