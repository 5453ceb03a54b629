/*
 * Runs an arrow button that, on a click during gaze-timeout selection, turns off its own collider
 * for gazeRepeatSpeed seconds, restarts a short dip of the outer arrow and then runs the base
 * click handling. SetActive and Show keep isActive and isShown, and these flags set the tint and
 * whether the collider is on. The delayed re-enable reads both flags when it fires. Start builds
 * animDown, so it has to run before any click.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace Elbevan.Zion {
public class ZionArrow : ZionButtonGrow, IPointerClickHandler, IPointerExitHandler, IPointerEnterHandler {
	public Image background;
	public Image InnerArrow;
	public Image OuterArrow;
	public Collider DecoyCollider;

	//restricts how quickly long reps register
	float gazeRepeatSpeed = 0.45f;
	
	private Sequence animDown;
	
	bool isActive = true;
	bool isShown = true;

	/// <summary>
	/// A gazeTimeoutOverride of 0 gives 0.5 seconds, and any other value, such as 0.8, is used as
	/// it is.
	/// </summary>
	public override float GazeTriggerTimeout (){
		return (gazeTimeoutOverride != 0) ? gazeTimeoutOverride : 0.5f;
	}

	public void Start (){
		base.Start();

		animDown = DOTween.Sequence();
		if (DecoyCollider != null) {
			DecoyCollider.enabled = false;
			// The decoy copies local values only, so it covers the arrow only when both share a
			// parent.
			DecoyCollider.transform.localPosition = gameObject.transform.localPosition;
			DecoyCollider.transform.localScale = gameObject.transform.localScale;
			DecoyCollider.transform.localRotation = gameObject.transform.localRotation;
		}
		// The outer arrow drops to local (0,-10,0) over 0.35s and then returns to zero over 0.15s,
		// 0.5s in all. The sequence is kept alive and paused so that each click can replay it.
		animDown.SetEase(Ease.InOutQuad).SetAutoKill(false).Pause().Insert(0, OuterArrow.transform.DOLocalMove(new Vector3(0,-10,0), 0.35f))
			.Insert(0.35f, OuterArrow.transform.DOLocalMove(Vector3.zero, 0.15f));
	}

	/// <summary>
	/// An inactive arrow dims its background and outer arrow to alpha 0.5, while InnerArrow is left
	/// as it is.
	/// </summary>
	public void SetActive(bool active){
		Color noClick = new Color (1f, 1f, 1f, 0.5f);
		background.color = (active) ? Color.white : noClick;
		OuterArrow.color = (active) ? Color.white : noClick; 
		GetComponent<Collider>().enabled = active; 
		isActive = active;
	}

	public void Show(bool show){
		isShown = show;
		Color pillColor = Color.white;

		// Shown and active gives white, shown and inactive gives alpha 0.5, and hidden gives alpha
		// 0 whatever isActive is.
		if (show && isActive) {
			pillColor = Color.white; 
		} else if (show && !isActive){
			pillColor = new Color (1f, 1f, 1f, 0.5f);  
		}else {
			pillColor = new Color (1f, 1f, 1f, 0f);
		}
		background.color = pillColor; 
		OuterArrow.color = pillColor; 
		GetComponent<Collider>().enabled = show && isActive; 
	}

	/// <summary>
	/// Listing IPointerClickHandler again on this class maps the interface to this hiding method,
	/// so the event system calls it instead of the base one.
	/// </summary>
	public new void OnPointerClick (PointerEventData data)	{
		if (ZionController.Instance.IsGazeTimeoutSelectionActive()) {
			if (DecoyCollider != null) {
				// For gazeRepeatSpeed seconds the decoy stands in while the real collider is off,
				// so a held gaze cannot trigger again until both callbacks run. The collider comes
				// back only if the arrow is still shown and active by then.
				DecoyCollider.enabled = true;
				gameObject.GetComponent<Collider>().enabled = false;

				DOTween.Sequence()
					.AppendInterval(gazeRepeatSpeed)
					.AppendCallback(delegate(){
					DecoyCollider.enabled = false;	
				});

				DOTween.Sequence()
					.AppendInterval(gazeRepeatSpeed)
					.AppendCallback(delegate(){
					gameObject.GetComponent<Collider>().enabled = isShown && isActive;	
				});
			}else {
				gameObject.GetComponent<Collider>().enabled = false;
				
				DOTween.Sequence()
					.AppendInterval(gazeRepeatSpeed)
					.AppendCallback(delegate(){
					gameObject.GetComponent<Collider>().enabled = isShown && isActive;	
				});
			}
		}
		if (OuterArrow != null) {
			// Restart(false) replays the dip from the start, even when a click lands
			// mid-animation.
			animDown.Restart(false);
		}
		
		base.OnPointerClick (data);
		
		if (onPointerClickCallback != null) onPointerClickCallback (this);
	}
}
}
