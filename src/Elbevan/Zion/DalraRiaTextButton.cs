/// @ingroup ScriptReference
using UnityEngine;
using UnityEngine.EventSystems;

namespace Elbevan.Zion
	{
	/// <summary>
	/// Each pointer override passes the event unchanged to ZionButton, so hover and click behave as
	/// in the base class. The class adds the textMesh field, which Unity serializes for the
	/// inspector.
	/// </summary>
	public class DalraRiaTextButton : ZionButton, IPointerClickHandler, IPointerExitHandler, IPointerEnterHandler
		{
		///////////////////////////
		//									 //
		//    MEMBER VARIABLES   //
		//									 //
		///////////////////////////

		public TextMesh textMesh;	

		//////////////////////////////////
		//                              //
		//   MONOBEHAVIOUR FUNCTIONS    //
		//                              //
		//////////////////////////////////

		// Use this for initialization
		void Start (  )
			{
			
		
			
			} // Start()

		

		//////////////////////////////////
		//                              //
		//               OVERRIDES      //
		//                              //
		//////////////////////////////////
		   

		    
		public override void OnPointerEnter ( PointerEventData data )
			{

			// Forwarding keeps whatever enter handling ZionButton performs.
			base.OnPointerEnter(data);
			} 

		public override void OnPointerExit ( PointerEventData data ) 
			{
			
			// The exit is handed on to the base class without any local change.
			base.OnPointerExit(data);

			}

		public override void OnPointerClick ( PointerEventData data ) 
			{
		
			// Click handling is left entirely to ZionButton.
			base.OnPointerClick(data);

			 }
		

}


}
