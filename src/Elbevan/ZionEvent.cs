/*
 * Carries an event's source and its type string, which stays the unknown constant until a sender
 * assigns another.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Elbevan
{
	namespace Zion
	{
		public class ZionEvent
		{
			public static string UnknownEvent = "unknown";
			public static string OnValueChangeEvent = "onvaluechange";
			public static string OnSelectEvent = "onselect";
			
			public ZionEventInterface source;
			public string type = UnknownEvent;
		}

	}
}
