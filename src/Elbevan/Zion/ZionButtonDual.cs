/// @ingroup ScriptReference
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace Elbevan.Zion
{
	/// <summary>
	/// Two-state toggle button. Each click flips status between Normal and Pressed, lets subclasses
	/// redraw through OnUpdateUI, notifies onStatusChanged, and then runs the base click handling.
	/// </summary>
	public class ZionButtonDual : ZionButton, IPointerClickHandler{

		///////////////////////////
		//                       //
		//    NESTED TYPES       //
		//                       //
		///////////////////////////
		public enum Status{
			Normal,
			Pressed,
		}

		public delegate void OnStatusChanged(Status status);




		///////////////////////////
		//					             //
		//    MEMBER VARIABLES   //
		//					             //
		///////////////////////////
		
		public OnStatusChanged onStatusChanged;
		/// <summary>
		/// This is the backing value for status. Writing it directly skips OnUpdateUI until
		/// OnEnable pushes it through the setter.
		/// </summary>
		public Status _status;




		///////////////////////////
		//						           //
		//    PUBLIC METHODS     //
		//						           //
		///////////////////////////
		public Status status { 
			get{ return _status; } 
			set{  
				// Every assignment triggers OnUpdateUI, even one that repeats the current value.
				_status = value;
				OnUpdateUI(_status);
			} 
		}

		void OnEnable()
		{
			// Reassigning the stored value runs the setter, so the visuals match _status when the
			// object becomes active.
			this.status = _status;
			OnUpdateUI(status);
		}

		void OnDisable()
		{
		}

		public override void OnPointerClick(PointerEventData data)
		{
			// Example: the first click turns Normal into Pressed, and the second turns it back to
			// Normal.
			if(status == Status.Normal)
			{
				this.status = Status.Pressed;
			}
			else if(status == Status.Pressed)
			{
				this.status = Status.Normal;
			}

			OnUpdateUI(status);

			// Listeners get the new state after the UI has been redrawn and before the base click
			// runs.
			if( this.onStatusChanged != null){
				this.onStatusChanged(this._status);
			}


		
			base.OnPointerClick(data);
		}




		///////////////////////////
		//						           //
		//    PRIVATE METHODS    //
		//						           //
		///////////////////////////


		protected virtual void OnUpdateUI(Status status)
		{}
	}
}
