using UnityEngine;
using System.Collections.Generic;

namespace Elbevan.Zion
{
	public class ZionDeviceInterface_googlevr_android : ZionDeviceInterface_googlevr_cardboard
	{
		private Dictionary<KeyValuePair<int, int>, float> formatResults = new Dictionary<KeyValuePair<int, int>, float>();

		public static AndroidJavaObject Create(string className, params object[] args)
		{
			try
			{
				return new AndroidJavaObject(className, args);
			}
			catch (AndroidJavaException e)
			{
				// AndroidJavaException just tells us the object couldn't be constructed.
				// We don't have any details about "why" the creation failed, so we'll just log the AndroidJavaException.
				Debug.LogError("Exception creating object " + className + ": " + e);
				return null;
			}
		}		

		/// <summary>
		/// 2D buttons are hidden on models whose lowercase name contains a listed substring, so
		/// other names that merely contain it match too.
		/// </summary>
		public override bool Show2DButtons()
		{
			bool result = true;

			List<string> vrOnlyModels = new List<string>();
			vrOnlyModels.Add("f700");
			vrOnlyModels.Add("vodafone");
			
			string deviceModel = SystemInfo.deviceModel.ToLower();
			foreach (string vrOnlyModel in vrOnlyModels)
			{
				if (deviceModel.Contains(vrOnlyModel))
				{
					result = false;
					break;
				}
			}
			
			return result;
		}

		public override SplashScreenType GetSplashScreenType()
		{
			SplashScreenType type = base.GetSplashScreenType();
			
			List<string> unsupportedModels = new List<string>();
			unsupportedModels.Add("f700");
			// "vodafone 875", there isn't enough info avail to guess that its phone model is the same as Samsung's f700.
			// list any other red flag models here...

			string deviceModel = SystemInfo.deviceModel.ToLower();
			foreach (string bustedModel in unsupportedModels)
			{
				if (deviceModel.Contains(bustedModel))
				{
					type = SplashScreenType.VR;
					break;
				}
			}
			return type;
		}		

		/// <summary>
		/// Each entry must be a Dictionary&lt;string, object&gt;; a repeated width/height pair
		/// throws from Dictionary.Add.
		/// </summary>
		public override void setVideoCroppingFactor(List<object> formatResults)
		{
			foreach(object formatResult in formatResults)
			{
				Dictionary<string, object> format = (Dictionary<string, object>)formatResult;
				int videoWidth = format.GetInt("videoWidth");
				int videoHeight = format.GetInt("videoHeight");
				float croppingFactor = format.GetFloat("croppingFactor");
				this.formatResults.Add (new KeyValuePair<int,int>(videoWidth,videoHeight), croppingFactor);

				Logger.DebugLog("videoWidth: " + videoWidth + " videoHeight: " + videoHeight + " croppingFactor: " + croppingFactor);
			}
		}
		
		/// <summary>
		/// Sizes without a stored factor return 1, meaning no cropping.
		/// </summary>
		public override float GetVideoCroppingFactor(int width, int height)
		{
			float result = 1f;

			KeyValuePair<int, int> key = new KeyValuePair<int, int>(width, height);
			if (formatResults.ContainsKey(key))
			{
				result = formatResults[key];
			}

			return result;
		}
	}
}
