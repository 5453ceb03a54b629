using UnityEngine;
using DG.Tweening;

namespace Elbevan.Zion
{
	public class ResetOrientationTargetLobby : ResetOrientationTarget
	{
		// The amount of yaw offset to appear at and to become fully opaque at.
		public float AppearYawDegrees = 8.0f;
		public float OpaqueYawDegrees = 12.0f;
		
		// This GameObject is animated to rotate concentric to the lobby.
		private GameObject rotateParent;

		// When set, recenter the parent's yaw to face forward at the end of the frame.
		private bool resetParent;
		
		// If the user has clicked the icon to recenter, keep the icon visible.
		private bool alwaysVisible;
		private Vector3 originalPosition;
		private bool animating;

		public override void Initialize ()
		{
			base.Initialize();

			rotateParent = transform.parent.gameObject;
			ZionSingleton<ZionWhitelist>.Instance.AddWhitelistOverride( gameObject );
		}

		void Update()
		{
			// While the slide-in tween runs, this is skipped so the tween alone drives the fade.
			if( !animating )
			{
				// Work out the current yaw offset of our reset target.
				float currentYaw = rotateParent.transform.rotation.eulerAngles.y;
				// Unity reports yaw as 0..360; shifting makes left turns negative, e.g. 350
				// becomes -10, so Abs gives 10.
				if (currentYaw >= 180.0f)
					currentYaw -= 360.0f;
				
				// Make the icon fade from transparent to opaque according to the amount of yaw offset.
				float alpha = 1.0f;
				if( !alwaysVisible )
				{
				if( Mathf.Abs( currentYaw ) < AppearYawDegrees )
					alpha = 0.0f;
				else if( Mathf.Abs( currentYaw ) < OpaqueYawDegrees )
					alpha = Mathf.Lerp(0.0f, 1.0f, (Mathf.Abs( currentYaw ) - AppearYawDegrees) / (OpaqueYawDegrees - AppearYawDegrees));
				}
				UpdateOpacity(alpha);
			}
		}

		// Used to animate the icon down from its position when the player pressed pause.
		public void Animate( Vector3 startPosition )
		{
			if( !alwaysVisible && !animating )
			{
				rotateParent.transform.eulerAngles = Vector3.zero;
				rotateParent.GetComponent<FollowGazeYaw>().enabled = false;

				originalPosition = transform.localPosition;
				transform.localPosition = startPosition;
				
				animating = true;
				Sequence sequence = DOTween.Sequence();
				sequence.SetEase(Ease.InOutQuad);
				sequence.Insert(0, GetComponent<Renderer>().material.DOFade(1.0f, 2.0f) );
				sequence.Insert(0, transform.DOLocalMove(originalPosition, 2.0f) );
				// Halfway through the 2s tween, Update takes over again and, with alwaysVisible
				// set, shows the icon whatever the yaw.
				sequence.InsertCallback(1.0f, delegate() {
					alwaysVisible = true;
					animating = false;
					rotateParent.GetComponent<FollowGazeYaw>().enabled = true;
				});
			}
		}

		// To reset the parent object, we must wait until the end of the Update
		// cycle so the current position of the parent is not overwritten.
		void LateUpdate()
		{
			if( resetParent )
			{
				rotateParent.transform.eulerAngles = Vector3.zero;
				UpdateOpacity(0.0f);
				resetParent = false;
			}
		}

		// Change transparency of the attached mesh and disable this object as a ZionTarget if it isn't visible.
		private void UpdateOpacity( float alpha )
		{
			alpha *= GetComponent<FadeAndGrowWithGaze>().currentAlpha;

			Color newColor = new Color(1.0f, 1.0f, 1.0f, alpha);
			GetComponent<Renderer>().material.color = newColor;
			// Below 0.2 alpha the icon stops taking gaze and clicks, so a faint icon cannot be
			// triggered.
			bool targetable = alpha > 0.2f;
			button.enabled = targetable;
			GetComponent<Collider>().enabled = targetable;
			GetComponent<RevealWithGaze>().SetEnabled( targetable );
		}

		// If the icon is clicked to reset the orientation, we need this object to jump away and then come back again.
		public override void TargetOnClick( ZionButton button )
		{
			alwaysVisible = false;
			// The parent yaw is zeroed in LateUpdate, which hides the icon until the view turns
			// away again.
			resetParent = true;
			base.TargetOnClick( button );
		}
	}
}
