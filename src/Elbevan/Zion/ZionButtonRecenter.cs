/*
 * Button that tells a GalleryScroll to move to this button's index, either on a direct click or
 * after the pointer has rested on it for the gaze timeout. In VR mode, hovering shows a canvas and
 * turns the icon to point toward the target relative to the scroll's active position. A DOTween
 * tween fills gazeIcon from 0 to 1. If the pointer leaves or clicks first, gazeClick is cleared
 * and the tween is completed, so its callback resets the fill without clicking a second time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;


namespace Elbevan.Zion
{
	//zion button that forces galleryscroll to move to its index
	public class ZionButtonRecenter : ZionResponder, IPointerClickHandler, IPointerExitHandler, IPointerEnterHandler
	{
		/**
		   @name Member Variables
		   */
		/** @{ */
		public GalleryScroll galleryScroll;
		public int index=0;
		public Canvas canvas;
		public Image icon;
		public Image gazeIcon;

		public Color highlightColour = Color.white;
		bool gazeClick = false;
		/** @} */
		
		private void Awake()
		{
			// Starting with zero fill also hides the canvas.
			UpdateGaze(0f);
		}

		//time it takes to press this button
		public override float GazeTriggerTimeout()
		{
			// A gazeTimeoutOverride of zero means the 2 second default is used.
			return (gazeTimeoutOverride==0 ? 2.0f : gazeTimeoutOverride);
		}
		
		public void UpdateGaze(float fill)
		{
			// The canvas is visible only while some fill is showing.
			canvas.enabled = (fill > 0.0f);
			gazeIcon.fillAmount = fill;
		}

		public  void OnPointerEnter( PointerEventData data ) {
			if(ZionSingleton<ZionController>.Instance.vrmode){
				// The icon is rotated 180 degrees about Y when this index lies before the active
				// position; otherwise it is left unrotated.
				if(index < galleryScroll.GetActivePosition()){
					icon.transform.localEulerAngles = new Vector3(0.0f,180.0f,.0f);
				}
				else{
					icon.transform.localEulerAngles = Vector3.zero;
				}

				canvas.enabled = true;
			}
			//fill gaze icon to 1 over time
			if(ZionSingleton<ZionController>.Instance.IsGazeTimeoutSelectionActive())
			{
				gazeIcon.color = highlightColour;

				gazeClick = true;
				// The fill lasts for the timeout minus the 0.5 s delay, so the total dwell equals
				// GazeTriggerTimeout; with the default, the fill runs for 1.5 s. The id gazeIcon
				// lets exit and click find this tween.
				DOTween.To(x => UpdateGaze(x), 0f, 1.0f, GazeTriggerTimeout()-0.5f)
					.SetDelay(0.5f)
					.SetEase(Ease.InQuad)
						.OnComplete(()=>{ 
							UpdateGaze(0.0f);
							if (gazeClick)
							{
								galleryScroll.TargetIndexClicked(index);
							}
							gazeClick = false;
						})
					.SetId(gazeIcon);

				
			}
		}

		//on exit complete the gaze tween and reset the gaze icon
		public  void OnPointerExit( PointerEventData data ) { 
			// gazeClick is cleared before the tween is completed, so its completion callback only
			// resets the fill.
			gazeClick = false;
			if(DOTween.IsTweening(gazeIcon)) DOTween.Complete(gazeIcon);
			UpdateGaze(0.0f);
		}

		public void OnPointerClick( PointerEventData data ) { 
			gazeClick=false;
			if(DOTween.IsTweening(gazeIcon)) DOTween.Complete(gazeIcon);
			UpdateGaze(0.0f);
			galleryScroll.TargetIndexClicked(index);
		}
		
		
		
		
	}
}
