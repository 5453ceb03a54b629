/*
 * Sends debug messages asynchronously to a ZionMessageCenter once it is awake, and errors
 * synchronously to it as well as to the Unity console when needed, with one lock guarding the
 * shared static state. DebugLog is the only place that caches the message center, so LogError
 * forwards only after a DebugLog call has found it awake.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Debug = UnityEngine.Debug;

namespace Elbevan.Zion
{
	public class Logger : ZionSingleton<Logger>
	{
		/// <summary>
		/// Debug is 0, the value of an unassigned BuildLevel.
		/// </summary>
		public enum BuildLevel { Debug, Release }

		public BuildLevel buildlevel;
		static UnityEngine.Object lockObj = new UnityEngine.Object();
		static ZionMessageCenter messageCenter = null;	

		static bool? isEditor = null;
		public void Awake() {
			lock (lockObj) {
				isEditor = UnityEngine.Application.isEditor;
				Debug.Log ("All Unity debug logs are written to ZionPlugin log with source 'Unity'");
			}
		}

		public void Update() {
			DG.Tweening.DOTween.useSafeMode = false;
		}


		public static void DebugLog(string message)
		{
			lock (lockObj) {
				if (messageCenter == null && ZionMessageCenter.isAwake) {
					messageCenter = ZionMessageCenter.Instance;
				}

				if (messageCenter != null && ZionMessageCenter.isAwake) {
					messageCenter.SendMessageOfTypeAndParamsAsync(ZionMessageFormat.DebugLog, 
						ZionMessageFormat.DebugLogMessage, message);
				}
			}
		}
		
		public static void LogError(string message)
		{
			lock (lockObj) {
				// The console gets the error unless it can be forwarded outside the editor;
				// isEditor stays null until Awake runs, and null also counts as not false.
				if (messageCenter == null || !ZionMessageCenter.isAwake || isEditor != false) {
					UnityEngine.Debug.LogError(message);
				}

				if (messageCenter != null && ZionMessageCenter.isAwake) {
					messageCenter.SendMessageOfTypeAndParams(ZionMessageFormat.Error, 
						ZionMessageFormat.ErrorMessage, message);
				}	 
			}
		}
	}
}
