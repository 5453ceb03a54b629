/*
 * Shows short status messages and modal prompts in front of the user, and reacts to network,
 * loading and playback events sent through the message center. Start registers every known message
 * under an integer key and subscribes the event handlers. Timed statuses wait in a FIFO queue and
 * Update presents them one at a time, counting them down and fading them out. Prompts go through
 * ShowPromptAt, which also takes the activeMessage slot, so queued statuses wait until the prompt
 * ends or times out. A persistent active message blocks ShowPrompt and changes what handleExit
 * does.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace Elbevan.Zion
{
	public class ZionStatusManager : ZionSingleton<ZionStatusManager>
	{
		/// <summary>
		/// One registered message: its text, how long it stays up, whether it stays until cleared,
		/// and whether the user may cancel it. Instances are shared, because the registry hands
		/// back the same object each time a key is shown.
		/// </summary>
		class ZionStatus
		{
			public string message;
			public float displayTime;
			public bool persist;
			public bool isCancelable;
			/// <summary>
			/// Stays ZionStrings.none for messages built from literal text; ShowPromptAt uses that
			/// to choose between the raw text and a second lookup for the usage event.
			/// </summary>
			public ZionStrings stringId;

			public ZionStatus(string msg, bool persistent = false, float time = 2f, bool cancelable = true)
			{
				message = msg;
				displayTime = time;
				persist = persistent;
				isCancelable = cancelable;
				stringId = ZionStrings.none;
			}

			/// <summary>
			/// The localized text is fetched once, when the entry is built, so message keeps the
			/// text of the locale loaded at that moment.
			/// </summary>
			public ZionStatus(ZionStrings stringId, bool persistent = false, float time = 2f, bool cancelable = true)
			{
				message = ZionSingleton<StringsManager>.Instance.GetLocalizedString(stringId, true);
				displayTime = time;
				persist = persistent;
				isCancelable = cancelable;
				this.stringId = stringId;
			}
		}

		/// <summary>
		/// These values lie far above the localizable ids, so both enums can share the same
		/// integer-keyed registry without clashing.
		/// </summary>
		public enum ZionDebugMessageId
		{
			debug_layoutcenter = 11975,
			debug_layoutadaptive = 11976,
			debug_layoutoffset = 11977,
			debug_test_dialog_prompt_message = 11978,
			debug_framerate_auto = 11979,
			debug_framerate_never = 11980,
			debug_framerate_always = 11981
		}

		/// <summary>
		/// Casting these to int gives the registry keys; each key used by Start must be unique, or
		/// Dictionary.Add throws.
		/// </summary>
		enum ZionLocalizableMessageId
		{
			none = 0,
			doorman_get_ready_title = 988,
			doorman_get_ready_headphones = 989,
			doorman_get_ready_viewer = 990,
			doorman_no_network_found = 991,
			doorman_connect_wifi = 992,
			doorman_settings = 993,
			doorman_continue = 994,
			doorman_wifi_recommended = 995,
			doorman_chooser_title = 996,
			doorman_choose_viewer = 997,
			doorman_choose_device = 998,
			exit_application = 1975,
			internet_is_slow = 1976,
			network_noconnection = 1977,
			network_fetchfailed = 1978,
			network_videotimeout = 1979,
			network_lobbytimeout = 1980,
			playback_pause = 1981,
			playback_mute = 1982,
			playback_resuming = 1983,
			playback_buffering = 1984,
			playback_loading = 1985,
			playback_sorry_video_cannot_be_played_right_now = 1986,
			network_wifi_not_available = 1987,
			playback_disk_full = 1988,
			network_home_lobby_timeout = 1989,
			lobby_parse_err = 1990,
			playback_error = 1991,
			network_home_lobby_failed = 1992,
			exit_playback = 1993,
			reset_view = 1994,
			privacy_policy_header = 1995,
			privacy_policy_body = 1996,
			privacy_policy_accept = 1997,
			privacy_policy_cancel = 1998,
			startup_test_result = 1999,
		}

		public Transform statusTransform;
		public Image statusPanel;
		public Text statusText;
		public ZionModalPrompt dialogPrompt;
		/// <summary>
		/// Registry filled once in Start; every queue and prompt lookup reads from it by integer
		/// key.
		/// </summary>
		private Dictionary<int, ZionStatus> statusMessages = new Dictionary<int, ZionStatus>();
		/// <summary>
		/// Keys of timed statuses waiting to be shown, oldest first; the same key may be queued
		/// more than once and is then shown more than once.
		/// </summary>
		private Queue<int> statusQueue = new Queue<int>();
		/// <summary>
		/// The message currently on screen, from the queue or from a prompt; Update only dequeues
		/// when this is null.
		/// </summary>
		private ZionStatus activeMessage = null;
		/// <summary>
		/// True only while a message is up that the user cannot cancel; the setter does nothing.
		/// </summary>
		public bool messageIsActive {
			get {
				return activeMessage != null && !activeMessage.isCancelable;
			}
			private set {
			}
		}
		/// <summary>
		/// Set only when Update presents a queued key and reset to -1 on deactivation; ShowPromptAt
		/// leaves it unchanged.
		/// </summary>
		private int activeKey = -1;
		/// <summary>
		/// Copied from the active message's persist flag; while true, Update skips the countdown,
		/// so the message stays until this is cleared.
		/// </summary>
		private bool persistMessage = false;
		/// <summary>
		/// Count of pending hide requests that Update uses to drop queued keys.
		/// </summary>
		private int hideMessageCount = 0;
		/// <summary>
		/// Extra seconds added to each display time; the fade-out starts once the timer falls below
		/// this value.
		/// </summary>
		private float bufferTime = 0.75f;
		private float timer = 0f;
		private Vector3 velocity = Vector3.zero;
		private bool shouldPromptOnErrorStatus = false;

		// Use this for initialization
		void Start ()
		{
			// Strings must be loaded first, because the localized ZionStatus constructor reads
			// them right away.
			ZionSingleton<StringsManager>.Instance.LoadCurrentLocaleStrings ();

			// Debug entries use literal text, and most of them stay up for one second.
			statusMessages.Add ((int)ZionDebugMessageId.debug_layoutcenter, new ZionStatus ("Debug: centered two state", false, 1f));
			statusMessages.Add ((int)ZionDebugMessageId.debug_layoutadaptive, new ZionStatus ("Debug: adaptive two state", false, 1f));
			statusMessages.Add ((int)ZionDebugMessageId.debug_layoutoffset, new ZionStatus ("Debug: offset two state", false, 1f));
			statusMessages.Add ((int)ZionDebugMessageId.debug_test_dialog_prompt_message, new ZionStatus ("Debug: test dialog"));
			statusMessages.Add ((int)ZionDebugMessageId.debug_framerate_auto, new ZionStatus ("Auto Framerate", false, 1f));
			statusMessages.Add ((int)ZionDebugMessageId.debug_framerate_never, new ZionStatus ("No Frame Drop", false, 1f));
			statusMessages.Add ((int)ZionDebugMessageId.debug_framerate_always, new ZionStatus ("Always Drop Frames", false, 1f));

			statusMessages.Add ((int)ZionLocalizableMessageId.doorman_get_ready_title, new ZionStatus (ZionStrings.doorman_get_ready_title));
			statusMessages.Add ((int)ZionLocalizableMessageId.doorman_connect_wifi, new ZionStatus (ZionStrings.doorman_connect_wifi));
			statusMessages.Add ((int)ZionLocalizableMessageId.doorman_continue, new ZionStatus (ZionStrings.doorman_continue));
			statusMessages.Add ((int)ZionLocalizableMessageId.doorman_no_network_found, new ZionStatus (ZionStrings.doorman_no_network_found));
			statusMessages.Add ((int)ZionLocalizableMessageId.doorman_settings, new ZionStatus (ZionStrings.doorman_settings));
			statusMessages.Add ((int)ZionLocalizableMessageId.doorman_wifi_recommended, new ZionStatus (ZionStrings.doorman_wifi_recommended));
			statusMessages.Add ((int)ZionLocalizableMessageId.doorman_chooser_title, new ZionStatus (ZionStrings.doorman_chooser_title));
			statusMessages.Add ((int)ZionLocalizableMessageId.doorman_choose_viewer, new ZionStatus (ZionStrings.doorman_choose_viewer));
			statusMessages.Add ((int)ZionLocalizableMessageId.doorman_choose_device, new ZionStatus (ZionStrings.doorman_choose_device));
			statusMessages.Add ((int)ZionLocalizableMessageId.doorman_get_ready_headphones, new ZionStatus (ZionStrings.doorman_get_ready_headphones));
			statusMessages.Add ((int)ZionLocalizableMessageId.doorman_get_ready_viewer, new ZionStatus (ZionStrings.doorman_get_ready_viewer));

			statusMessages.Add ((int)ZionLocalizableMessageId.internet_is_slow, new ZionStatus (ZionStrings.internet_is_slow));
			statusMessages.Add ((int)ZionLocalizableMessageId.network_noconnection, new ZionStatus (ZionStrings.network_noconnection));
			statusMessages.Add ((int)ZionLocalizableMessageId.network_fetchfailed, new ZionStatus (ZionStrings.network_fetchfailed));
			statusMessages.Add ((int)ZionLocalizableMessageId.network_videotimeout, new ZionStatus (ZionStrings.network_videotimeout));
			statusMessages.Add ((int)ZionLocalizableMessageId.network_lobbytimeout, new ZionStatus (ZionStrings.network_lobbytimeout));
			// Persistent with zero time and not cancelable: it stays until cleared, and handleExit
			// quits the app instead of cancelling it.
			statusMessages.Add ((int)ZionLocalizableMessageId.network_wifi_not_available, new ZionStatus (ZionStrings.network_wifi_not_available, true, 0, false));
			statusMessages.Add ((int)ZionLocalizableMessageId.network_home_lobby_timeout, new ZionStatus (ZionStrings.network_home_lobby_timeout));
			statusMessages.Add ((int)ZionLocalizableMessageId.lobby_parse_err, new ZionStatus (ZionStrings.lobby_parse_err));
			statusMessages.Add ((int)ZionLocalizableMessageId.network_home_lobby_failed, new ZionStatus (ZionStrings.network_home_lobby_failed, true, 0, false));

			statusMessages.Add ((int)ZionLocalizableMessageId.playback_pause, new ZionStatus (ZionStrings.playback_pause, false, 1f));
			statusMessages.Add ((int)ZionLocalizableMessageId.playback_mute, new ZionStatus (ZionStrings.playback_mute, false, 1f));
			statusMessages.Add ((int)ZionLocalizableMessageId.playback_resuming, new ZionStatus (ZionStrings.playback_resuming));
			// Loading and buffering entries persist with zero time, so they never count down on
			// their own.
			statusMessages.Add ((int)ZionLocalizableMessageId.playback_buffering, new ZionStatus (ZionStrings.playback_buffering, true, 0));
			statusMessages.Add ((int)ZionLocalizableMessageId.playback_loading, new ZionStatus (ZionStrings.playback_loading, true, 0));
			statusMessages.Add ((int)ZionLocalizableMessageId.playback_error, new ZionStatus (ZionStrings.playback_error, false, 1f));
			statusMessages.Add ((int)ZionLocalizableMessageId.playback_sorry_video_cannot_be_played_right_now, 
				new ZionStatus (ZionStrings.playback_sorry_video_cannot_be_played_right_now, false, 1f));
			statusMessages.Add ((int)ZionLocalizableMessageId.playback_disk_full, new ZionStatus (ZionStrings.playback_disk_full));
			statusMessages.Add ((int)ZionLocalizableMessageId.exit_playback, new ZionStatus (ZionStrings.exit_playback, true, 0));
			statusMessages.Add ((int)ZionLocalizableMessageId.reset_view, new ZionStatus (ZionStrings.reset_view));
			statusMessages.Add ((int)ZionLocalizableMessageId.privacy_policy_header, new ZionStatus (ZionStrings.privacy_policy_header));
			statusMessages.Add ((int)ZionLocalizableMessageId.privacy_policy_body, new ZionStatus (ZionStrings.privacy_policy_body));
			statusMessages.Add ((int)ZionLocalizableMessageId.privacy_policy_accept, new ZionStatus (ZionStrings.privacy_policy_accept));
			statusMessages.Add ((int)ZionLocalizableMessageId.privacy_policy_cancel, new ZionStatus (ZionStrings.privacy_policy_cancel));

			// The startup_test_result key holds the startup_test_failed text.
			statusMessages.Add ((int)ZionLocalizableMessageId.startup_test_result, new ZionStatus (ZionStrings.startup_test_failed, true, 0, false));

			statusMessages.Add ((int)ZionLocalizableMessageId.exit_application, new ZionStatus (ZionStrings.exit_application, true, 0));

			// Start hidden with alpha at zero, so the first CrossFadeAlpha(1, ...) fades in from
			// fully transparent.
			if (statusPanel && statusText)
			{
				statusTransform.gameObject.SetActive (false);
				statusPanel.CrossFadeAlpha (0, 0, true);
				statusText.CrossFadeAlpha (0, 0, true);
			}

			if (dialogPrompt)
			{
				dialogPrompt.gameObject.SetActive (false);
			}

			// Subscribe for messages triggered by Zion events
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler (ZionMessageFormat.OnInternetIsSlow, ShowInternetIsSlowStatus);
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler (ZionMessageFormat.OnNetworkFailed, ShowNetworkErrorStatus);
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler (ZionMessageFormat.OnNetworkRestored, HideNetworkErrorStatus);
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler (ZionMessageFormat.OnPlayerFailed, ShowPlayerFailedStatus);
			// Loading UI is driven in pairs: the start, seek and buffer events show the spinner,
			// and the matching end events hide it again.
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler (ZionMessageFormat.OnResumeFinished, HideLoadingStatus);
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler (ZionMessageFormat.OnHomeLobbyFetchDidTimeout, ShowHomeLobbyDidTimeoutStatus);
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler (ZionMessageFormat.OnBufferStarted, ShowLoadingStatus);
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler (ZionMessageFormat.OnBuffering, UpdateBufferPercent);
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler (ZionMessageFormat.OnBufferStopped, HideLoadingStatus);
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler (ZionMessageFormat.OnPlayerStartLoading, ShowLoadingStatus);
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler (ZionMessageFormat.OnLoading, UpdateLoadingPercent);
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler (ZionMessageFormat.OnPlayerEndLoading, HideLoadingStatus);
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler (ZionMessageFormat.OnSeekStart, ShowLoadingStatus);
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler (ZionMessageFormat.OnSeekComplete, HideLoadingStatus);
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler (ZionMessageFormat.OnDiskFull, ShowDiskFullStatus);
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler (ZionMessageFormat.OnVideoLoadError, ShowVideoLoadErrorStatus);
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler (ZionMessageFormat.OnVideoCancelled, ClearPersistentStatus);
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler (ZionMessageFormat.OnVideoFinished, ClearPersistentStatus);
		}
		
		// Update is called once per frame
		void Update ()
		{
			// Test keys are read only while the controller exists and is enabled; at most one of
			// the three fires per frame, in this order.
			if (ZionSingleton<ZionController>.HasInstance() && ZionSingleton<ZionController>.Instance.isActiveAndEnabled)
			{
				if (ZionSingleton<ZionController>.Instance.GetKeyDown(ZionKey.TestNoConnectionDialog))
				{
					ShowPrompt(ZionLocalizableMessageId.network_noconnection,
						() => {ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Quit(true);});
				}
				else if (ZionSingleton<ZionController>.Instance.GetKeyDown(ZionKey.TestDialog))
				{
					ShowPrompt(ZionDebugMessageId.debug_test_dialog_prompt_message, () => {Logger.DebugLog("ok button hit");}, () => {Logger.DebugLog("cancel button hit");});
				}
				else if (ZionSingleton<ZionController>.Instance.GetKeyPress(ZionKey.TestSlowConnectionDialog))
				{
					ShowInternetIsSlowStatus(null, null);
				}
			}
						
			// The status panel turns toward the gaze-based UI orientation, or toward identity when
			// there is no gaze. A Slerp factor of deltaTime*2 (about 0.033 at 60 fps) moves it
			// part of the way each frame, so it follows smoothly.
			Quaternion orientation = Quaternion.identity;
			if (ZionSingleton<ZionGaze>.HasInstance() && ZionSingleton<ZionGaze>.Instance.isActiveAndEnabled)
			{
				orientation = ZionSingleton<ZionGaze>.Instance.GetUIOrientationNearGaze();
			}

			statusTransform.rotation = Quaternion.Slerp(statusTransform.rotation, orientation, 
				Time.deltaTime * 2f);

			// Each hide request above one drops the oldest queued key, even while a message is
			// active. For example, a count of 3 with 4 queued drops 2, which leaves the count at 1
			// and 2 keys queued.
			while (hideMessageCount > 1)
			{
				if (statusQueue.Count > 0)
				{
					statusQueue.Dequeue();
				}
				hideMessageCount -= 1;
			}

			// The last hide request drops a queued key only when nothing is on screen; the count
			// is reset either way.
			if (hideMessageCount == 1)
			{
				if (activeMessage == null && statusQueue.Count > 0)
				{
					statusQueue.Dequeue();
				}
				hideMessageCount = 0;
			}

			if (activeMessage == null)
			{
				// No active message, so pull a new one out of the queue
				if (statusQueue.Count > 0)
				{
					// Dequeuing a key makes it the active message; the indexer expects the key to
					// be registered, which ShowStatus checks but the direct Enqueue methods rely
					// on Start for.
					activeKey = statusQueue.Dequeue();
					Logger.DebugLog("Presenting message " + activeKey);
					activeMessage = statusMessages[activeKey];

					ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams (ZionMessageFormat.UsageEventShowStatus, 
						new object[] { ZionMessageFormat.UsageInfoMessageType, ZionSingleton<StringsManager>.Instance.GetLocalizedString (activeMessage.stringId, false) });
					
					// A 2 s message gets 2.75 s in total: it stays fully visible until the timer
					// falls below 0.75, fades over 0.5 s, and is deactivated once the timer goes
					// below zero.
					timer = activeMessage.displayTime + bufferTime;
					persistMessage = activeMessage.persist;
				
					statusTransform.gameObject.SetActive(true);

					// A {0} placeholder in the text is filled with 0.
					statusText.text = string.Format(activeMessage.message, 0f);

					statusPanel.CrossFadeAlpha(1, 0.2f, true);
					statusText.CrossFadeAlpha(1, 0.2f, true);
				}
			}
			else
			{
				// Persistent messages skip the countdown entirely, until ClearPersistentStatus
				// turns persistMessage off and lets the remaining timer run out.
				if (!persistMessage)
				{
					timer -= Time.deltaTime;
						
					if (timer < bufferTime)
					{
						statusPanel.CrossFadeAlpha(0, 0.5f, true);
						statusText.CrossFadeAlpha(0, 0.5f, true);
					}
					
					// Deactivating here clears activeMessage, so the next frame can present the
					// next queued key.
					if (timer < 0)
					{
						DeactivateStatusMessage();
					}
				}
			}
		}

		/// <summary>
		/// An exit press on a persistent message either cancels the prompt, when it is cancelable,
		/// or quits with true, when it is not. With no persistent message up, it quits with false.
		/// It always reports the press as handled.
		/// </summary>
		public bool handleExit(bool isLongPress)
		{
			if (this.activeMessage != null && this.activeMessage.persist)
			{
				// exit click dismissed a persistent status
				if (this.activeMessage.isCancelable)
				{
					dialogPrompt.CancelPrompt();
				}
				else
				{
					// can't back out, just quit
					ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Quit(true);
				}
			}
			else
			{
				ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Quit(false);
			}

			return true;
		}

		/// <summary>
		/// Queues the slow-internet status; it is not cancelable-blocked, so it waits behind any
		/// active message.
		/// </summary>
		private void ShowInternetIsSlowStatus(string messageType, Dictionary<string, object> jsonDict)
		{
			ShowStatus ((int)ZionLocalizableMessageId.internet_is_slow);
		}

		/// <summary>
		/// The forward prompt bypasses ShowPrompt's guard, so it replaces whatever is active. Its
		/// OK quits the app unless side-loaded content is present.
		/// </summary>
		private void ShowNetworkErrorStatus(string messageType, Dictionary<string, object> jsonDict)
		{
			ShowPromptForward (ZionLocalizableMessageId.network_noconnection,
				() => { 
					if (!ZionSingleton<LocalConfig>.Instance.hasSideLoadContent) {
						ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Quit(true);
					}
				});
		}

		/// <summary>
		/// Restoring the network hides the dialog, turns off the loading indicator and re-enables
		/// user interaction, but only when a dialog prompt is assigned.
		/// </summary>
		private void HideNetworkErrorStatus(string messageType, Dictionary<string, object> jsonDict)
		{
			if (dialogPrompt != null)
			{
				dialogPrompt.HideDialog();

				ZionSingleton<ZionGaze>.Instance.ShowLoading (false, false);
				ZionSingleton<ZionController>.Instance.SetForceUserInteractionDisabled (false);
			}
		}

		/// <summary>
		/// The empty OK callback still counts as non-null, so the prompt gets an OK button that
		/// simply closes it.
		/// </summary>
		public void ShowFetchFailedStatus(string messageType, Dictionary<string, object> jsonDict)
		{
			ZionSingleton<ZionGaze>.Instance.ShowLoading (false, false);

			ShowPromptForward (ZionLocalizableMessageId.network_fetchfailed,
				() => { });
		}

		/// <summary>
		/// Shares the network_home_lobby_failed entry, which is persistent and not cancelable, so
		/// exit during this prompt quits the app.
		/// </summary>
		public void ShowHomeLobbyDidTimeoutStatus(string messageType, Dictionary<string, object> jsonDict) {
			ShowPromptForward (ZionLocalizableMessageId.network_home_lobby_failed,
				() => { 
					if (!ZionSingleton<LocalConfig>.Instance.hasSideLoadContent) {
						ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Quit(true);
					}
				});
		}

		// Aborts video playback, and displays an alert with the provided message ID
		// Pressing OK on the alert will exit the theater and return to lobby
		private void AbortVideoPlaybackWithMessage(ZionLocalizableMessageId messageId)
		{
			// The loading indicator is hidden first so it does not stay on top of the alert.
			ZionSingleton<ZionGaze>.Instance.ShowLoading (false, false);

			// Temporarily disables back button interaction while prompt is showing
			ZionSingleton<ZionController>.Instance.currentBackPressedHandler = () => { };
				
			// OK leaves the theater only when inside one. During a download, the download is
			// cancelled and the user goes straight to the lobby; otherwise the theater's normal
			// exit path runs.
			ShowPromptForward (messageId,
				() => { 
					if (ZionSingleton<ZionTheaterManager>.Instance.inTheater)
					{	
						if (ZionSingleton<ZionTheaterManager>.Instance.videoDownloadingPage.gameObject.activeSelf)
						{
							ZionSingleton<ZionController>.Instance.CancelMovieDownload ();
							ZionSingleton<ZionController>.Instance.ExitTheaterAndEnterLobby ();
						} 
						else 
						{
							ZionSingleton<ZionTheaterManager>.Instance.UserWantsToExitTheater ();
						}
					}
				});
		}

		private void ShowDiskFullStatus(string messageType, Dictionary<string, object> jsonDict) 
		{
			AbortVideoPlaybackWithMessage (ZionLocalizableMessageId.playback_disk_full);
		}

		private void ShowVideoLoadErrorStatus(string messageType, Dictionary<string, object> jsonDict) 
		{
			AbortVideoPlaybackWithMessage (ZionLocalizableMessageId.playback_error);
		}

		/// <summary>
		/// Only failures that carry a reason produce a prompt; the default is the video-timeout
		/// message, and a decode-error reason switches it to the playback error.
		/// </summary>
		private void ShowPlayerFailedStatus(string messageType, Dictionary<string, object> jsonDict)
		{
			if (jsonDict.ContainsKey (ZionMessageFormat.OnPlayerFailedReason)) 
			{
				ZionSingleton<ZionGaze>.Instance.ShowLoading (false, false);

				ZionLocalizableMessageId messageId = ZionLocalizableMessageId.network_videotimeout;
				if ((string)jsonDict [ZionMessageFormat.OnPlayerFailedReason] == ZionMessageFormat.OnPlayerFailedDecodeError) {
					messageId = ZionLocalizableMessageId.playback_error;
				}

				ShowPromptForward (messageId,
					() => { 
						ZionSingleton<ZionController>.Instance.CancelMovieDownload ();
						ZionSingleton<ZionController>.Instance.ExitTheaterAndEnterLobby ();
					});
			}
		}

		/// <summary>
		/// The event carries a percentage; dividing by 100 gives the 0 to 1 fraction the gaze
		/// progress display takes, for example 45 becomes 0.45.
		/// </summary>
		private void UpdateBufferPercent(string messageType, Dictionary<string, object> jsonDict)
		{
			float percent = DataHelpers.getFloatFromObject (jsonDict, ZionMessageFormat.BufferPercent);
			Logger.DebugLog ("ZionStatusManager.UpdateBufferPercent: " + percent);
			ZionSingleton<ZionGaze>.Instance.UpdateProgressPercent (percent/100f);
		}

		/// <summary>
		/// Both callbacks are set, so the prompt has OK and Cancel; OK quits and Cancel just
		/// closes.
		/// </summary>
		public void showExitAppDialog() {
			ShowPrompt (ZionLocalizableMessageId.exit_application,
				() => { ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Quit(true); },
				() => { });
		}

		public void ShowLobbyParseError()
		{
			ShowPromptForward (ZionLocalizableMessageId.lobby_parse_err, () => { Logger.DebugLog("Lobby parse error acknowledged"); });
		}

		public void ShowLoadingStatus(string messageType, Dictionary<string, object> jsonDict)
		{
			ZionSingleton<ZionGaze>.Instance.ShowLoading (true, true);
		}

		private void UpdateLoadingPercent(string messageType, Dictionary<string, object> jsonDict)
		{
			float percent = DataHelpers.getFloatFromObject (jsonDict, ZionMessageFormat.OnLoadingPercent);
			ZionSingleton<ZionGaze>.Instance.UpdateProgressPercent (percent/100f);
		}

		public void HideLoadingStatus(string messageType, Dictionary<string, object> jsonDict)
		{
			ZionSingleton<ZionGaze>.Instance.ShowLoading (false, false);
		}

		/// <summary>
		/// Builds a one-off persistent status from raw text that is never registered; it is
		/// cancelable only when a cancel callback is given, which changes how handleExit treats it.
		/// </summary>
		public void ShowAlert(string message, ZionModalDialog.OnOk ok = null, ZionModalDialog.OnCancel cancel = null)
		{
			ShowPromptForward (new ZionStatus (message, true, 0, cancel != null), ok, cancel);
		}

		/// <summary>
		/// Empties the waiting queue and turns off persistence, so an active persistent status
		/// starts counting down its remaining time and then deactivates. With zero display time
		/// that is 0.75 s, already below bufferTime, so it starts fading out at once. Open dialogs
		/// are not touched.
		/// </summary>
		private void ClearPersistentStatus(string messageType, Dictionary<string, object> jsonDict)
		{
			Logger.DebugLog ("Clear status message queue");
			persistMessage = false;
			statusQueue.Clear ();
		}

		public void ShowStatus(ZionDebugMessageId messageId)
		{
			ShowStatus ((int)messageId);
		}
		
		/// <summary>
		/// Unknown keys are ignored silently rather than queued.
		/// </summary>
		void ShowStatus(int messageId)
		{
			if (statusMessages.ContainsKey(messageId))
			{
				statusQueue.Enqueue(messageId);
			}
		}

		public void ShowExitPlaybackDialog(ZionModalDialog.OnOk ok, ZionModalDialog.OnCancel cancel)
		{
			// Shown without the dim background.
			ShowPrompt (ZionLocalizableMessageId.exit_playback, ok, cancel, false);
		}

		public void ShowPausePlaybackDialog()
		{
			// Pause, mute and resume enqueue their keys directly, skipping the registry check that
			// ShowStatus makes.
			statusQueue.Enqueue((int)ZionLocalizableMessageId.playback_pause);
		}
		
		public void ShowMutePlaybackDialog()
		{
			statusQueue.Enqueue((int)ZionLocalizableMessageId.playback_mute);
		}

		public void ShowNoWifiDialog()
		{
			// No callbacks gives a NoButton prompt, and since forceModal is false, it is not
			// modal.
			ShowPrompt (ZionLocalizableMessageId.network_wifi_not_available);
		}

		public void ShowVideoNotAvailableNowDialog(ZionModalDialog.OnOk ok = null, ZionModalDialog.OnCancel cancel = null)
		{
			ShowPrompt (ZionLocalizableMessageId.playback_sorry_video_cannot_be_played_right_now, ok, cancel);
		}

		public void ShowResumePlaybackDialog()
		{
			statusQueue.Enqueue((int)ZionLocalizableMessageId.playback_resuming);
		}
		
		public void ShowStartupTestFailedDialog(ZionModalDialog.OnOk ok, ZionModalDialog.OnCancel cancel)
		{
			ShowPrompt (ZionLocalizableMessageId.startup_test_result, ok, cancel);
		}

		public void LogStartupTestResult(string name, bool result)
		{
			OnScreenDebugInfo.AppendMessage ("Startup test " + name + (result ? " passed" : " failed"));
		}
			
		/// <summary>
		/// Hides only the status panel; it does not close the dialog prompt.
		/// </summary>
		private void DeactivateStatusMessage()
		{
			activeKey = -1;
			activeMessage = null;
			statusTransform.gameObject.SetActive(false);
		}

		public void UpdateVrMode(bool vrmode)
		{
			// Places the dialog one unit forward, facing forward.
			dialogPrompt.UpdateDialogPosition(Vector3.forward, Quaternion.LookRotation(Vector3.forward));
		}

		// Show Prompt Functions:

		public void ShowPrompt(ZionDebugMessageId messageId, 
			ZionModalDialog.OnOk ok = null, ZionModalDialog.OnCancel cancel = null, bool showDim = true, bool forceModal = false)
		{
			int iMessageId = (int)messageId;

			if (!statusMessages.ContainsKey(iMessageId))
				return;

			// Returns early when a persistent message is up or the same queued key is already
			// active; activeKey only reflects queued messages, so a repeated prompt is not caught
			// by the key test.
			if (activeMessage != null && (activeMessage.persist || activeKey == iMessageId))
			{
				// don't interrupt active persistent messages, or a message that's already showing
				return;
			}

			ShowPromptAt (statusMessages [(iMessageId)],
			             ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice ().centerCameraWorldOrigin,
			             ZionSingleton<ZionGaze>.Instance.GetUIOrientationNearGaze (),
			             ok, cancel, showDim, forceModal);
		}

		private void ShowPrompt(ZionLocalizableMessageId messageId, 
			ZionModalDialog.OnOk ok = null, ZionModalDialog.OnCancel cancel = null, bool showDim = true, bool forceModal = false)
		{
			int iMessageId = (int)messageId;

			if (!statusMessages.ContainsKey(iMessageId))
				return;

			if (activeMessage != null && (activeMessage.persist || activeKey == iMessageId))
			{
				// don't interrupt active persistent messages, or a message that's already showing
				return;
			}

			ShowPromptAt (statusMessages [(iMessageId)],
				ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice ().centerCameraWorldOrigin,
				ZionSingleton<ZionGaze>.Instance.GetUIOrientationNearGaze (),
				ok, cancel, showDim, forceModal);
		}

		/// <summary>
		/// Unlike ShowPrompt, this overload checks neither the registry nor the active message. The
		/// indexer expects the key to be registered, and the prompt replaces whatever is showing.
		/// </summary>
		private void ShowPromptForward(ZionLocalizableMessageId messageId,
				ZionModalDialog.OnOk ok = null, ZionModalDialog.OnCancel cancel = null, bool showDim = true, bool forceModal = false)
		{
			ShowPromptAt (statusMessages[(int)messageId],
				Vector3.forward * 0.1f, // put it out in front of the face,
				Quaternion.LookRotation (Vector3.forward),
				ok, cancel, showDim, forceModal);
		}

		private void ShowPromptForward(ZionStatus status,
			ZionModalDialog.OnOk ok = null, ZionModalDialog.OnCancel cancel = null, bool showDim = true, bool forceModal = false)
		{
			// Literal-status prompts are placed one unit forward, ten times farther out than the
			// keyed overload.
			ShowPromptAt(status, Vector3.forward, Quaternion.LookRotation(Vector3.forward), ok, cancel, showDim, forceModal);
		}

		private void ShowPromptAt(
			ZionStatus status,
			Vector3 position,
			Quaternion rotation,
			ZionModalDialog.OnOk ok = null,
			ZionModalDialog.OnCancel cancel = null,
			bool showDim = true,
			bool forceModal = false)
		{
			dialogPrompt.gameObject.SetActive (true);

			// A timed message on screen is taken down first; a persistent one stays referenced
			// only until the next line overwrites it.
			if (activeMessage != null && !persistMessage)
			{
				DeactivateStatusMessage ();
			}

			// The prompt takes the activeMessage slot, so Update will not dequeue statuses while
			// it is up. A non-persistent prompt still runs the timer and clears the slot after its
			// display time.
			activeMessage = status;
			
			timer = activeMessage.displayTime + bufferTime;
			persistMessage = activeMessage.persist;

			// The dialog type follows which callbacks are non-null: both give OK and Cancel, one
			// gives a single button, and none gives no button.
			ZionModalPrompt.DialogType dialogType = ZionModalPrompt.DialogType.NoButton;
			if (ok != null && cancel != null) {
				dialogType = ZionModalPrompt.DialogType.OkAndCancel;
			} else if (ok != null) {
				dialogType = ZionModalPrompt.DialogType.OkOnly;
			} else if (cancel != null) {
				dialogType = ZionModalPrompt.DialogType.CancelOnly;
			} else {
				dialogType = ZionModalPrompt.DialogType.NoButton;
			}

			// For the usage event, literal messages are sent as they are, and localized ones are
			// looked up again from their string id.
			string engMessage = string.Empty;
			if (activeMessage.stringId == ZionStrings.none) {
				engMessage = activeMessage.message;
			} else {
				engMessage = ZionSingleton<StringsManager>.Instance.GetLocalizedString(activeMessage.stringId, false);
			}

			ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams (ZionMessageFormat.UsageEventShowModalPrompt, 
				new object[] { ZionMessageFormat.UsageInfoMessageType, engMessage });
			
			// forceModal true always makes the prompt modal. Otherwise it is modal only when it
			// has at least one button.
			bool forceModalPrompt = forceModal || dialogType != ZionModalPrompt.DialogType.NoButton;
			// The wrappers log a click event and then call the given callback. The last callback
			// clears activeMessage, which lets queued statuses resume after the dialog ends.
			dialogPrompt.ShowPrompt(activeMessage.message, position, rotation, dialogType, 
				() => { 
					ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams (ZionMessageFormat.UsageEventClick, 
						new object[] { ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionModalOK, ZionMessageFormat.UsageInfoItemID, engMessage });
					ok(); 
				},
				() => { 
					ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams (ZionMessageFormat.UsageEventClick, 
						new object[] { ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionModalCancel, ZionMessageFormat.UsageInfoItemID, engMessage });
					cancel(); 	
				}, 
				() => { this.activeMessage = null; },
				showDim,
				forceModalPrompt
			);

		}

		/// <summary>
		/// Passes through to the dialog; handleExit uses the same call for cancelable persistent
		/// messages.
		/// </summary>
		public void CancelPrompt()
		{
			dialogPrompt.CancelPrompt();
		}
	}
}
