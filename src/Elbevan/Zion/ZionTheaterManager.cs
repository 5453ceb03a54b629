/*
 * Runs a video theater session: Enter starts fetching a title's playlist item and shows a loading
 * page, StartPlay begins playback once a ready message arrives, and the exit and finish paths hand
 * control back to the lobby. Video events reach it as message-center callbacks registered in
 * Awake, which forward pause, resume and seek state to the video sphere and the on-screen
 * controls. Update polls a play key, counts down an auto-collapse timer for the controls and asks
 * the subtitle provider for text about ten times a second. Session flags such as
 * _userStoppedPlayback, _userCancelledDownload and _videoWasPlayingWhenFailed are reset in Enter
 * and read in OnVideoFinished to choose between returning to the lobby, shutting the media down or
 * showing the finished page with the next title.
 */
using UnityEngine;
using System.Collections.Generic;
using SubtitlesParser.Classes;
using System;
using UnityEngine.UI;

namespace Elbevan.Zion
{
    public class ZionTheaterManager : ZionSingleton<ZionTheaterManager>, RenderableObjectReceiver {

        /// <summary>
        /// Resource name used to load both the subtitle Font and its Texture when the locale does
        /// not start with "zh".
        /// </summary>
        private const string SUBTITLE_FONT_DEFAULT = "Roboto-Medium";
        /// <summary>
        /// Chosen in Start in place of the default when the current locale string starts with "zh".
        /// </summary>
        private const string SUBTITLE_FONT_LANG_ZH = "NotoSansCJKsc-Medium";

        public delegate void TheaterStatusDelegate(bool inTheater);
        /// <summary>
        /// Raised with true at the end of Enter and with false in Exit.
        /// </summary>
        public event TheaterStatusDelegate OnTheaterStatus;

        public ZionVideoSphere render;
        public ZionTheaterVideoButtons videoUI;
        public PlaybackControlsHotspot hotspot;
        public ZionTheaterBufferInfoUI bufferInfo;
        public ZionVideoFinishedPage videoFinishedPage;
        public ZionModalVideoLoading videoDownloadingPage;
        public GameObject resetOrientation;
        public AtmosLogo atmosLogo;
        /// <summary>
        /// When true, the next StartPlay ignores the Atmos flag in the ready message; StartPlay
        /// then resets it, so it affects one start only.
        /// </summary>
        private bool _discardAtmosLogo = false;

        public GameObject subtitles;

        /// <summary>
        /// True only after the last subtitle parse reported success; Exit, FinishExitTheater and
        /// OnVideoFinished clear it so the next video parses again.
        /// </summary>
        public bool HasSubtitles
        {
            get { return subtitlesLoaded; }
        }

        /// <summary>
        /// The user's subtitle preference, set by the SetSubtitlePreference message and flipped by
        /// ToggleSubtitles; Update polls for text only when this and HasSubtitles are both true.
        /// </summary>
        public bool IsSubtitleButtonEnabled {
            get { return subtitleButtonEnable; }
        }

        /// <summary>
        /// Seconds the controls stay open without gaze on an object in gaze-timeout mode before
        /// Update collapses them.
        /// </summary>
        public float controlsTimeout = 5.0f;
        /// <summary>
        /// Set by Enter and cleared by Exit; the app pause and resume hooks return early while it
        /// is false, and HmdInputDidChange shows the hotspot only while it is true.
        /// </summary>
        public bool inTheater = false;
        /// <summary>
        /// Set by the finished page's play button and consumed by the next title that reaches
        /// OnRenderableObjectReady.
        /// </summary>
        public bool requestedPlayNext = false;
        /// <summary>
        /// HmdInputDidChange keeps this and trackToGaze as opposites: this one is true in
        /// gaze-timeout mode.
        /// </summary>
        public bool trackHotspotToGaze = true;
        public bool trackToGaze = false;
        private RenderableObject.Title currentTitle;
        /// <summary>
        /// Last title delivered without a play-next request; MovieFinished offers it on the
        /// finished page and goes straight to the lobby when it is null.
        /// </summary>
        private RenderableObject.Title nextTitle;
        /// <summary>
        /// Counts down by Time.deltaTime in Update and is refilled to controlsTimeout on collapse
        /// or while gaze rests on an object.
        /// </summary>
        private float uiTimer = 0.0f;
        private bool _userStoppedPlayback = false;
        private bool _userCancelledDownload = false;
        private bool isApplicationPaused = false;
        /// <summary>
        /// When true, OnVideoFinished only logs and leaves the theater as it is instead of exiting
        /// or showing the finished page.
        /// </summary>
        private bool videoWasPlayingWhenApplicationPaused = false;
        /// <summary>
        /// Recorded when VR focus is lost so that regaining focus resumes playback only if the
        /// video was running at that moment.
        /// </summary>
        private bool videoWasPlayingWhenVrFocusLost = false;
        /// <summary>
        /// Set by OnPlayerFailed and cleared in Enter; when set, OnVideoFinished calls Exit rather
        /// than showing the finished page.
        /// </summary>
        private bool _videoWasPlayingWhenFailed = false;
        /// <summary>
        /// Created in the constructor with this manager, which implements RenderableObjectReceiver,
        /// so fetched titles can come back through OnRenderableObjectReady.
        /// </summary>
        private ZionPlaylistItemReceiver playlistItemReceiver;

