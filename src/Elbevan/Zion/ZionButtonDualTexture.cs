/// @ingroup ScriptReference
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace Elbevan.Zion
{
	/// <summary>
	/// Toggle button that swaps its mesh texture between normalTexture and pressedTexture as the
	/// status changes. It also enlarges itself while the pointer is over it.
	/// </summary>
	public class ZionButtonDualTexture : ZionButtonDual, IPointerClickHandler{
		
		
		
		///////////////////////////
		//					             //
		//    MEMBER VARIABLES   //
		//					             //
		///////////////////////////
		public Texture2D normalTexture;
		public Texture2D pressedTexture;
		private Vector3 originalSize;
		private Vector3 hoverSize;
		/// <summary>
		/// This hover multiplier is read once, in Start. For example, a localScale of (1,1,1) with
		/// 1.2 gives a hoverSize of (1.2,1.2,1.2).
		/// </summary>
		public float scaleFactor = 1.2f;
		
		
		
		
		///////////////////////////
		//						           //
		//    PUBLIC METHODS     //
		//						           //
		///////////////////////////

		void Start () {
			// Both sizes are captured once here. Later changes to scaleFactor or to the
			// transform's scale are not picked up.
			originalSize = this.transform.localScale;
			hoverSize = originalSize * scaleFactor;
		}
		
		public override void OnPointerEnter(PointerEventData data)
		{
			//scale transform up
			this.transform.localScale = hoverSize;

			base.OnPointerEnter(data);
		}
		
		public override void OnPointerExit(PointerEventData data)
		{
			//scale transform down
			this.transform.localScale = originalSize;
		
			base.OnPointerExit(data);
		}

		public override void OnPointerClick( PointerEventData data ) 
		{
			
			// The normal size is restored before the toggle runs, so the button does not stay
			// enlarged after a click.
			this.transform.localScale = originalSize;
			
			base.OnPointerClick(data);
		}


		protected override void OnUpdateUI(Status status)
		{
			// Textures change only when the renderer and both textures exist. Reading .material
			// gives this renderer its own material instance.
			MeshRenderer meshRenderer = this.gameObject.GetComponent<MeshRenderer>();
			if(meshRenderer != null && normalTexture != null && pressedTexture != null){
				
				if(status == Status.Pressed){
					meshRenderer.material.mainTexture = pressedTexture;
				}
				else{
					meshRenderer.material.mainTexture = normalTexture;
				}
			}
		}
	
	}
}
