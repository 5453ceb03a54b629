using UnityEngine;

namespace Elbevan.Zion
{
	// Attach this script to the icon that should reset the player's orientation.
	public class ResetOrientationTarget : MonoBehaviour
	{
		// Define a delegate and its associated callback to signal to other scripts that
		// our player's orientation has been reset.
		public delegate void OnResetOrientationActivated();
		public OnResetOrientationActivated onResetOrientationActivated;
		
		protected ZionButton button;

		// Use this for initialization
		void Start ()
		{
			Initialize();
		}

		public virtual void Initialize()
		{	
			// Add our gameObject to the gaze whitelist and configure our ZionButton to gaze for 1.5s to click.
			ZionSingleton<ZionWhitelist>.Instance.AddWhitelistOverride( gameObject );
			
			// ZionButton must be on the same GameObject; otherwise button is null and the next
			// line throws.
			button = GetComponent<ZionButton>();
			button.gazeTimeoutOverride = 1.5f;
			// Each call to Initialize adds another handler, so a repeated call would make one
			// click log and recenter twice.
			button.onPointerClickCallback += TargetOnClick;
		}

		public virtual void TargetOnClick( ZionButton button )
		{
			// Send a ZionMessage that this button is being altered for usage logging purposes.
			ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams( ZionMessageFormat.UsageEventClick,
			                                                                     ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionRecenter );

			// Recenter the device and set the yaw offset to 0.
			ZionDeviceInterface currentDevice = ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice();
			currentDevice.Recenter();
			// Zeroing after Recenter leaves the new heading with no extra yaw offset.
			currentDevice.SetYawOffsetAbsolute(0.0f);

			// If we have an onResetOrientationActivated callback, send it.
			if( onResetOrientationActivated != null )
				onResetOrientationActivated();
		}
	}
}