        private bool subtitleButtonEnable;
        private bool subtitlesLoaded = false;
        /// <summary>
        /// Searched by BinarySearchSubtitle, which needs the items sorted by StartTime and not
        /// overlapping.
        /// </summary>
        private List<SubtitleItem> subtitleItems;
        /// <summary>
        /// Time of the last subtitle poll in Update, used to hold polls to one per 0.1 seconds.
        /// </summary>
        private float lastSubtitleUpdateTime = 0.0f;
        private Text subtitleText;

        /// <summary>
        /// One delegate, built in Awake, that StartPlay adds to the device's recenter event and the
        /// exit paths remove again.
        /// </summary>
        private ZionDeviceInterface.RecenterHandler recenterHandler;

        public ZionTheaterManager() {
            playlistItemReceiver = new ZionPlaylistItemReceiver(this);
        }

        /// <summary>
        /// Zeroes the world rotation of the controls and the finished page so they match the view
        /// after the device recenters.
        /// </summary>
        private void RecenterHandler(ZionDeviceInterface sender) {
            if (videoUI != null) {
                videoUI.transform.eulerAngles = Vector3.zero;
            }
            if (videoFinishedPage != null) {
                videoFinishedPage.transform.eulerAngles = Vector3.zero;
            }
        }

        /// <summary>
        /// Registers message handlers before any message can arrive, hides the subtitle panel until
        /// a parse succeeds and builds the recenter delegate.
        /// </summary>
        void Awake() {
            ZionMessageCenter.Instance.AddMessageHandler(ZionMessageFormat.OnVideoPaused,
                new ZionMessageCenter.HandleMessage(OnVideoPaused));
            ZionMessageCenter.Instance.AddMessageHandler(ZionMessageFormat.OnVideoResumed,
                new ZionMessageCenter.HandleMessage(OnVideoResumed));
            ZionMessageCenter.Instance.AddMessageHandler(ZionMessageFormat.OnVideoFinished,
                new ZionMessageCenter.HandleMessage(OnVideoFinished));
            ZionMessageCenter.Instance.AddMessageHandler(ZionMessageFormat.OnSeekComplete,
                new ZionMessageCenter.HandleMessage(OnSeekComplete));
            ZionMessageCenter.Instance.AddMessageHandler(ZionMessageFormat.OnVRMode,
				new ZionMessageCenter.HandleMessage(OnVRMode));
			ZionMessageCenter.Instance.AddMessageHandler(ZionMessageFormat.OnEnsureAppIsResumed,
			    new ZionMessageCenter.HandleMessage(OnEnsureAppIsResumed));
			ZionMessageCenter.Instance.AddMessageHandler(ZionMessageFormat.OnPlayerFailed,
			    new ZionMessageCenter.HandleMessage(OnPlayerFailed));
            ZionMessageCenter.Instance.AddMessageHandler(ZionMessageFormat.SetSubtitlePreference,
                (messageType, jsonDict) => {
                    subtitleButtonEnable = (bool)jsonDict[ZionMessageFormat.SubtitlePreference];
                });

            subtitles.SetActive(false);
            // The true argument also searches inactive children, which is needed because the panel
            // was deactivated on the line above.
            subtitleText = subtitles.GetComponentInChildren<Text>(true);

            recenterHandler = new ZionDeviceInterface.RecenterHandler(RecenterHandler);
        }

