/*
 * Defines a fixed vocabulary of string names as public static fields of one class, with no methods
 * or logic. Most fields hold their own name as text; for example, Fetch is "Fetch" and
 * OnVideoReady is "OnVideoReady". The fields are grouped by topic, such as fetching, lobbies,
 * playback, downloads, quality, usage events and player callbacks, all inside a single declaration
 * statement.
 */
using UnityEngine;

namespace Elbevan.Zion {
	/// <summary>
	/// The class is not static and has no instance members, so an instance carries nothing; the
	/// fields are reached through the type, as in ZionMessageFormat.Fetch.
	/// </summary>
	public class ZionMessageFormat {
		/// <summary>
		/// These fields are static but neither const nor readonly, so code can reassign them at
		/// runtime, and readers see the current value rather than a compiled-in copy. String == is
		/// ordinal and case-sensitive, so ConfigReady's value "configready" does not equal
		/// "ConfigReady". Values do not always match names: LoadingLobbyID and the four Doorman
		/// lobby IDs gain a "ZionInternal" prefix and drop "ID", StartupTestResultReady and
		/// StartupTestResult gain "On", PlaySoundMessageType, LoadImageMessageType and
		/// MessageTypeKey drop their suffix, and ErrorPts is "pts". DebugLogMessage, ErrorMessage
		/// and AdminMessage all equal "message", so these three cannot be told apart by value.
		/// </summary>
		public static string
			Fetch = "Fetch",
			FetchURL = "FetchURL",
			FetchContainerURL = "FetchContainerURL",
			FetchIsPrefetch = "FetchIsPrefetch",
			FetchHomeLobbyRetry = "FetchHomeLobbyRetry",
			ConfigReady	 = "configready",
			LocalConfig = "localconfig",

			EnterLobby = "EnterLobby",
			LobbyID = "LobbyID",
			LoadingLobbyID = "ZionInternalLoadingLobby",
			DoormanNoNetworkLobbyID = "ZionInternalDoormanNoNetworkLobby",
			DoormanMobileNetworkLobbyID = "ZionInternalDoormanMobileNetworkLobby",
			DoormanHMDChooserLobbyID = "ZionInternalDoormanHMDChooserLobby",
			DoormanEnterAppLobbyID = "ZionInternalDoormanEnterAppLobby",
			DoneLoadingLobby = "DoneLoadingLobby",
			NavBack = "NavBack",
			NavBackToLobby = "NavBackToLobby",

			PlayVideo = "PlayVideo",
			CancelVideo = "CancelVideo",
			StopVideo = "StopVideo",
			PauseVideo = "PauseVideo",
			ResumeVideo = "ResumeVideo",
			StartPlugin = "StartPlugin",
			StopPlugin = "StopPlugin",
			Mute = "Mute",
			Unmute = "Unmute",
			Duck = "Duck",
			Unduck = "Unduck",
			Seek = "Seek",
			SeekPercentage = "SeekPercentage",

			Download = "Download",
			DownloadURL = "DownloadURL",
			DownloadPath = "DownloadPath",
			ForceRefetch = "ForceRefetch",
			ReleaseDownload = "ReleaseDownload",
			ReleaseDownloadURL = "ReleaseDownloadURL",

			PlaySoundMessageType = "PlaySound",
			PlaySoundURL = "PlaySoundURL",

			LoadImageMessageType = "LoadImage",
			LoadImageURL = "LoadImageURL",
			LoadImagePath = "LoadImagePath",

			SetToggleFramerateMode = "SetToggleFramerateMode",
			ToggleFramerateMode = "ToggleFramerateMode",
			ToggleFramerateModeAlwaysDrop = "ToggleFramerateModeAlwaysDrop",
			ToggleFramerateModeNeverDrop = "ToggleFramerateModeNeverDrop",
			ToggleFramerateModeAuto = "ToggleFramerateModeAuto",

			Vibrate = "Vibrate",
			VibrateDuration = "VibrateDuration",

			SetVolume 		= "SetVolume",
			SetVolumeValue	= "SetVolumeValue",

			SetQuality = "SetQuality",
			SetQualityValue = "SetQualityValue",
			SetQualityValueAuto = "SetQualityValueAuto",
			SetQualityValueHigh = "SetQualityValueHigh",
			SetQualityValueMedium = "SetQualityValueMedium",
			SetQualityValueLow = "SetQualityValueLow",

			SetVRMode = "SetVRMode",
			VRMode = "VRMode",

			PauseAppActivity = "PauseAppActivity",
			ResumeAppActivity = "ResumeAppActivity",

			PauseVideoPlayerActivity = "PauseVideoPlayerActivity",
			ResumeVideoPlayerActivity = "ResumeVideoPlayerActivity",
			ResumeVideoPlayerActivityPaused = "ResumeVideoPlayerActivityPaused",

