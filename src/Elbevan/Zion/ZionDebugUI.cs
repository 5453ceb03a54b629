/*
 * Debug panel that, when enabled, fills child texts under Canvas with the device model, the user
 * agent and the current lobby's source URL. SetCurrentURL lets other code replace the URL text
 * afterwards.
 */
using UnityEngine;
using System;

namespace Elbevan.Zion{

	public class ZionDebugUI : MonoBehaviour {

		GameObject canvas;
		UnityEngine.UI.Text currentURL;

		void Awake(){
			// Find takes child paths. If the Canvas or CurrentURL child is missing, this line
			// throws.
			canvas = transform.gameObject.transform.Find("Canvas").gameObject;
		
			currentURL = canvas.transform.Find ("CurrentURL").GetComponent<UnityEngine.UI.Text>();
		}

		void OnEnable(){
			string device;
			// The buffer and its capacity of 256 are passed together, so the callee knows how much
			// it may write.
			int capacity = 256;
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder (capacity);
			ZionMedia.JMGetDeviceModel (stringBuilder, capacity);
			device = stringBuilder.ToString ();
			
			GameObject deviceModelGameObject = canvas.transform.Find ("DeviceModelText").gameObject;
			deviceModelGameObject.GetComponent<UnityEngine.UI.Text>().text = String.Format("{0}\nUser agent: {1}",device, ZionSingleton<ZionMessageCenter>.Instance.userAgent);



			//show current lobby url
			currentURL.text = ZionSingleton<ZionLobbyManager>.Instance.currentLobby.sourceURL;

		}

		public void SetCurrentURL(string url){
			// This check makes calls that arrive before Awake do nothing.
			if(currentURL){
			currentURL.text = url;}
		}

	}
}
