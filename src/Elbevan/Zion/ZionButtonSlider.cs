/// @ingroup ScriptReference
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Elbevan.Zion
	{
	/// <summary>
	/// Groups ZionButtonSliderHandler segments into one bar. It subscribes to every handler's
	/// pointer events and grows all segments in height on hover. On a click it marks segments
	/// Pressed up to and including the clicked one, then reports the count through onValueChanged.
	/// </summary>
	public class ZionButtonSlider : MonoBehaviour
		{
		///////////////////////////
		//									 //
		//    MEMBER VARIABLES   //
		//									 //
		///////////////////////////
		public List< Elbevan.Zion.ZionButtonSliderHandler > handlers;
		public delegate void OnValueChanged( float value, int sliders  );
		public OnValueChanged onValueChanged;
		/// <summary>
		/// These are called with the hovered segment's rank, the segment count, this slider and the
		/// handler.
		/// </summary>
		public OnEnterHandler onEnterHandler;
		public OnExitHandler onExitHandler;
		public float normalHeight = .5f;
		public float hoverHeight = 1f;
		/// <summary>
		/// Name of the last clicked segment; UpdatePosition compares handler names against it.
		/// </summary>
		private string _newPosition = "3";
		
		public bool updateStatusOnClick = true;




		//////////////////////////////////
		//                              //
		//   MONOBEHAVIOUR FUNCTIONS    //
		//                              //
		//////////////////////////////////


		public virtual void Start (  )
			{
			HoverSizeChange(false);
			
		
			} // Start()
		
		public virtual void OnEnable() 
			{ 
			// Subscribing here and unsubscribing in OnDisable means a disabled slider receives no
			// handler events, and re-enabling does not double the subscriptions.
			for ( int ix = 0; ix < this.handlers.Count; ++ ix ) 
				{
				this.handlers[ix].onPointerEnterCallback += this.OnPointerEnterCallback;
				this.handlers[ix].onPointerExitCallback += this.OnPointerExitCallback;
				this.handlers[ix].onPointerClickCallback += this.OnPointerClickCallback;
				}

			} // OnEnable()

		public virtual void OnDisable() 
			{ 
			for ( int ix = 0; ix < this.handlers.Count; ++ ix ) 
				{
				this.handlers[ix].onPointerEnterCallback -= this.OnPointerEnterCallback;
				this.handlers[ix].onPointerExitCallback -= this.OnPointerExitCallback;
				this.handlers[ix].onPointerClickCallback -= this.OnPointerClickCallback;
				}
			
			}

		
		


		//////////////////////////////////
		//                              //
		//        PUBLIC FUNCTIONS      //
		//                              //
		//////////////////////////////////
		public void Reset(){
			foreach (var handler in handlers) {
				handler.status = ZionButtonSliderHandler.Status.Normal;
			}
		}

		public void SetStatus(float normalizedTimeStart, float normalizedTimeEnd, ZionButtonSliderHandler.Status status)
		{
			// Normalized times map to indexes by truncation. Example: with 10 segments, 0.25 to
			// 0.6 gives indexes 2 through 5, because the end is exclusive. An end of 1.0 reaches
			// the last segment.
			int indexStart = (int)(normalizedTimeStart * handlers.Count);
			int indexEnd = (int)(normalizedTimeEnd * handlers.Count);
			for (int index = indexStart; index < indexEnd; ++index )
			{
				handlers[index].status = status;
			}
		}

		//////////////////////////////////
		//                              //
		//        PRIVATE FUNCTIONS     //
		//                              //
		//////////////////////////////////

	
		void OnPointerEnterCallback( Elbevan.Zion.ZionButtonSliderHandler handler )
			{
				int index = GetHandlerIndex(handler.name);
				
				HoverSizeChange(true);
				
				if(onEnterHandler != null){
					onEnterHandler(index, handlers.Count, this,  handler);
				}
			}

		private void OnPointerExitCallback( Elbevan.Zion.ZionButtonSliderHandler handler )
			{
			int index = GetHandlerIndex(handler.name);
			HoverSizeChange(false);
			if(onExitHandler != null){
				onExitHandler(index, handlers.Count, this,  handler);
			}
			}

		/// <summary>
		/// The handler passes its GameObject name, which becomes the new position.
		/// </summary>
		private void OnPointerClickCallback(string name)
			{
				_newPosition = name;
				UpdatePosition(updateStatusOnClick);
			}

		void HoverSizeChange(bool over){
			// The first handler's scale serves as the template, so x and z come from it and only y
			// switches. Every segment ends up with the same scale, which needs at least one
			// handler.
			Vector3 updatedScale = handlers[0].transform.localScale;
			updatedScale.y = over ? hoverHeight : normalHeight;
			foreach (var handler in handlers) {
				handler.transform.localScale = updatedScale;
			}
		}

		void UpdatePosition(bool doUpdateStatus)
		{
			//index of highlighted spot
			float index = 0f;
			if (doUpdateStatus)
			{
					for (int i = 0; i < handlers.Count; i++)
					{
						// Names are compared as strings, not numbers. Example: with segments named
						// 1 to 9 and _newPosition 3, segments 1, 2 and 3 become Pressed and index
						// becomes 3. Note that "10" counts as coming before "2".
						if (handlers[i].name.CompareTo(_newPosition) <= 0)
						{
							handlers[i].status = ZionButtonSliderHandler.Status.Pressed;
							index++;
						}
						else
						{
							handlers[i].status = ZionButtonSliderHandler.Status.Normal;
						}
					}
			}


			// When doUpdateStatus is false, the callback still fires, with a value of 0.
			if (onValueChanged != null)
			{
				onValueChanged(index, handlers.Count);
			}
		}

		/// <summary>
		/// Returns how many handler names compare less than or equal to name. This is a 1-based
		/// rank in the same ordering UpdatePosition uses; for example, the segment named 3 among 1
		/// to 9 gives 3.
		/// </summary>
		int GetHandlerIndex(string name){
			//index of highlighted object
			int index = 0;

			for (int i = 0; i < handlers.Count; i++)
			{
					if (handlers[i].name.CompareTo(name) <= 0)
					{
						index++;
					}
			}

			return index;
		}

		} // ZionButtonSlider
	
	} // Zion namespace