			DisplayDeviceId = "DisplayDeviceId",
			OpenNetworkSettings = "OpenNetworkSettings",
			SendDiagnosticInfo = "SendDiagnosticInfo",
			DebugCrashAppNow = "DebugCrashAppNow",

			LaunchReferrer = "LaunchReferrer",
			ShowSideloadWorld = "ShowSideloadWorld",

			UpdateAudioDevice = "UpdateAudioDevice",
			PreferredAudioDeviceId = "PreferredAudioDeviceId",
			SetSubtitlePreference = "SetSubtitlePreference",
			SubtitlePreference = "SubtitlePreference",

			UsageEventClick = "UsageEventClick",
			UsageEventHover = "UsageEventHover",
			UsageEventGesture = "UsageEventGesture",
			UsageEventPlaylistViewEnter = "UsageEventPlaylistViewEnter",
			UsageEventPlaylistViewExit = "UsageEventPlaylistViewExit",
			UsageEventPreviewEnter = "UsageEventPreviewEnter",
			UsageEventPreviewExit = "UsageEventPreviewExit",
			UsageEventPostPlayEnter = "UsageEventPostPlayEnter",
			UsageEventPostPlayExit = "UsageEventPostPlayExit",
			UsageEventShowModalPrompt = "UsageEventShowModalPrompt",
			UsageEventShowStatus = "UsageEventShowStatus",
			UsageEventTransitionStart = "UsageEventTransitionStart",
			UsageEventTransitionEnd = "UsageEventTransitionEnd",
			UsageEventCorruptImageFile = "UsageEventCorruptImageFile",

			UsageAction = "UsageAction",
			UsageActionChooseHMD = "UsageActionChooseHMD",
			UsageActionChooseMono = "UsageActionChooseMono",
			UsageActionHMDSetup = "UsageActionHMDSetup",
			UsageActionEnterApp = "UsageActionEnterApp",
			UsageActionGalleryNext = "UsageActionGalleryNext",
			UsageActionGalleryPrevious = "UsageActionGalleryPrevious",
			UsageActionGalleryScrollNext = "UsageActionGalleryScrollNext",
			UsageActionGalleryScrollPrevious = "UsageActionGalleryScrollPrevious",
			UsageActionGalleryScrollJump = "UsageActionGalleryScrollJump",
			UsageActionShowMore = "UsageActionShowMore",
			UsageActionPlaylistItemSelect = "UsageActionPlaylistItemSelect",
			UsageActionPlaylistItemTwoStateSelect = "UsageActionPlaylistItemTwoStateSelect",
			UsageActionNextVideo = "UsageActionNextVideo",
			UsageActionCurrentVideo = "UsageActionCurrentVideo",
			UsageActionCancel = "UsageActionCancel",
			UsageActionPlaybackHotspot = "UsageActionPlaybackHotspot",
			UsageActionPlaybackUIActivate = "UsageActionPlaybackUIActivate",
			UsageActionPlaybackUIDismiss = "UsageActionPlaybackUIDismiss",
			UsageActionPlaybackUIPlay = "UsageActionPlaybackUIPlay",
			UsageActionPlaybackUIPause = "UsageActionPlaybackUIPause",
			UsageActionPlaybackUIExit = "UsageActionPlaybackUIExit",
			UsageActionPlaybackUIActivateSeek = "UsageActionPlaybackUIActivateSeek",
			UsageActionPlaybackUIActivateVolume = "UsageActionPlaybackUIActivateVolume",
			UsageActionReplay = "UsageActionReplay",
			UsageActionPlayNext = "UsageActionPlayNext",
			UsageActionChangeViewer = "UsageActionChangeViewer",
			UsageActionRecenter = "UsageActionRecenter",
			UsageActionModalOK = "UsageActionModalOK",
			UsageActionModalCancel = "UsageActionModalCancel",
			UsageActionSettings = "UsageActionSettings",
			UsageActionContinue = "UsageActionContinue",
			UsageActionDebugMenuUnlock = "UsageActionDebugMenuUnlock",
			UsageActionUserAlertAction = "UsageActionUserAlertAction",
			UsageActionAdminMessageAction = "UsageActionAdminMessageAction",

			UsageInfoItemID = "UsageInfoItemID",
			UsageInfoVideoID = "UsageInfoVideoID",
			UsageInfoPlaylistID = "UsageInfoPlaylistID",
			UsageInfoMessageType = "UsageInfoMessageType",
			UsageInfoTransitionTarget = "UsageInfoTransitionTarget",
			UsageInfoTarget = "UsageInfoTarget",
			UsageInfoName = "UsageInfoName",
			UsageInfoUrl = "UsageInfoUrl",
			UsageInfoSize = "UsageInfoSize",
			UsageInfoIndex = "UsageInfoIndex",
			UsageInfoLayoutName = "UsageInfoLayoutName",
			UsageInfoMarkupVersion = "UsageInfoMarkupVersion",

