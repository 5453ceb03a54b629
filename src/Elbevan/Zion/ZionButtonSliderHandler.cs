/// @ingroup ScriptReference
using UnityEngine;
using UnityEngine.EventSystems;


namespace Elbevan.Zion
	{
	/// <summary>
	/// One segment of a ZionButtonSlider. It forwards pointer enter, exit and click to its
	/// callbacks, passing itself for enter and exit but its GameObject name for click. It colours
	/// its mesh material according to status.
	/// </summary>
	public class ZionButtonSliderHandler : MonoBehaviour, IPointerClickHandler, IPointerExitHandler, IPointerEnterHandler 
		{

		///////////////////////////
		//                       //
		//    NESTED TYPES       //
		//                       //
		///////////////////////////

		public enum Mode 
			{
			Display,
			Update,
			}

		public enum Status
			{
			Normal,
			Hilighted,
			Pressed,
			}
		
		public delegate void OnPointerEnterCallback ( Elbevan.Zion.ZionButtonSliderHandler handler );
		public delegate void OnPointerExitCallback ( Elbevan.Zion.ZionButtonSliderHandler handler );
		public delegate void OnPointerClickCallback ( string name );
		


		///////////////////////////
		//									 //
		//    MEMBER VARIABLES   //
		//									 //
		///////////////////////////
		public Color normal = new Color(0.5f, 0.5f, 0.5f,0.9f);
		/// <summary>
		/// The inspector value is overwritten in Start with ZionController's HighlightColor.
		/// </summary>
		public Color hilighted = new Color(1.0f, 0.0f, 0.0f,0.9f );
		public Color pressed =new Color(0.9f, 0.9f, 0.9f,0.9f );

		private Mode _mode;
		public Mode mode { 
			get{ return this._mode; } 
			set{  this._mode = value;  } 
			}
		
		public OnPointerEnterCallback onPointerEnterCallback;
		public OnPointerExitCallback onPointerExitCallback;
		public OnPointerClickCallback onPointerClickCallback;
		
		private Status _status;
		public Status status { 
			get{ return this._status; } 
			set{  
				// Each assignment recolours the material. Without a MeshRenderer only the stored
				// value changes, and any status other than Pressed or Hilighted uses the normal
				// colour.
				this._status = value;  
				MeshRenderer meshRenderer = this.gameObject.GetComponent<MeshRenderer>();
				if (meshRenderer != null)
				{
					if (_status == Status.Pressed)
					{
						meshRenderer.material.color = pressed;
					}
					else if (_status == Status.Hilighted)
					{
						meshRenderer.material.color = hilighted;
					}
					else
					{
						meshRenderer.material.color = normal;
					}
				}
			} 
			}
		



		//////////////////////////////////
		//                              //
		//   MONOBEHAVIOUR FUNCTIONS    //
		//                              //
		//////////////////////////////////

		void OnEnable()
		{
			
		}
		void Start()
		{
			hilighted = ZionSingleton<ZionController>.Instance.HighlightColor;
		}

		void Update()
		{
			
		}

		
		public void OnPointerEnter ( PointerEventData data )
			{
			// The callbacks are null until a slider subscribes, and the event is ignored until
			// then.
			if(this.onPointerEnterCallback != null)
				{
					this.onPointerEnterCallback ( this );
				}
		} // OnPointerEnter()




		public void OnPointerExit ( PointerEventData data ) 
			{
			if(this.onPointerExitCallback != null)
				{
					this.onPointerExitCallback ( this );
				}

			}
		
		public void OnPointerClick ( PointerEventData data ) 
			{
			if(this.onPointerClickCallback != null)
				{
					// The slider orders segments by this GameObject name.
					this.onPointerClickCallback ( this.gameObject.name );
				}
			}
		}
	
	}
