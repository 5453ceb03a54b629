/*
 * Runs the lobby screen. EnterLobby records and announces the target lobby, then either starts a
 * transition or builds the gallery at once. With a transition, the middle phase builds it.
 * SetUpGallery lays out the widget root, and CreateLobby fills each lobby group from the playlist
 * widgets registered in allPlaylists, then starts the background and depth-map downloads. Their
 * callbacks set the loaded flags and prepare the video sphere. The preview, info, playlist and
 * privacy dialogs are layered on a modal stack whose bottom entry is the gallery, pushed in Start.
 * Listeners added with AddEnterLobbyListener are called once the gallery is built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Protocol = Elbevan.Zion.Protocol;
using UnityEngine;
using UnityEngine.UI;

namespace Elbevan.Zion {
	public class ZionLobbyManager : ZionSingleton<ZionLobbyManager>, RenderableObjectReceiver {
		/// <summary>
		/// Signature for listeners that receive the lobby whose gallery has just been built.
		/// </summary>
		public delegate void DidEnterLobby(RenderableObject.Lobby lobby);
		/// <summary>
		/// Combined enter-lobby listeners; null until the first listener is added, and null again
		/// once Delegate.Remove strips the last one.
		/// </summary>
		private DidEnterLobby didEnterLobbyMulticastDelegate;

		/// <summary>
		/// Assigned early in EnterLobby, before any building starts; SetUpGallery, LoadLobbyAssets
		/// and the dialogs all read the lobby from here.
		/// </summary>
		public RenderableObject.Lobby currentLobby { get; private set; }

		public GameObject galleryObject;

		public ZionModalPreview previewDialogScript;

		public ZionModalInfo infoDialog = null;

		public ZionModalPlaylistView moreView = null;

		public GameObject infoButtonTransform = null;

		public GameObject resetOrientation;

		/// <summary>
		/// Playlist widgets keyed by the group class string; PopulatePlaylist looks up each lobby
		/// group's groupClass here.
		/// </summary>
		public Dictionary<string, IPlaylist> allPlaylists = new Dictionary<string, IPlaylist>();

		public ZionDebugUI debugUI;

		public enum centerLayoutTypes {center, adaptive, offset};
		public centerLayoutTypes centerLayoutButton = centerLayoutTypes.offset;
		/// <summary>
		/// ZionModalInfo and ZionModalPlaylistView read this as the world Y position when placing
		/// themselves.
		/// </summary>
		public float verticalOffset = 0.2f;
		/// <summary>
		/// Local position of the gallery outside VR mode; in VR mode SetUpGallery and OnVRMode use
		/// Vector3.zero instead.
		/// </summary>
		public Vector3 monoOffset = Vector3.zero;

		public GalleryScroll galleryScroll;

		/// <summary>
		/// The gallery pushed in Start is the permanent bottom entry. PopModalAndShowBelow and
		/// ResetModalStack never pop below one entry, and only the top entry is left active.
		/// </summary>
		private Stack<GameObject> modalStack = new Stack<GameObject>();

		public GameObject globalNav;

		public ZionModalPrivacy privacyDialog;
		public GameObject privacyButton;
		public GameObject secretButtons;

		public ZionVideoSphere videoSphere;
		public bool BackgroundIsLoaded { get { return backgroundIsLoaded; } }

		/// <summary>
		/// Last status reported to OnTransitionStatusChanged; stays None until a transition has
		/// run.
		/// </summary>
		public ZionTransition.Status transitionStatus = ZionTransition.Status.None;

		ZionTransition _transition;
		ZionPlaylistItemReceiver playlistItemReceiver;
		/// <summary>
		/// Passed as the transition flag to SetLobbyTexture when OnTextureReady delivers a
		/// background image.
		/// </summary>
		public static bool allowBackgroundTransition = false;

		/// <summary>
		/// URL of the background download still pending; empty means none, so the cancel calls run
		/// only when it is non-empty.
		/// </summary>
		private string backgroundUrl = string.Empty;
		private bool backgroundIsLoaded = false;

		/// <summary>
		/// Pending depth-map download URL, handled the same way as backgroundUrl.
		/// </summary>
		private string depthTextureURL = string.Empty;
		public Texture2D blackTexture, depthTexture;
		public bool hasDepthTexture;

		/// <summary>
		/// The receiver is handed this manager, which implements RenderableObjectReceiver, so
		/// fetched items are delivered to OnRenderableObjectReady.
		/// </summary>
		public ZionLobbyManager() {
			playlistItemReceiver = new ZionPlaylistItemReceiver(this);
		}

		void Awake() {
			// Stays true until the first CreateLobby finishes.
			startupLobbyLoad = true;
			
			// Falls back to a scene search when the inspector field was left unassigned.
			if( videoSphere == null )
			{
				videoSphere = ZionLobbyManager.FindObjectOfType<ZionVideoSphere>();
			}

			_transition = ZionSingleton<ZionController>.Instance.GetComponent<ZionTransition>();

			// Lets OnVRMode move the gallery between monoOffset and the origin whenever VR mode
			// changes.
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnVRMode, OnVRMode);
		}

		void Start() {
			privacyDialog.headerText.text = ZionSingleton<StringsManager>.Instance.GetLocalizedString (ZionStrings.privacy_policy_header);
			privacyDialog.bodyText.text = ZionSingleton<StringsManager>.Instance.GetLocalizedString (ZionStrings.privacy_policy_body);
			privacyDialog.okText.text = ZionSingleton<StringsManager>.Instance.GetLocalizedString (ZionStrings.privacy_policy_accept);
			privacyDialog.cancelText.text = ZionSingleton<StringsManager>.Instance.GetLocalizedString (ZionStrings.privacy_policy_cancel);

			if (previewDialogScript != null) {
				previewDialogScript.gameObject.SetActive(false);
			}


			var device = ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice ();
			if (device.showResetOrientation ()) {
				var resetOrientationText = resetOrientation.GetComponentInChildren<Text>();
				resetOrientationText.text = ZionSingleton<StringsManager>.Instance.GetLocalizedString (ZionStrings.reset_view);
				resetOrientation.SetActive (true);
			}

			// The global navigation is shown only in release builds.
			if (globalNav != null && ZionSingleton<Logger>.Instance.buildlevel == Logger.BuildLevel.Release) {
				globalNav.SetActive (true);
			}

			// Makes the gallery the bottom of the modal stack; every later push hides it and the
			// last pop shows it again.
			modalStack.Push(galleryObject);
		}

		void Update() {
			// The refresh key re-enters the current lobby with a full transition, rebuilding its
			// gallery.
			if (ZionSingleton<ZionController>.Instance.GetKeyUp(ZionKey.LobbyRefresh)) {
				EnterLobby(currentLobby, true);
			}
		}

		/// <summary>
		/// True only when both the home lobby and the current lobby exist and their ids differ.
		/// </summary>
		public bool BackButtonCanGoBack() {
			var homeLobby = ZionSingleton<ZionController>.Instance.homeLobby;
			var canGoBack = false;
			if (homeLobby != null && currentLobby != null && currentLobby.lobbyId != homeLobby.lobbyId ) {
				canGoBack = true;
			}
			return canGoBack;
		}
		public void HandleQuitButtonPress() {
			RenderableObject.Lobby homeLobby = ZionSingleton<ZionController>.Instance.homeLobby;
			if (homeLobby == null) {
				ZionSingleton<ZionStatusManager>.Instance.handleExit(false);
				return; // we're on a disconnected launch, just exit
			}

			// Order of precedence: an open preview is cancelled first; otherwise a non-home lobby
			// goes back home; from the home lobby the press exits the app.
			if (previewDialogScript.isActiveAndEnabled) {
				previewDialogScript.CancelPreview();
			} else if (currentLobby != null && currentLobby.lobbyId != homeLobby.lobbyId) {
				ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(
					ZionMessageFormat.NavBack
				);

				EnterLobby(homeLobby);
			} else {
				ZionSingleton<ZionStatusManager>.Instance.handleExit(false);
			}
		}

		/// <summary>
		/// Fills the lobby groups in list order, waiting for each group's playlist to finish plus
		/// two extra frames. Only then does it start the environment asset downloads and clear
		/// startupLobbyLoad.
		/// </summary>
		public IEnumerator CreateLobby(RenderableObject.Lobby lobby)
		{
			// When a canvas is assigned, its UI events are routed through the gaze event camera.
			if (canvas) {
				canvas.worldCamera = ZionSingleton<ZionGaze>.Instance.GetEventCamera();	
			}
			
			Dictionary<string, System.Object> worldStyle = null;
			// The layout's optional "style" entry is the world style handed to every group's
			// playlist widget.
			if (lobby.lobbyLayout.ContainsKey ("style")) {
				worldStyle = (Dictionary<string, System.Object>)lobby.lobbyLayout ["style"];
			}

			for (int groupIndex = 0; groupIndex < lobby.lobbyGroups.Count; groupIndex++) {
				RenderableObject.LobbyGroup lg = lobby.lobbyGroups [groupIndex];

				yield return PopulatePlaylist(lg, lg.playlist, lobby.sourceURL, lobby.markupVersion, worldStyle);

				yield return null;
				yield return null;
			}

			LoadLobbyAssets ();

			startupLobbyLoad = false;
		}

		/// <summary>
		/// Removing first means re-registering a name replaces the old widget instead of making
		/// Dictionary.Add throw on a duplicate key.
		/// </summary>
		public void AddPlaylist(string playlistName, IPlaylist playlist) {
			if (allPlaylists.ContainsKey(playlistName)) {
				allPlaylists.Remove(playlistName);
			}

			allPlaylists.Add(playlistName, playlist);
		}

		public void RemovePlaylist(string playlistName) {
			allPlaylists.Remove(playlistName);
		}

		IEnumerator PopulatePlaylist(RenderableObject.LobbyGroup lg, RenderableObject.Playlist pl, string sourceURL, MarkupVersion markupVersion, Dictionary<string, System.Object> worldStyle) {
			// based on the groupClass, go get the playlist widget
			if (lg.groupClass != null && allPlaylists.ContainsKey(lg.groupClass)) {
				IPlaylist playlistView = allPlaylists [lg.groupClass];

				if( playlistView == null ) {
					Logger.DebugLog("Playlist not found! Expecting: " + lg.groupClass);
					yield break;
				}

				yield return playlistView.ApplyPlaylistObject (lg.playlist, sourceURL, markupVersion, worldStyle);
			}
		}

		public void EnterLobby(RenderableObject.Lobby lobby, bool doTransition = true)
		{
			// Entering is ignored entirely while a status message is active.
			if (ZionSingleton<ZionStatusManager>.Instance.messageIsActive) {
				return;
			}

			if (!ZionSingleton<ZionController>.Instance.vrmode) {
				ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice ().ClampRotation = true;
			}

			ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(
					ZionMessageFormat.EnterLobby,
					new object[] {ZionMessageFormat.LobbyID, (lobby != null) ? lobby.lobbyId : ZionMessageFormat.LoadingLobbyID}
			);

			// During the transition, back presses go to the controller's transition handler;
			// OnTransitionStatusChanged restores HandleQuitButtonPress at OnTransitionInEnd.
			ZionSingleton<ZionController>.Instance.currentBackPressedHandler = ZionSingleton<ZionController>.Instance.HandleQuitButtonPressDuringTransition;

			currentLobby = lobby;
			var homeLobby = ZionSingleton<ZionController>.Instance.homeLobby;
			if (homeLobby != null && currentLobby != null) {
				// Secret buttons are visible only in the home lobby, and only when both lobbies
				// are known.
				secretButtons.SetActive(currentLobby.lobbyId == homeLobby.lobbyId);
			}

			if (debugUI) {
				debugUI.SetCurrentURL (currentLobby.sourceURL);
			}

			// With a transition, the gallery is built when the transition reports its middle
			// phase. Without one, it is built immediately and the transition is never continued.
			if (doTransition) {
				ZionSingleton<ZionGaze>.Instance.ShowLoading(true);
				_transition.StartTransition(true, true, true, OnTransitionStatusChanged);
			} else {
				StartCoroutine(SetUpGallery(false));
			}
		}

		/// <summary>
		/// For every GameObject value in the map, each renderer's shared material is reassigned the
		/// shader that Shader.Find returns for the same shader name.
		/// </summary>
		private void RemoveShadersFromBundle(Dictionary<string, UnityEngine.Object> assetObjects)
		{
			foreach (string name in assetObjects.Keys) {
				var assetGameObject = assetObjects!=null && assetObjects[name] is GameObject?assetObjects[name] as GameObject:null;
				if (assetGameObject!=null) {
					RemoveShadersFromGameObject(assetGameObject);
				}
			}
		}

		/// <summary>
		/// Walks the whole hierarchy depth-first, handling the object's own renderers before
		/// recursing into each child.
		/// </summary>
		private void RemoveShadersFromGameObject(GameObject go) {
			foreach (var rend in go.GetComponents<Renderer>()) {
				var mat = rend.sharedMaterial;
				var name = mat.shader.name;
				mat.shader = Shader.Find (name);
			}
			// also recurse through child gameobjects
			foreach (Transform childTransform in go.transform) {
				RemoveShadersFromGameObject (childTransform.gameObject);
			}
		}

		/// <summary>
		/// Activates the lobby and the gaze cursor. If a preview dialog exists, it also reactivates
		/// the gallery and hides the preview.
		/// </summary>
		public void Enter()
		{
			OnScreenDebugInfo.AppendMessage("Entering lobby");
			gameObject.SetActive(true);
			ZionSingleton<ZionGaze>.Instance.Show(true);

			if (previewDialogScript) {
				if (galleryObject != null && !galleryObject.activeSelf) {
					galleryObject.SetActive(true);
				}

				previewDialogScript.gameObject.SetActive(false);
			}

			if (!ZionSingleton<ZionController>.Instance.vrmode) {
				var device = ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice();
				device.ClampRotation = true;
			}

			privacyButton.SetActive(InHomeLobby);
		}

		/// <summary>
		/// Hides the preview and pops one modal before deactivating; the gallery at the bottom of
		/// the stack is never popped.
		/// </summary>
		public void Exit()
		{
			OnScreenDebugInfo.AppendMessage("Exiting from lobby");
			
			previewDialogScript.HideDialog();
			PopModalAndShowBelow ();
			this.gameObject.SetActive(false);
		}

		public void PreviewVideo(GameObject targetGameObject, RenderableObject.Title title, bool pushModal = true)
		{
			privacyButton.SetActive(false);

			// With skipPreview set, the movie download starts at once and no dialog or modal is
			// shown.
			if (ZionSingleton<LocalConfig>.Instance.skipPreview) {
				ZionSingleton<ZionController>.Instance.DownloadMovie(title);
			} else {
				if (previewDialogScript == null) {
					Debug.LogError("Failed to find the preview dialog box.");
					return;
				}

				if (ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().ShouldResetAfterTransition()) {
					ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Recenter();
				}

				Dictionary<string, System.Object> worldStyleDict = null;
				if (currentLobby.lobbyLayout.ContainsKey ("style")) {
					worldStyleDict = (Dictionary<string, System.Object>) currentLobby.lobbyLayout ["style"];
				}

				// With pushModal false, the preview is shown without being put on the modal stack,
				// so nothing below it is hidden.
				if( pushModal ) {
					PushModalAndHideBelow(previewDialogScript.gameObject);
				}
				
				// OK fetches the title's playlist item, and the result arrives at
				// OnRenderableObjectReady. Cancel hides the dialog, pops it, reactivates every
				// WidgetGroup under the lobby including inactive ones, and restores the privacy
				// button.
				previewDialogScript.ShowPreview(
					title, targetGameObject, _transition.transitionInSeconds,
					() => {
						// Ok - Go to VOD
						var device = ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice();
						device.OnEnteringTheater();
						playlistItemReceiver.FetchPlaylistItem(title.getPlaylistItem());
						if (ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().ShouldResetAfterTransition()) {
							ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Recenter();
						}
					},
					() => {
						// Cancel - Clean preview
						previewDialogScript.HideDialog();
						PopModalAndShowBelow ();
						
						// Activate any widgets that are ready to be displayed again.
						foreach (WidgetGroup widgetGroup in GetComponentsInChildren<WidgetGroup>(true)) {
							widgetGroup.Activate();
						}

						if (ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().ShouldResetAfterTransition()) {
							ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Recenter();
						}

						privacyButton.SetActive(InHomeLobby);
					},
					currentLobby.markupVersion,
					worldStyleDict
				);
			}
		}

		/// <summary>
		/// Dereferences both currentLobby and the controller's homeLobby, so both must be set
		/// before this is read.
		/// </summary>
		public bool InHomeLobby {
			get {
				return currentLobby.lobbyId == ZionSingleton<ZionController>.Instance.homeLobby.lobbyId;
			}
		}

		/// <summary>
		/// No OK callback is passed; the cancel callback hides the info dialog and pops it off the
		/// modal stack.
		/// </summary>
		public void InfoDialog()
		{
			if (infoDialog != null) {
				PushModalAndHideBelow(infoDialog.gameObject);

				infoDialog.ShowInfo(null,
				                    () => {
					infoDialog.HideDialog();
					PopModalAndShowBelow ();
				});
			}
		}

		public void ShowMoreViewDialog( Dictionary<string, System.Object> structDict, Dictionary<string, System.Object> styleDict, RenderableObject.Playlist playlist ) {
			if (moreView != null) {
				// The enter usage event here and the exit event in the cancel callback carry the
				// same title and playlist ID pair, bracketing the view.
				ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(
					ZionMessageFormat.UsageEventPlaylistViewEnter,
					new object[] {ZionMessageFormat.UsageInfoItemID, playlist.title, ZionMessageFormat.UsageInfoPlaylistID, playlist.playlistID}
				);

				PushModalAndHideBelow(moreView.gameObject);

				Dictionary<string, System.Object> worldStyleDict = null;
				if (currentLobby.lobbyLayout.ContainsKey ("style")) {
					worldStyleDict = (Dictionary<string, System.Object>) currentLobby.lobbyLayout ["style"];
				}

				moreView.ShowPlaylistView(
					null,
					() => {
						ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(
							ZionMessageFormat.UsageEventPlaylistViewExit,
							new object[] {ZionMessageFormat.UsageInfoItemID, playlist.title, ZionMessageFormat.UsageInfoPlaylistID, playlist.playlistID}
						);

						moreView.HideDialog();
						PopModalAndShowBelow ();
					},
					structDict, styleDict, playlist,
					worldStyleDict
				);
			}
		}

		/// <summary>
		/// Appending to the parameters builds new combined delegates, so the caller's own variables
		/// are unchanged. On OK or cancel, the caller's handler runs first, then the dialog hides
		/// and pops.
		/// </summary>
		public void ShowPrivacyPolicy(ZionModalDialog.OnOk onOk, ZionModalDialog.OnCancel onCancel) {
			PushModalAndHideBelow(privacyDialog.gameObject);
			onOk += delegate() {
				privacyDialog.HideDialog();
				PopModalAndShowBelow ();
			};

			onCancel += delegate() {
				privacyDialog.HideDialog();
				PopModalAndShowBelow ();
			};

			privacyDialog.ShowPrivacyPolicy(onOk, onCancel);
		}

		/// <summary>
		/// Only Title objects act. The modal stack returns to the gallery, whitelist layers are
		/// cleared, and the movie download starts; any other type is ignored.
		/// </summary>
		public void OnRenderableObjectReady(RenderableObject.RenderableObject obj)
		{
			if (obj.type == Protocol.TypeTitle) {
				ResetModalStack ();
				ZionSingleton<ZionWhitelist>.Instance.ClearAllWhitelistLayers ();
				ZionSingleton<ZionController>.Instance.DownloadMovie((RenderableObject.Title)obj);
			}
		}

		public void SetLobbyTexture(string url, Texture2D tex, bool transition = true) {
			videoSphere.SetTexture(url, tex, transition);
		}

		public void PrepareLobbyImageTexture(int textureFlag, int width, int height) {
			videoSphere.PrepareElbevan5ImageMaterial(textureFlag, width, height);
		}

		/// <summary>
		/// Shows blackTexture with a null URL and no transition.
		/// </summary>
		public void ClearLobbyTexture() {
			SetLobbyTexture(null, blackTexture, false);
		}

		/// <summary>
		/// Out-start hides the gaze cursor, the middle phase builds the gallery, in-start clears
		/// the sphere to black, and in-end restores the normal back handler.
		/// </summary>
		private void OnTransitionStatusChanged(ZionTransition.Status currentStatus, ZionTransition transition) {
			transitionStatus = currentStatus;

			if (currentStatus == ZionTransition.Status.OnTransitionOutStart) {
				ZionSingleton<ZionGaze>.Instance.Show(false);
			} else if (currentStatus == ZionTransition.Status.OnTransitionMiddle) {
				StartCoroutine(SetUpGallery(true));
			} else if (currentStatus == ZionTransition.Status.OnTransitionInStart) {
				ClearLobbyTexture();
			} else if (currentStatus == ZionTransition.Status.OnTransitionInEnd) {
				ZionSingleton<ZionController>.Instance.currentBackPressedHandler = HandleQuitButtonPress;
			}
		}

		public GameObject GetWidgetObject( string name ) {
			return galleryObject.GetComponent<WidgetRoot>().GetWidgetObject( name );
		}

		/// <summary>
		/// Layout, groups, highlights, positioning and pixels-per-unit all finish before the
		/// transition is continued. The lobby therefore fades in already built, and listeners are
		/// notified last.
		/// </summary>
		IEnumerator SetUpGallery(bool doTransition)
		{
			yield return galleryObject.GetComponent<WidgetRoot> ().SetupLayout (currentLobby.layoutName, currentLobby.markupVersion, currentLobby.lobbyLayout);
			yield return null;

			yield return CreateLobby(currentLobby);
			// Highlight colours and the initial scroll target are applied only when the scroll
			// component exists and its object is active.
			if (galleryScroll && galleryScroll.gameObject.activeSelf) {
				galleryScroll.ApplyHighlightColorsAndTitles ();
				galleryScroll.TargetIndexInit (galleryScroll.GetActivePosition ());
			}

			if (!ZionSingleton<ZionController>.Instance.vrmode) {
				galleryObject.transform.localPosition = monoOffset;
			} else {
				galleryObject.transform.localPosition = Vector3.zero;
			}
			
			// Pixels-per-unit is refreshed after the gallery has moved.
			ZionSingleton<ZionUpdateUI>.Instance.UpdatePixelsPerUnit (transform);
			yield return null;

			ClearLobbyTexture();

			if (doTransition) {
				_transition.ContinueTransition();
				if (ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().ShouldResetAfterTransition()) {
					ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Recenter();
				}
				ZionSingleton<ZionGaze>.Instance.ShowLoading(false);
			}

			ZionSingleton<ZionGaze>.Instance.Show(true);

			BroadcastLobbyEntry (currentLobby);

			privacyButton.SetActive(InHomeLobby);
		}

		/// <summary>
		/// Tells the device it is out of the theater, then resets the loaded flags and cancels any
		/// pending downloads. It then requests the lobby's environment assets.
		/// </summary>
		public void LoadLobbyAssets() {
			ZionDeviceInterface device = ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice();
			device.OnExitingTheater();
			// Flags are reset before downloads start, so they stay false until this lobby's assets
			// arrive. A previous lobby's download still pending is cancelled, so its late result
			// cannot land on this lobby.
			backgroundIsLoaded = false;
			hasDepthTexture = false;
			depthTexture = null;
			if (backgroundUrl != string.Empty) {
				ZionSingleton<ZionDownloadManager>.Instance.CancelDownloadImageAndLoadTexture(backgroundUrl, OnTextureLoadReady);
				backgroundUrl = string.Empty;
			}
			if (depthTextureURL != string.Empty) {
				ZionSingleton<ZionDownloadManager>.Instance.CancelDownloadTexture(depthTextureURL, OnDepthTextureReady);
				depthTextureURL = string.Empty;
			}

			if (currentLobby.environmentAssets.Count > 0) {
				foreach (RenderableObject.Asset environmentAsset in currentLobby.environmentAssets) {
					Logger.DebugLog("ASSET TYPE::" + environmentAsset.assetType);
					// Only the exact types "Background" and "depth-map" are handled; others are
					// only logged. If several backgrounds are listed, each one cancels the
					// previous pending request, so only the last stays pending.
					switch(environmentAsset.assetType) {
					case "Background":
						SetVideoSphereUrl(environmentAsset.assetURL);
						break;
					case "depth-map":
						Logger.DebugLog("depth map found");
						SetDepthTextureUrl(environmentAsset.assetURL);
						break;
					}
				} // end foreach
			} // end if
		}

		private void SetVideoSphereUrl(string url) {
			// At most one background request stays pending; the older one is cancelled before the
			// URL is replaced.
			if (backgroundUrl != string.Empty) {
				ZionSingleton<ZionDownloadManager>.Instance.CancelDownloadImageAndLoadTexture(backgroundUrl, OnTextureLoadReady);
			}

			backgroundUrl = url;
			ZionSingleton<ZionDownloadManager>.Instance.DownloadImageAndLoadTexture(url, OnTextureLoadReady);
		}

		private void SetDepthTextureUrl(string url) {
			// Same one-pending-request rule as the background, for the depth map.
			if (depthTextureURL != string.Empty) {
				ZionSingleton<ZionDownloadManager>.Instance.CancelDownloadTexture(depthTextureURL, OnDepthTextureReady);
			}

			depthTextureURL = url;
			ZionSingleton<ZionDownloadManager>.Instance.DownloadTexture(url, OnDepthTextureReady);
		}

		private void OnTextureReady(string url, Texture2D lobbyImage) {
			Logger.DebugLog("Lobby texture ready! Displaying it on video sphere. " + url);

			// Clearing the URL marks the request as finished, so a later load has nothing to
			// cancel.
			backgroundUrl = string.Empty;
			backgroundIsLoaded = true;

			ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(
					ZionMessageFormat.DoneLoadingLobby
			);

			SetLobbyTexture(url, lobbyImage, allowBackgroundTransition);
		}

		private void OnDepthTextureReady(string url, Texture2D lobbyImage) {
			Logger.DebugLog("Lobby Depth Map Rready " + url);

			depthTextureURL = string.Empty;
			// The depth texture and its flag are set together; LoadLobbyAssets resets both
			// together.
			hasDepthTexture = true;
			depthTexture = lobbyImage;
		}

		private void OnTextureLoadReady( string url, int textureFlag, int imageWidth, int imageHeight ) {
			Logger.DebugLog("OnTextureLoadReady " + url);

			// Mirrors OnTextureReady but receives the image format flag and size. It prepares the
			// sphere's material instead of assigning a Texture2D.
			backgroundUrl = string.Empty;
			backgroundIsLoaded = true;

			ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(
					ZionMessageFormat.DoneLoadingLobby
			);

			PrepareLobbyImageTexture(textureFlag, imageWidth, imageHeight);
			//needs to be called on render thread
			ZionMedia.IssuePluginEvent((int)ZionMedia.PluginAPI.PrepareImageTexture );
		}

		/// <summary>
		/// A listener added twice is combined twice and called twice per lobby entry.
		/// </summary>
		public void AddEnterLobbyListener (DidEnterLobby action) {
			if (didEnterLobbyMulticastDelegate == null) {
				didEnterLobbyMulticastDelegate = action;
			} else {
				didEnterLobbyMulticastDelegate = (DidEnterLobby)Delegate.Combine(didEnterLobbyMulticastDelegate, action);
			}
		}

		public void RemoveEnterLobbyListener (DidEnterLobby action) {
			if (didEnterLobbyMulticastDelegate != null) {
				// Delegate.Remove drops only the last matching occurrence and leaves the chain
				// unchanged when the listener is absent.
				didEnterLobbyMulticastDelegate = (DidEnterLobby)Delegate.Remove(didEnterLobbyMulticastDelegate, action);
			}
		}

		private void BroadcastLobbyEntry(RenderableObject.Lobby lobby) {
			if (didEnterLobbyMulticastDelegate != null) {
				didEnterLobbyMulticastDelegate (lobby);
			}
		}

		// Modal stack behaviour.
		void PushModalAndHideBelow(GameObject go) {
			
			// Hide all modal in the stack. 
			foreach (GameObject stackedGO in modalStack) {
				// Every modal already stacked, the gallery included, is deactivated. The pushed
				// object itself is not activated here.
				stackedGO.SetActive(false);
			}
				
			modalStack.Push(go);
		}

		void PopModalAndShowBelow() {
			// Make sure the first modal is always the gallery
			if (modalStack.Count > 1) {
				// The popped modal is not deactivated here; callers hide it with HideDialog before
				// popping.
				modalStack.Pop();

				if (modalStack.Count > 0) {
					modalStack.Peek().SetActive(true);	
				}
			} 
		}

		/// <summary>
		/// Everything above the gallery is popped and deactivated, playlist views have their
		/// widgets cleared, and the gallery is reactivated.
		/// </summary>
		public void ResetModalStack() {
			while (modalStack.Count > 1) {
				var modal = modalStack.Pop ();
				//Clean up playlist modal if we have one
				if (modal.GetComponent<ZionModalPlaylistView> () != null) {
					modal.GetComponent<ZionModalPlaylistView> ().ClearPlaylistView ();
				}
				modal.SetActive (false);
			}
			modalStack.Peek().SetActive(true);		
		}
		
		public void OnVRMode(string messageType, Dictionary<string, System.Object> jsonDict){
			// The message's VRMode entry is read as a bool and chooses between the origin and
			// monoOffset.
			bool vrMode = (bool)jsonDict [ZionMessageFormat.VRMode];
			
			if (galleryObject) {
				galleryObject.transform.localPosition = vrMode ? Vector3.zero : monoOffset;
			}
		}

		/// <summary>
		/// Resources.UnloadUnusedAssets runs asynchronously; the returned operation is not kept.
		/// </summary>
		public void UnloadUnusedAssets() {
			Resources.UnloadUnusedAssets ();
		}

		/// <summary>
		/// Set true in Awake and false at the end of every CreateLobby run.
		/// </summary>
		public bool startupLobbyLoad;
		/// <summary>
		/// Optional; when set, CreateLobby points its world camera at the gaze event camera.
		/// </summary>
		public Canvas canvas;
		public Texture thumbTexture;
	}
}