			OnHomeLobbyReady = "OnHomeLobbyReady",
			OnHomeLobbyFetchDidTimeout = "OnHomeLobbyFetchDidTimeout",
			OnNetworkFailed = "OnNetworkFailed",
			OnNetworkRestored = "OnNetworkRestored",
			OnVideoFinished = "OnVideoFinished",
			OnVideoPlaybackError = "OnVideoPlaybackError",
			OnDownloadReady = "OnDownloadReady",
			OnLocaleChanged = "OnLocaleChanged",
			StartupTestResultReady = "OnStartupTestResultReady",
			StartupTestResult = "OnStartupTestResult",
			OnBuffering = "OnBuffering",
			BufferPercent = "BufferPercent",
			OnBufferStarted = "OnBufferStarted",
			OnBufferStopped = "OnBufferStopped",
			OnResumeFinished = "OnResumeFinished",
			OnAppLaunchedWithDeepLink = "OnAppLaunchedWithDeepLink",
			OnUserAlert = "OnUserAlert",
			OnAdminMessage = "OnAdminMessage",

			OnEnsureAppIsResumed = "OnEnsureAppIsResumed",

			OnPlayerStartLoading = "OnPlayerStartLoading",
			OnPlayerEndLoading = "OnPlayerEndLoading",
			OnPlayerFailed = "OnPlayerFailed",
			OnPlayerFailedReason = "OnPlayerFailedReason",
			OnPlayerFailedVideoDownloadTimeout = "OnPlayerFailedVideoDownloadTimeout",
			OnPlayerFailedDecodeError = "OnPlayerFailedDecodeError",

			OnInternetIsSlow = "OnInternetIsSlow",

			OnLoading = "OnLoading",
			OnLoadingPercent = "OnLoadingPercent",

		OnFetchComplete = "OnFetchComplete",
		OnFetchFailed = "OnFetchFailed",
		OnFrameDropping = "OnFrameDropping",
		OnStreamDisplay = "OnStreamDisplay",
		OnStreamDisplayText = "OnStreamDisplayText",
		OnStreamLayoutChanged = "OnStreamLayoutChanged",
		OnStreamLayoutChangedLayout = "OnStreamLayoutChangedLayout",
		OnVideoReady = "OnVideoReady",

		OnVideoReadyThumbPath = "OnVideoReadyThumbPath",
		OnVideoReadySubtitlePath = "OnVideoReadySubtitlePath",
		OnVideoReadyThumbWidth = "OnVideoReadyThumbWidth",
		OnVideoReadyThumbHeight = "OnVideoReadyThumbHeight",
		OnVideoReadyThumbsPerRow = "OnVideoReadyThumbsPerRow",
		OnVideoReadyTotalThumbs = "OnVideoReadyTotalThumbs",
		OnVideoReadyIsAtmos = "OnVideoReadyIsAtmos",
		OnVideoReadyIsAdaptiveStreaming = "OnVideoReadyIsAdaptiveStreaming",
			OnLoadImageReady = "OnLoadImageReady",

			OnVideoCancelled = "OnVideoCancelled",
			OnVideoPaused = "OnVideoPaused",
			OnVideoResumed = "OnVideoResumed",

			OnVolumeChanged = "OnVolumeChanged",
			OnSeekStart = "OnSeekStart",
			OnSeekComplete = "OnSeekComplete",
			OnMuted = "OnMuted",
			OnUnmuted = "OnUnmuted",

			OnVRMode = "OnVRMode",

			OnGazeTriggerSet = "OnGazeTriggerSet",
			OnGazeTriggerValue = "OnGazeTriggerValue",
			OnGazeTriggerValueTimeout = "OnGazeTriggerValueTimeout",
			OnGazeTriggerValueTap = "OnGazeTriggerValueTap",
			OnAnnounceUserAgent = "OnAnnounceUserAgent",
			UserAgent = "UserAgent",
			BuildNumber = "BuildNumber",
			LinkAPIVersion = "LinkAPIVersion",

			MessageTypeKey = "MessageType",

			DebugLog = "DebugLog",
			DebugLogMessage = "message",
			Error = "Error",
			ErrorMessage = "message",
			ErrorPts = "pts",
			AdminMessage = "message",

			PlaylistItemType = "PlaylistItemType",
			PlaylistItemTypeLobby = "PlaylistItemTypeLobby",
			PlaylistItemTypeTitle = "PlaylistItemTypeTitle",
			OnDiskFull = "OnDiskFull",
			OnVideoLoadError = "OnVideoLoadError";
	}


}
