using UnityEngine;
using DG.Tweening;

namespace Elbevan.Zion{
//changes container colour, and optionally its sprite, material and visibility, depending on whether the colour is opaque or fully transparent
	public class ZionContainerGraphic : MonoBehaviour {

		//optional
		public Sprite inactiveSprite;
				
		//optional
		public Sprite activeSprite;

		//rendering performance issue. changing from one container mat to another, even if they share the same texture, causes unity to take time to transition (apparently)
		public bool hideOnInactive = false;
		/// <summary>
		/// Swaps to the opaque material when fading out and back to the transparent one when shown.
		/// </summary>
		public bool setOpaqueOnInactive = false;
		public Material opaqueMat;
		public Material transparentMat;

		UnityEngine.UI.Graphic containerGraphic;

		void Awake(){
			// Requires a UI Graphic on the same object; ChangeColour uses it without a null check.
			containerGraphic = GetComponent<UnityEngine.UI.Graphic>();
		}
		
        public void ChangeColour(Color color)
        {
			// Only exactly opaque or exactly clear colours switch sprite, material or visibility;
			// partial alpha just recolours.
			if(color.a == 1.0f){
				if(activeSprite != null && GetComponent<UnityEngine.UI.Image>() != null){
					GetComponent<UnityEngine.UI.Image>().sprite = activeSprite;
				}
				// The transparent material is restored on becoming opaque, in step with the swap
				// done for fully clear colours.
				if(setOpaqueOnInactive && transparentMat != null){
					containerGraphic.material = transparentMat;
				}
				if(hideOnInactive){
					containerGraphic.enabled = true;
				}



				
			}
			else if(color.a == 0.0f){
				if(inactiveSprite != null && GetComponent<UnityEngine.UI.Image>() != null){
					GetComponent<UnityEngine.UI.Image>().sprite = inactiveSprite;
				}
				if(setOpaqueOnInactive && opaqueMat != null){
					containerGraphic.material = opaqueMat;
				}
				if(hideOnInactive){
					// A hidden graphic is not faded, so it jumps to clear by being switched off.
					containerGraphic.enabled = false;
				}
			}

			// Fades over a quarter second only when visible, which avoids tweening an invisible
			// graphic.
			if(containerGraphic.enabled){
				containerGraphic.DOColor(color, .25f);
			}

			
        }
	}
}