        /// <summary>
        /// Hooks the finished page buttons, hides the controls and hotspot until playback, applies
        /// the current input mode and sets up VR focus handling and the subtitle font.
        /// </summary>
        void Start() {
            if (videoFinishedPage != null) {
                if (videoFinishedPage.stopButton) {
                    videoFinishedPage.stopButton.onPointerClickCallback = OnVideoFinishedPageStopButtonClicked;
                }
                if (videoFinishedPage.playButton) {
                    videoFinishedPage.playButton.onPointerClickCallback = OnVideoFinishedPagePlayButtonClicked;
                }
                if (videoFinishedPage.replayButton) {
                    videoFinishedPage.replayButton.onPointerClickCallback = OnVideoFinishedPageReplayButtonClicked;
                }
            }

            if (videoUI) {
                videoUI.gameObject.SetActive(false);
            }
            if (hotspot) {
                hotspot.Show(false);
            }

            // Applies the current input mode's hotspot and tracking settings, and starts the
            // auto-collapse timer full.
            HmdInputDidChange();
            uiTimer = controlsTimeout;

            if (ZionDeviceManager.Instance.GetCurrentDevice().showResetOrientation()) {
                resetOrientation.SetActive(true);
            }

            // Pauses on focus loss only if the video is running, and records whether it was so the
            // acquire handler knows whether to resume.
            ZionDeviceManager.Instance.GetCurrentDevice().VrFocusLost += () => {
                if (IsPlaying()) {
                    videoWasPlayingWhenVrFocusLost = !IsPaused();
                    if (!IsPaused()) {
                        TogglePlay();
                    }
                }
            };
            // Resumes only when playback was running at focus loss and is now paused, so a video
            // the user paused stays paused.
            ZionDeviceManager.Instance.GetCurrentDevice().VrFocusAcquired += () => {
                if (IsPlaying() && videoWasPlayingWhenVrFocusLost) {
                    if (IsPaused()) {
                        TogglePlay();
                    }
                }
            };

            string fontFilePath = SUBTITLE_FONT_DEFAULT;
            if (ZionSingleton<StringsManager>.Instance.GetCurrentLocale().StartsWith("zh")) {
                fontFilePath = SUBTITLE_FONT_LANG_ZH;
            }
            // The same resource name is loaded as a Font and as a Texture; the texture is then set
            // on the Materials/Font material, which is the shared loaded asset, so the change
            // applies wherever that material is used.
            subtitleText.font = Resources.Load<Font>(fontFilePath);
            Texture fontTexture = Resources.Load<Texture>(fontFilePath);
            Material fontMaterial = Resources.Load<Material>("Materials/Font");
            fontMaterial.mainTexture = fontTexture;
            subtitleText.material = fontMaterial;
        }

        void Update() {
            // The play key toggles playback only while the controls are hidden, leaving the key
            // free for the open controls.
            if (!videoUI.active && ZionController.Instance.GetKeyUp(ZionKey.TheaterTogglePlay) && IsPlaying()) {
                TogglePlay();
            }

            // Auto-collapse works only in gaze-timeout mode while playing; with controlsTimeout 5
            // and 60 frames per second, about 300 frames without gaze on an object collapse the
            // controls.
            if (IsPlaying() && videoUI.active && ZionController.Instance.IsGazeTimeoutSelectionActive()) {
                uiTimer -= Time.deltaTime;
                if (uiTimer < 0) {
                    videoUI.Collapse(1.0f, true);
                    uiTimer = controlsTimeout;
                }
                // Gaze on an object refills the timer every frame, so controls being looked at
                // never collapse.
                if (ZionGaze.Instance.isOnObject) {
                    uiTimer = controlsTimeout;
                }
            }

            // Polls at most about ten times a second; a video time of 12.345 seconds is sent as
            // 12345 ms, and the total length is fetched but not used.
            if (HasSubtitles && IsSubtitleButtonEnabled && (UnityEngine.Time.time - lastSubtitleUpdateTime > .1f)) {
                lastSubtitleUpdateTime = UnityEngine.Time.time;
                float time = 0f;
				float total = 0f;
				ZionMedia.JMGetVideoTime(ref time, ref total);
                ZionSingleton<ZionSubtitleProvider>.Instance.GetNextSubtitleText((int)(time * 1000f), OnSubtitle);
            }
        }

        /// <summary>
        /// The time argument is ignored; the text goes straight to the panel.
        /// </summary>
        public void OnSubtitle(int timeMS, string text)
        {
            UpdateSubtitleText(text);
        }

        public void ApplicationDidPause() {
			if (!inTheater) return;

            // This opens the exit dialog rather than exiting; the pause below still runs so the
            // video stops behind the dialog.
            if (LocalConfig.Instance.exitVideoOnAppPause) {
                UserWantsToExitTheater();
            }

			Logger.DebugLog ("Theater ApplicationDidPause");
            if (IsVideoReady() && IsPlaying()) {
                ZionMessageCenter.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.PauseVideo);
            }
        }

        public void ApplicationDidResume() {
			if (!inTheater) return;

            Logger.DebugLog ("Theater ApplicationDidResume");
            if (IsVideoReady() && IsPaused()) {
            }
        }

        /// <summary>
        /// Forwards to ApplicationDidResume only while isApplicationPaused is set.
        /// </summary>
        void OnEnsureAppIsResumed(string messageType, Dictionary<string, object> jsonDict) {
            Logger.DebugLog("OnEnsureAppIsResumed called. isApplicationPaused? " + this.isApplicationPaused);
            if (this.isApplicationPaused) {
                this.ApplicationDidResume();
            }
        }

	    /// <summary>
	    /// Only marks the failure; OnVideoFinished, when it arrives, chooses Exit because of this
	    /// flag.
	    /// </summary>
	    void OnPlayerFailed(string msg, Dictionary<string, object> json) {
			_videoWasPlayingWhenFailed = true;
		}

