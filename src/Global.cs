/*
 * Holds static viewer names and mode flags, and keeps its object alive across scene loads.
 */
using UnityEngine;

public class Global : MonoBehaviour {

	public static string ViewerName = string.Empty;
	public static string ViewerVendor = string.Empty;
	public static bool DoormanDone = false;
	public static bool VrMode = true;

	void Awake(){
		DontDestroyOnLoad(this);
	}
}
