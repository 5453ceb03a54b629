/*
 * Runs the startup splash. Awake listens for the plugin's ConfigReady message and starts the
 * plugin. HandleConfig applies the local config and device setup, then either keeps the VR splash
 * and loads the main scene additively, or drops the splash and loads the doorman scene. Update
 * does nothing until that config has arrived. In the VR case it waits for the minimum time, the
 * main scene, a ready device and a loaded background, then fades the logo out and cleans up when
 * the fade ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using DG.Tweening;

namespace Elbevan.Zion
{
    public class SplashManager : MonoBehaviour 
    {
		const string PLUGIN_DLL = "ZionPlugin";

		[DllImport (PLUGIN_DLL)]
		public static extern int ZionStartup();
		[DllImport (PLUGIN_DLL)]
		public static extern bool ZionHasSideload();

		public string mainScene = "Zion";
		public string doormanScene = "Doorman";
		public GameObject splashLogo;
		public GameObject splashCanvas;

		static float _minSplashSecs = 3f;
		static bool _asyncLoading = true;
		private AsyncOperation _asyncLoadMainScene;
		private float _startTimeSec;
		private bool _splashActive;

		private bool _receivedConfig = false;
		private bool _onLoadingComplete = false;

		public void Awake() {
			// The handler is registered before ZionStartup is called, so it is already in place
			// when the plugin reports its config.
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.ConfigReady, HandleConfig);
			ZionStartup();			
		}

		private void HandleConfig(string messageType, Dictionary<string, object> jsonDict) {
			Logger.DebugLog("HandleConfig, jsonDict: " + jsonDict);
            ZionSingleton<LocalConfig>.Instance.Configure(jsonDict.GetDictionary<string, object>(ZionMessageFormat.LocalConfig), ZionHasSideload());

			ZionSingleton<ZionDeviceManager>.Instance.OnConfigReceive ();

			ZionDeviceInterface.SplashScreenType splashType = ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice ().GetSplashScreenType ();
			// Only the VR splash type keeps the logo up. The 2D canvas is removed at once, and the
			// logo stays until Update fades it.
			_splashActive = splashType == ZionDeviceInterface.SplashScreenType.VR;

			if (_splashActive) {
				Remove (splashCanvas);

				// wait at least _minSplashSecs
				_startTimeSec = Time.time;

				// begin loading Zion if doing async ops
				if (_asyncLoading)
					_asyncLoadMainScene = Application.LoadLevelAdditiveAsync (mainScene);
				else
					Application.LoadLevelAdditive (mainScene);
			} else {
				// Passing false keeps splashLogo and removes only this object.
				CleanUpSplash (false);

				ZionLobbyManager.allowBackgroundTransition = true;
				Application.LoadLevelAdditive (doormanScene);
			}

			_receivedConfig = true;
		}

		public void Update() {
			if (!_receivedConfig) {
				return;
			}

			// With synchronous loading _asyncLoadMainScene is never assigned, and the
			// short-circuit keeps it from being read.
			bool mainSceneDone = !_asyncLoading || _asyncLoadMainScene.isDone;
			if (mainSceneDone) {
				ZionSingleton<ZionMessageCenter>.Instance.discardUnhandledMessages = true;
			}
			// wait for enough time to elapse before dismantling the VR splash screen
			if (_splashActive && Time.time - _startTimeSec > _minSplashSecs && mainSceneDone && ZionSingleton<ZionDeviceManager> .Instance.GetCurrentDevice().IsReady()) {
				// This block can run on many frames while no background is loaded yet, so the flag
				// makes OnLoadingComplete fire once.
				if (!_onLoadingComplete) {
					_onLoadingComplete = true;
					ZionSingleton<ZionDeviceManager> .Instance.OnLoadingComplete ();
				}
				if (ZionSingleton<ZionLobbyManager> .Instance.BackgroundIsLoaded || ZionSingleton<ZionController> .Instance.loadingPage.BackgroundIsLoaded) {
					ZionTransition transition = GameObject.FindObjectOfType<ZionTransition> ();
					for (int i = 0; i < splashLogo.transform.childCount; ++i) {
						Image img = splashLogo.transform.GetChild(i).GetComponent<Image>();
						img.DOFade(1f,0);
						Tweener tweener = img.DOFade(0f, transition.transitionInSeconds);
						if (i == 0) // only set one of the tweens to call FinishedTransitionOut
							tweener.OnComplete (FinishedTransitionOut);
					}
					// Clearing _splashActive stops later frames from starting the fade again.
					_splashActive = false;

					ZionLobbyManager.allowBackgroundTransition = true;
					ZionSingleton<ZionWhitelist>.Instance.ClearAllWhitelistLayers();
				}
			}
		}

        private void FinishedTransitionOut() {
			CleanUpSplash(true);
        }

		private void CleanUpSplash(bool removeSplashLogo) {
			if(removeSplashLogo) {
				Remove(splashLogo);
			}
			Remove (gameObject);
		}

		private void Remove(GameObject obj) {
			obj.SetActive (false);
			// Objects with a Canvas on them or their children are only deactivated, never
			// destroyed.
			if(obj.GetComponent<Canvas>() == null && obj.GetComponentInChildren<Canvas>() == null) {
				GameObject.Destroy(obj);
			}
		}

		public void SetSolidBlack() {			
			for (int i = 0; i < splashLogo.transform.childCount; ++i) {	
				GameObject child = splashLogo.transform.GetChild(i).gameObject;
				// The exact-name test must come first, because "Canvas Front" itself also starts
				// with "Canvas Front" and would otherwise be switched off.
				if (child.name == "Canvas Front") { // order matters
					child.SetActive (true);
				} else if(child.name.StartsWith("Canvas Front")) {
					child.SetActive (false);
				}
			}
		}
     }
}