        /// <summary>
        /// Starts a session: fetches the title's next playlist item, resets the session flags,
        /// shows the controls object with the hotspot hidden and puts up the loading page before
        /// announcing inTheater.
        /// </summary>
        public void Enter(RenderableObject.Title title) {
        	Logger.DebugLog("Theater Enter");
			ZionGaze.Instance.Distance = 0.8f;
        	// The back button now runs this manager's quit handling for the whole session.
        	ZionController.Instance.currentBackPressedHandler = ZionSingleton<ZionTheaterManager>.Instance.HandleQuitButtonPress;
			currentTitle = title;
			playlistItemReceiver.FetchPlaylistItem(title.getNextPlaylistItem(), true);
			OnScreenDebugInfo.AppendMessage("Entering theater");
            _userStoppedPlayback = false;
            _userCancelledDownload = false;
            _videoWasPlayingWhenFailed = false;
			if (videoFinishedPage) {
				videoFinishedPage.gameObject.SetActive(false);
			}
			if (videoUI) {
				videoUI.gameObject.SetActive(true);
			}
            if (hotspot) {
                hotspot.Show(false);
            }
            // The loading page copies the title text and thumbnail texture from the lobby's
            // preview dialog and is placed at that dialog's object, so the dialog and its thumb
            // Renderer must exist here.
            ShowVideoLoadingPage(ZionLobbyManager.Instance.previewDialogScript.titleText.text,
                ZionLobbyManager.Instance.previewDialogScript.thumb.GetComponent<Renderer>().material.mainTexture,
                ZionLobbyManager.Instance.previewDialogScript.gameObject);
			inTheater = true;
			if (this.OnTheaterStatus != null) {
				this.OnTheaterStatus(this.inTheater);
			}
		}


        /// <summary>
        /// Shown only while nothing is playing; a replay or next title started mid-play gets no
        /// loading page.
        /// </summary>
        private void ShowVideoLoadingPage(string title, Texture thumbTex, GameObject positionTo) {
            if (videoDownloadingPage != null && !this.IsPlaying()) {
                Logger.DebugLog("VideoLoadingPage ShowLoading " + title);
                ZionGaze.Instance.Show(true);
                videoDownloadingPage.ShowLoading(title, thumbTex, positionTo,
                    () => {
                        // Setting both flags makes a later OnVideoFinished skip FinishPlay and
                        // only show the gaze cursor, since the cancel path below already leaves
                        // for the lobby.
                        _userStoppedPlayback = true;
                        _userCancelledDownload = true;
                        Logger.DebugLog("ZionTheaterManager.ShowVideoLoadingPage -> cancel button, calling ExitTheaterAndEnterLobby");
                        ZionController.Instance.CancelMovieDownload();
                        render.FinishPlay();
                        ZionDeviceManager.Instance.GetCurrentDevice().recenterHandler -= recenterHandler;
                        ZionController.Instance.ExitTheaterAndEnterLobby();
                    });
            }
        }
		
		public void EnableStereo(bool doEnable) {
			render.EnableStereo(doEnable);
		}

        /// <summary>
        /// Searches the range of count items from start for the last item whose StartTime is at or
        /// before the time, then returns it only if the time is also at or before its EndTime. With
        /// items 0–900, 1000–1900 and 2000–2900 ms, 1500 goes right at mid 1, left at mid 2 and
        /// returns the second item; 950 goes left and fails the end check, giving null for a gap.
        /// </summary>
        private static SubtitleItem BinarySearchSubtitleHelper(
            List<SubtitleItem> items,
            int start,
            int count,
            int currentTimeMs)
        {
            if (count == 0) {
                return null;
            } else if (count == 1) {
                return items[start].StartTime <= currentTimeMs && currentTimeMs <= items[start].EndTime ?
                    items[start] : null;
            }

            // For count 2, mid is start + 1 and both halves have one item, so every call shrinks
            // the range and the recursion ends.
            int mid = start + count / 2;
            if (items[mid].StartTime <= currentTimeMs) {
                return BinarySearchSubtitleHelper(items, mid, start + count - mid, currentTimeMs);
            } else {
                return BinarySearchSubtitleHelper(items, start, mid - start, currentTimeMs);
            }
        }

        /// <summary>
        /// Converts seconds to milliseconds with truncation, so 12.3456 seconds becomes 12345 ms;
        /// subtitleItems must be set before this is called.
        /// </summary>
        private SubtitleItem BinarySearchSubtitle(float currentTime)
        {
            return BinarySearchSubtitleHelper(
                subtitleItems, 0, subtitleItems.Count, (int)(currentTime * 1000));
        }

