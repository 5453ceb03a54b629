using System;
using Elbevan;
using System.Collections.Generic;

namespace Elbevan
{
	public class DataHelpers
	{
		public DataHelpers ()
		{
		}

		/// <summary>
		/// Reads a numeric JSON value as a float, returning 0 when the key is missing or holds
		/// null. Whole numbers arrive as Int64; anything else is cast as a boxed double, which
		/// throws for any other boxed type.
		/// </summary>
		public static float getFloatFromObject (Dictionary<string, object> jsonDict, string key)
		{
			if (jsonDict.ContainsKey (key) && jsonDict [key] != null) {

				object value = jsonDict [key];

				float retFloat;

				if (value.GetType () == typeof(Int64)) {  // Why the hell would java script parsing have no issue with float or double?
					retFloat = (Int64)value;
				} else {
					retFloat = (float)((double)value);
				}

				return retFloat;
			}
			return 0;
		}

	}
}
