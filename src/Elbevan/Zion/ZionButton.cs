/*
 * Runs a pointer or gaze button. When gaze-timeout selection is active, pointer enter borrows a
 * pooled selection indicator, fits it to the button's shape and tweens its fill from 0 to 1 over
 * GazeTriggerTimeout. The tween uses the indicator as its id. Exit and click complete that tween,
 * which resets the fill to 0, return the indicator to the pool and clear the field, so the next
 * enter acquires a fresh one. Each handler ends by calling its callback when one is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace Elbevan.Zion
{
public class ZionButton : ZionResponder, IPointerClickHandler, IPointerExitHandler, IPointerEnterHandler {
	public GameObject selectionIndicator;
	public SelectionIndicator.IndicatorShape indicatorShape;
	public bool pillShaped;
	
	/// <summary>
	/// A secret button never acquires an indicator from the pool, but its enter callback still
	/// runs.
	/// </summary>
	public bool secret = false;
	
	public OnPointerClickCallback onPointerClickCallback;
	public OnPointerExitCallback onPointerExitCallback;
	public OnPointerEnterCallback onPointerEnterCallback;
	
	public override float GazeTriggerTimeout(){
		return (gazeTimeoutOverride != 0) ? gazeTimeoutOverride : 1.5f;
	}

	/// <summary>
	/// val runs from 0 to 1 as the image fill; for example, 0.5 fills the indicator halfway.
	/// </summary>
	public void UpdateGaze(float val){
		if (ZionController.Instance.IsGazeTimeoutSelectionActive()){
			if (selectionIndicator != null)
				selectionIndicator.GetComponent<Image>().fillAmount = val;
		}
	}	
	
	public delegate void OnPointerEnterCallback(ZionButton zionButton);
	public delegate void OnPointerExitCallback(ZionButton zionButton);
	public delegate void OnPointerClickCallback(ZionButton zionButton);

	public virtual void OnPointerEnter (PointerEventData data){
		// The indicator is acquired only when none is attached, so a second enter without an exit
		// takes nothing more from the pool.
		if (ZionController.Instance.IsGazeTimeoutSelectionActive() && selectionIndicator == null && !secret){
			selectionIndicator = ZionObjectPool.Instance.Acquire("SelectionIndicator");
			// The pool can run out. Returning here skips the fill tween, but the enter callback
			// still runs, as exit and click callbacks do.
			if (selectionIndicator == null){
				if (onPointerEnterCallback != null) onPointerEnterCallback (this);
				return;
			}
			
			selectionIndicator.transform.SetParent (gameObject.transform);
			
			selectionIndicator.transform.localPosition = Vector3.zero;
			selectionIndicator.transform.localRotation = Quaternion.identity;
			selectionIndicator.GetComponent<SelectionIndicator>().indicatorShape = indicatorShape;
			// Shapes not listed here keep whatever scale the pooled object already has.
			switch(indicatorShape) {
				case SelectionIndicator.IndicatorShape.pill:
					selectionIndicator.transform.localScale = new Vector3 (1.1f, 1.2f, 0.75f);
					break;
				case SelectionIndicator.IndicatorShape.circlefilled:
					selectionIndicator.transform.localScale = new Vector3 (1.4f, 1.4f, 0.75f);
					break;
				case SelectionIndicator.IndicatorShape.circle:
					selectionIndicator.transform.localScale = new Vector3 (1.2f, 1.2f, 0.75f);
					break;
				case SelectionIndicator.IndicatorShape.rectangle:
					selectionIndicator.transform.localScale = new Vector3 (1.05f, 1.18f, 1.2f);
					break;
			}
			
		}
		
		if (ZionController.Instance.IsGazeTimeoutSelectionActive()){
			// With the default 1.5s, the OutQuad ease reaches most of the fill early. When the
			// tween finishes, OnComplete clears the fill back to 0.
			DOTween.To (x => {
				UpdateGaze(x);
			}, 0, 1.0f, GazeTriggerTimeout()).SetEase(Ease.OutQuad).OnComplete(()=>{
				UpdateGaze(0);
			}).SetId(selectionIndicator);
		}
		
		if (onPointerEnterCallback != null) onPointerEnterCallback (this);
	}
	
	public virtual void OnPointerExit (PointerEventData data) {	
		if (selectionIndicator != null){
			// Completing the tween by its indicator id jumps it to the end and runs OnComplete, so
			// the fill is 0 before the object goes back to the pool.
			DOTween.Complete(selectionIndicator);
			ZionObjectPool.Instance.Release(selectionIndicator);
		}
		selectionIndicator = null;
		if (onPointerExitCallback != null) onPointerExitCallback (this);
	}
	
	public virtual void OnPointerClick (PointerEventData data) {
		// Click releases the indicator just as exit does, so a later exit finds the field already
		// null and skips the release.
		if (selectionIndicator != null){
			DOTween.Complete(selectionIndicator);
			ZionObjectPool.Instance.Release(selectionIndicator);
		}
		selectionIndicator = null;
		
		if (onPointerClickCallback != null) onPointerClickCallback (this);
	}
}
}