        public void StartPlay(Dictionary<string,object> jsonDict) {
            // Subscribes to recenter events for the playback session. Every exit path below
            // unsubscribes, so each route back to the lobby must keep that removal to avoid
            // leaving the handler attached. A replay or next video in the same session is still
            // subscribed, so the handler is taken off first and stays attached once.
            ZionDeviceManager.Instance.GetCurrentDevice().recenterHandler -= recenterHandler;
            ZionDeviceManager.Instance.GetCurrentDevice().recenterHandler += recenterHandler;
            Logger.DebugLog("Theater startPlay");
            if (render) {
                render.StartPlay("not used");
            }
            // The Atmos flag is read only if the key is present and the logo is not being
            // discarded; a non-bool value makes the cast throw.
            bool isAtmos = false;
            if (!_discardAtmosLogo && jsonDict.ContainsKey(ZionMessageFormat.OnVideoReadyIsAtmos)) {
                isAtmos = (bool)jsonDict[ZionMessageFormat.OnVideoReadyIsAtmos];
                Logger.DebugLog("IsAtmos: " + isAtmos);
            }
            _discardAtmosLogo = false;
            if (videoUI) {
                videoUI.SetVideoProperty(jsonDict);
                videoUI.volumeTrigger.ShowDolby(isAtmos);
            }

            // Subtitles are parsed once per session; an empty or missing path skips parsing, and
            // the path must form an absolute URI or the Uri constructor throws.
            if (!this.subtitlesLoaded) {
                string subtitlePath = jsonDict.GetString(ZionMessageFormat.OnVideoReadySubtitlePath, string.Empty);
                if (subtitlePath != null && subtitlePath != string.Empty) {
                    ZionSingleton<ZionSubtitleProvider>.Instance.Parse(
                        new Uri(subtitlePath),
                        this.OnSubtitleReady);
                }
            }

            Logger.DebugLog("ZionTheaterManager.StartPlay: hide video downloading page");
            // Playback has started, so the loading page goes, the hotspot appears, rotation is no
            // longer clamped, clicks on empty space toggle the controls and the gaze cursor is
            // hidden.
            HideVideoDownloadPage();
            if (hotspot != null) {
                hotspot.Show(true);
            }

            ZionDeviceManager.Instance.GetCurrentDevice().ClampRotation = false;
            ZionController.Instance.zionInputModule.onNullClick = TriggerToggle;
            ZionGaze.Instance.Show(false);

            if (isAtmos) {
                atmosLogo.Show();
            }
        }

        /// <summary>
        /// The panel is shown only if the parse succeeded and the user wants subtitles; the text is
        /// cleared so no stale line appears.
        /// </summary>
        public void OnSubtitleReady(Uri uri, bool success) {
            this.subtitlesLoaded = success;

            if (this.subtitleButtonEnable) {
                subtitles.SetActive(success);
            }

            this.UpdateSubtitleText(string.Empty);
        }

		/// <summary>
		/// These three queries report false when no video sphere is assigned.
		/// </summary>
		public bool IsVideoReady() {
			return render == null ? false : render.IsVideoReady();
		}
		
		public bool IsPlaying() {
            return render == null ? false : render.IsPlaying();
		}
  
        public bool IsPaused() {
            return render == null ? false : render.IsPaused();
		}

        /// <summary>
        /// Collapses the controls and shows the exit dialog; while it is open, back cancels the
        /// prompt, confirming runs FinishExitTheater and cancelling restores the theater back
        /// handler.
        /// </summary>
        public void UserWantsToExitTheater() {
            if (videoUI) {
                videoUI.Collapse(1.0f, true);
            }
            
            ZionController.Instance.currentBackPressedHandler = () => {
                ZionStatusManager.Instance.CancelPrompt();
            };
            ZionStatusManager.Instance.ShowExitPlaybackDialog(this.FinishExitTheater, () => {
                ZionController.Instance.currentBackPressedHandler = ZionTheaterManager.Instance.HandleQuitButtonPress;
            });
        }

