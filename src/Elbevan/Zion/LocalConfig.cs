using System.Collections.Generic;

namespace Elbevan.Zion
{
	/// <summary>
	/// The build's local settings, filled from the "localconfig" dictionary of the plugin's
	/// configready message. Each key is named as its field; a missing key keeps the field's value.
	/// </summary>
	public class LocalConfig : ZionSingleton<LocalConfig>
	{
		public bool hasSideLoadContent = false;
		public bool skipPreview = false;
		public bool skipPostPlayback = false;
		public bool exitVideoOnAppPause = false;
		public bool hideVideoControllers = false;
		public bool hideVRModeButton = false;
		public bool showHomeNavLink = false;
		/// <summary>
		/// 0 leaves the viewer's stereo screen scale as it is.
		/// </summary>
		public float textureScale = 0f;
		/// <summary>
		/// "2d" picks the phone view and any other value the headset, skipping the chooser; empty asks.
		/// </summary>
		public string defaultViewerSelection = string.Empty;

		public void Configure(Dictionary<string, object> config, bool hasSideload)
		{
			hasSideLoadContent = hasSideload;
			if (config == null)
				return;
			skipPreview = config.GetBoolean("skipPreview", skipPreview);
			skipPostPlayback = config.GetBoolean("skipPostPlayback", skipPostPlayback);
			exitVideoOnAppPause = config.GetBoolean("exitVideoOnAppPause", exitVideoOnAppPause);
			hideVideoControllers = config.GetBoolean("hideVideoControllers", hideVideoControllers);
			hideVRModeButton = config.GetBoolean("hideVRModeButton", hideVRModeButton);
			showHomeNavLink = config.GetBoolean("showHomeNavLink", showHomeNavLink);
			textureScale = config.GetFloat("textureScale", textureScale);
			defaultViewerSelection = config.GetString("defaultViewerSelection", defaultViewerSelection);
			Logger.DebugLog("LocalConfig: sideload " + hasSideLoadContent + ", skipPreview " + skipPreview + ", defaultViewerSelection " + defaultViewerSelection);
		}
	}
}
