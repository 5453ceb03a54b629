/// @ingroup ScriptReference
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace Elbevan.Zion
	{
	/// <summary>
	/// Button that scales up by scaleFactor while the pointer is over it. It returns to its
	/// captured original scale on exit or click.
	/// </summary>
	public class ZionButtonGrow : ZionButton, IPointerClickHandler, IPointerExitHandler, IPointerEnterHandler{
		///////////////////////////
		//									 //
		//    MEMBER VARIABLES   //
		//									 //
		///////////////////////////
		public float scaleFactor = 1.2f;
		private Vector3 originalSize;
		private Vector3 hoverSize;
		/// <summary>
		/// This flag makes Initialize capture the scale only once, even when a pointer event
		/// arrives before Start.
		/// </summary>
		bool initialized = false;



		///////////////////////////
		//									 //
		//       MEMBER FUNCTIONS       //
		//									 //
		///////////////////////////

		public void Start()
		{
			Initialize();
		}
		void Initialize()
		{
			// Example: a localScale of (2,2,2) with scaleFactor 1.2 gives a hoverSize of
			// (2.4,2.4,2.4). Capturing again while enlarged would compound the growth.
			if(!initialized)
			{
				originalSize = this.transform.localScale;
				hoverSize = this.transform.localScale * scaleFactor;

				initialized = true;
			}
		}

		
		public override void OnPointerEnter(PointerEventData data)
		{
			// Calling Initialize here covers pointer events that arrive before Start.
			Initialize();

			//scale transform up
			this.transform.localScale = hoverSize;

			base.OnPointerEnter(data);
		}
		
		public override void OnPointerExit(PointerEventData data)
		{
			Initialize();

			//scale transform down
			this.transform.localScale = originalSize;
		
			base.OnPointerExit(data);
		}

		public override void OnPointerClick( PointerEventData data ) 
		{
			// A click also resets the button to its original size.
			Initialize();

			//scale transform down
			this.transform.localScale = originalSize;

			base.OnPointerClick(data);
		}
	}
}