        /// <summary>
        /// Clears subtitles, moves back-button handling to the transition handler and sends
        /// StopVideo; _userStoppedPlayback makes the following OnVideoFinished take the
        /// return-to-lobby branch.
        /// </summary>
        private void FinishExitTheater()
        {
            subtitlesLoaded = false;
            subtitles.SetActive(false);
            ZionController.Instance.currentBackPressedHandler = ZionController.Instance.HandleQuitButtonPressDuringTransition;
            Logger.DebugLog("Theater UserWantsToExitTheater");
            _userStoppedPlayback = true;
            ZionMessageCenter.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.StopVideo);
            if (videoUI) {
                videoUI.Collapse(1.0f, true);
            }
            ZionDeviceManager.Instance.GetCurrentDevice().recenterHandler -= recenterHandler;
        }

        /// <summary>
        /// Assigned as the input module's click-on-nothing handler during playback.
        /// </summary>
        public void TriggerToggle() {
            ToggleVideoUI();
        }

        /// <summary>
        /// The panel follows the preference even when no subtitles are loaded, and the new value is
        /// broadcast as a SetSubtitlePreference message.
        /// </summary>
        public void ToggleSubtitles()
        {
            this.subtitleButtonEnable = !this.subtitleButtonEnable;
            subtitles.SetActive(this.subtitleButtonEnable);
            ZionMessageCenter.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.SetSubtitlePreference,
                ZionMessageFormat.SubtitlePreference, this.subtitleButtonEnable);
        }
       
        /// <summary>
        /// Does nothing until the video is ready; the local paused state is not changed here but by
        /// OnVideoPaused and OnVideoResumed when the player confirms.
        /// </summary>
        public void TogglePlay() {
            if (IsVideoReady()) {
                if (IsPaused()) {
                    Logger.DebugLog("ZionTheaterManager is paused. Telling plugin to resume");
                    ZionMessageCenter.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick,
                        ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionPlaybackUIPlay);
                    ZionMessageCenter.Instance.SendMessageOfTypeAndParams (ZionMessageFormat.ResumeVideo);
                    if (videoUI != null && videoUI.active) {
                        videoUI.Collapse(1.0f, true);
                    }
                } else {
					Logger.DebugLog("ZionTheaterManager is playing. Telling plugin to pause");
                    ZionMessageCenter.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick,
                        ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionPlaybackUIPause);
                    ZionMessageCenter.Instance.SendMessageOfTypeAndParams (ZionMessageFormat.PauseVideo);
                    // Pausing brings the controls back with refreshed state and opens the pause
                    // dialog, which MovieFinished later cancels.
                    if (videoUI && !videoUI.active) {
                        videoUI.UpdateUI();
                        videoUI.Restore(0.5f);
                    }
                    ZionStatusManager.Instance.ShowPausePlaybackDialog();
				}
			}
		}
 
		// use to temporarily hide the UI
		public void Dim() {
			if (videoUI) {
				videoUI.Collapse(1.0f, true);
			}
            if (bufferInfo) {
                bufferInfo.gameObject.SetActive(false);
            }
            if (videoFinishedPage) {
                videoFinishedPage.gameObject.SetActive(false);
            }
            if (videoDownloadingPage) {
                videoDownloadingPage.gameObject.SetActive(false);
            }
		}

		public void Undim() {
		}

		// whoa there cowboy, you should basically never call this, it destroys the video playing media  
		public void Exit() {
        	Logger.DebugLog("Theater Exit");
            HideVideoDownloadPage();
			OnScreenDebugInfo.AppendMessage("Exiting theater");

            if (render) {
                render.ShutdownMedia();
            }
			if (videoUI) {
				videoUI.gameObject.SetActive(false);
			}
			if (videoFinishedPage) {
				videoFinishedPage.Show(false);
			}
            if (hotspot != null) {
                hotspot.Show(false);
            }
            ZionController.Instance.zionInputModule.onNullClick = null;
			inTheater = false;
			if (this.OnTheaterStatus != null) {
				this.OnTheaterStatus(this.inTheater);
			}
            this.subtitlesLoaded = false;
            this.subtitles.SetActive(false);
            ZionDeviceManager.Instance.GetCurrentDevice().recenterHandler -= recenterHandler;
        }

		/// <summary>
		/// Only title objects matter: after a play-next request the title is downloaded in place
		/// and becomes current; otherwise it is kept as the candidate for the finished page.
		/// </summary>
		public void OnRenderableObjectReady(RenderableObject.RenderableObject obj) {
			if (obj.type == Protocol.TypeTitle) {
				if (requestedPlayNext) {
					requestedPlayNext = false;
					RenderableObject.Title next = (RenderableObject.Title)obj;
                    ZionController.Instance.DownloadMovieWithoutLeavingTheater(next);
                    currentTitle = next;
                    playlistItemReceiver.FetchPlaylistItem(next.getNextPlaylistItem(), true);
				} else {
					nextTitle = (RenderableObject.Title)obj;
				}
			}
		}
		
		/// <summary>
		/// Back-button order: open controls collapse first, a visible finished page leads to the
		/// lobby, and otherwise the exit dialog opens; videoUI and videoFinishedPage must be
		/// assigned.
		/// </summary>
		public void HandleQuitButtonPress() {
			if (videoUI.active) {
				videoUI.Collapse(1.0f, true);
			} else if (videoFinishedPage.gameObject.activeInHierarchy) {
				videoFinishedPage.Show(false);
                ZionDeviceManager.Instance.GetCurrentDevice().recenterHandler -= recenterHandler;
                ZionController.Instance.ExitTheaterAndEnterLobby();
            } else {
				UserWantsToExitTheater();
			}
		}
		
		/// <summary>
		/// Clears the pause prompt, hotspot and empty-space clicks, then goes to the lobby if
		/// post-playback is skipped or nothing can be offered next, and otherwise shows the
		/// finished page with the watched and next titles.
		/// </summary>
		public void MovieFinished() {
            ZionStatusManager.Instance.CancelPrompt();
			Logger.DebugLog ("Theater MovieFinished");
            ZionGaze.Instance.Show(true);

			Logger.DebugLog("ZionTheaterManager::MovieFinished");

            if (hotspot != null) {
                Logger.DebugLog("ZionTheaterManager.MovieFinished, hide hotspot");
                hotspot.Show(false);
            }
            ZionController.Instance.zionInputModule.onNullClick = null;

            if (LocalConfig.Instance.skipPostPlayback) {
                ZionDeviceManager.Instance.GetCurrentDevice().recenterHandler -= recenterHandler;
                ZionController.Instance.ExitTheaterAndEnterLobby();
                return;
            }
            if (videoFinishedPage == null || nextTitle == null) {
                ZionDeviceManager.Instance.GetCurrentDevice().recenterHandler -= recenterHandler;
                Logger.DebugLog("ZionTheaterManager.MovieFinished, calling ExitTheaterAndEnterLobby");
                ZionController.Instance.ExitTheaterAndEnterLobby();
            } else {
                if (videoUI != null) {
                    // The controls are collapsed with 0f rather than the 1.0f used elsewhere
                    // before the finished page appears.
                    videoUI.Collapse(0f, false);
                }
				videoFinishedPage.nextVideo = nextTitle;
				videoFinishedPage.watchedVideo = currentTitle;
				videoFinishedPage.Show(true);
			}
		}
        
        public void SetBufferInfo(string info) {
            if (bufferInfo) {
                bufferInfo.SetBufferInfo(info);
            }
        }
        
        /// <summary>
        /// Acts only while playing and logs a usage event for dismissing or activating the
        /// controls.
        /// </summary>
        public void ToggleVideoUI() {
            if (videoUI != null) {
                if (IsPlaying()) {
                    if (videoUI.active) {
                        ZionMessageCenter.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick,
                            ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionPlaybackUIDismiss);
                        videoUI.Collapse(1.0f, true);
                    } else {
                        ZionMessageCenter.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick,
                            ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionPlaybackUIActivate);
                        videoUI.Restore(0.5f);
                    }
                }
            }
        }
        
        public void HideVideoUI() {
            if (videoUI != null) {
                if (IsPlaying() && videoUI.active) {
                    videoUI.Collapse(1.0f, true);
                }
            }
        }
        
        public void ShowVideoUI() {
            if (videoUI != null) {
                if (IsPlaying()) {
                    videoUI.Restore(0.5f);
                }
            }
        }
        
        /// <summary>
        /// The video sphere's paused flag changes only through these two message handlers.
        /// </summary>
        void OnVideoPaused(string messageType, Dictionary<string, object> jsonDict) {
            Logger.DebugLog ("ZionTheaterManager.OnVideoPaused");
            render.SetIsPaused(true);
        }
        
        void OnVideoResumed (string messageType, Dictionary<string, object> jsonDict) {
            Logger.DebugLog ("ZionTheaterManager.OnVideoResumed");
            render.SetIsPaused(false);
        }

        /// <summary>
        /// Calls HideDialog only when the page's object is active, so calling this twice is
        /// harmless.
        /// </summary>
        private void HideVideoDownloadPage() {
			if (videoDownloadingPage != null && videoDownloadingPage.gameObject.activeSelf) {
				videoDownloadingPage.HideDialog();
			}
        }
        
        /// <summary>
        /// Branch order matters: a cancelled download only shows the gaze cursor; otherwise the
        /// render is finished and a user stop goes to the lobby, an app pause only logs, a loading
        /// page still up means the video never started, a failure calls Exit and a normal end calls
        /// MovieFinished.
        /// </summary>
        void OnVideoFinished (string messageType, Dictionary<string, object> jsonDict) {
            Logger.DebugLog("ZionTheaterManager.OnVideoFinished");
            if (ZionDeviceManager.Instance.GetCurrentDevice().ShouldResetAfterTransition()) {
                ZionDeviceManager.Instance.GetCurrentDevice().Recenter();
            }
            if (!this._userCancelledDownload) {
                render.FinishPlay();
                if (_userStoppedPlayback) {
                    HideVideoDownloadPage();
                    ZionGaze.Instance.Show(true);
                    ZionDeviceManager.Instance.GetCurrentDevice().recenterHandler -= recenterHandler;
                    ZionController.Instance.ExitTheaterAndEnterLobby();
                }
                else if (videoWasPlayingWhenApplicationPaused) { 
                       Logger.DebugLog("ZionTheaterManager stopping because app going inactive");
                } else if (videoDownloadingPage.gameObject.activeSelf) {
                    ZionGaze.Instance.Show(true);
                    ZionDeviceManager.Instance.GetCurrentDevice().recenterHandler -= recenterHandler;
                    Logger.DebugLog("ZionTheaterManager.OnVideoFinished, loading page still up, invalid video file");
                    HideVideoDownloadPage();
                    ZionController.Instance.ExitTheaterAndEnterLobby();
				} else if (this._videoWasPlayingWhenFailed) {
                    ZionGaze.Instance.Show(true);
					this.Exit();
				} else {
					Logger.DebugLog("ZionTheaterManager calling ZIonTheatreManager.MovieFinished");
					MovieFinished ();
				}
            } else {
                ZionGaze.Instance.Show(true);
            }
            // Subtitles are cleared after every branch so the next video parses its own file.
            this.subtitlesLoaded = false;
            this.subtitles.SetActive(false);
        }

        private void OnSeekComplete(string messageType, Dictionary<string, object> jsonDict)
        {
            Logger.DebugLog("ZionTheaterManager.OnSeekComplete");
            render.SeekHasCompleted();
        }

        /// <summary>
        /// Passes the seek completion to the controls only while they are visible.
        /// </summary>
        public void SeekCompletedAndFrameRendered()
        {
            if (videoUI.active) {
                videoUI.SeekCompleted();
            }
        }

		void OnVRMode (string messageType, Dictionary<string, object> jsonDict) {
        	HmdInputDidChange();
		}

        /// <summary>
        /// In gaze-timeout mode the hotspot target becomes visible and clickable, and the hotspot
        /// itself is shown only if the controls are hidden during a session; otherwise the target
        /// is disabled and the controls track gaze instead.
        /// </summary>
        public void HmdInputDidChange() {

            if (ZionController.Instance.IsGazeTimeoutSelectionActive()) {
                if (hotspot != null && hotspot.target != null) {
                    if (!videoUI.active && inTheater) {
                        hotspot.Show(true);
                    }
                    hotspot.target.GetComponent<Renderer>().enabled = true;
                    hotspot.target.GetComponent<Collider>().enabled = true;
                }
                trackToGaze = false;
                trackHotspotToGaze = true;
            } else {
                if (hotspot != null && hotspot.target != null) {
                    hotspot.target.GetComponent<Renderer>().enabled = false;
                    hotspot.target.GetComponent<Collider>().enabled = false;
                }
                trackToGaze = true;
                trackHotspotToGaze = false;
            }

            if (videoUI) {
                Logger.DebugLog("TheaterManager Calling VideoUI.HmdInputDidChange. trackToGaze " + trackToGaze);
                videoUI.HmdInputDidChange();
            }
        }

		/// <summary>
		/// Acts only while the finished page is showing: the loading page uses the watched title's
		/// text and thumbnail and the current title is downloaded again without leaving the
		/// theater.
		/// </summary>
		private void OnVideoFinishedPageReplayButtonClicked(ZionButton button) {
            ZionMessageCenter.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick,
                ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionReplay);
            Logger.DebugLog("OnVideoFinishedPageReplayButtonClicked");

			if (this.videoFinishedPage.gameObject.activeSelf) {
                ShowVideoLoadingPage(
                    this.videoFinishedPage.watchedVideoTitle,
                    this.videoFinishedPage.watchedVideoThumb.GetComponent<Renderer>().material.mainTexture,
                    this.videoFinishedPage.watchedVideoThumb);
                this.videoFinishedPage.Show(false);
                ZionController.Instance.DownloadMovieWithoutLeavingTheater(this.currentTitle);
            }
		}

		private void OnVideoFinishedPagePlayButtonClicked(ZionButton button) {
            // The next playlist item is fetched and logged before the page check below, so next
            // must be non-null here.
            RenderableObject.PlaylistItem next = currentTitle.getNextPlaylistItem();
            ZionMessageCenter.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick,
                ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionPlayNext,
                ZionMessageFormat.UsageInfoItemID, next.title);
            Logger.DebugLog("OnVideoFinishedPagePlayButtonClicked");

			if (this.videoFinishedPage.gameObject.activeSelf) {
                ShowVideoLoadingPage(
                    this.videoFinishedPage.nextVideoTitle.text,
                    this.videoFinishedPage.nextVideoThumb.GetComponent<Renderer>().material.mainTexture,
                    this.videoFinishedPage.nextVideoThumb);
                this.videoFinishedPage.Show(false);
                // The flag makes OnRenderableObjectReady treat the fetched title as the new
                // current title and start its download.
                this.requestedPlayNext = true;
                playlistItemReceiver.FetchPlaylistItem(next, false);
			}
		}

		/// <summary>
		/// Unlike the other exits, the recenter delegate is removed after ExitTheaterAndEnterLobby
		/// is called.
		/// </summary>
		private void OnVideoFinishedPageStopButtonClicked(ZionButton button) {
            Logger.DebugLog("ZionTheaterManager.OnVideoFinishedPageStopButtonClicked, calling ExitTheaterAndEnterLobby");
            this.videoFinishedPage.Show(false);
            ZionController.Instance.ExitTheaterAndEnterLobby();
            ZionDeviceManager.Instance.GetCurrentDevice().recenterHandler -= recenterHandler;
        }

        /// <summary>
        /// Text is written only while the panel is active, so lines that arrive while it is hidden
        /// are dropped.
        /// </summary>
        public void UpdateSubtitleText(string text) 
        {
            if (subtitleText != null && subtitles.activeSelf) {
                subtitleText.text = text;
            }
        }
    }

}
