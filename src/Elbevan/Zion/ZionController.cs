/*
 * Coordinates the app's start-up, per-frame input and the moves between lobby and theater. It is a
 * Unity singleton behaviour that talks to native code through plugin calls and the message center.
 * Awake registers message handlers and Start builds the key table and shows the loading lobby;
 * after that, Update polls back, menu and debug keys and sends the FPS and head orientation to
 * native code each frame. When the home lobby message arrives it is built on a worker thread.
 * Admin messages, startup test results and deep links that arrive before it exists are parked in
 * pending fields and replayed once it does. Lobby and theater switches run through ZionTransition
 * status callbacks, which also swap the back-button handler and pick up any parked deep link.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections;
using System.Linq;
using System.Text;
using System.Globalization;


// The controller handles the deeplinking requests that inform it about what to do upon being opened.
namespace Elbevan.Zion {

    public class ZionController : ZionSingleton<ZionController>, RenderableObjectReceiver {

        /// <summary>
        /// Native entry points in the library named by PLUGIN_DLL. ZionShutdown is called only from
        /// OnDestroy, and the returned ints are not checked anywhere here.
        /// </summary>
        [DllImport(PLUGIN_DLL)]
        public static extern int ZionShutdown();
        /// <summary>
        /// Called from UpdateFPS only when the measured rate has moved by at least 0.8 since the
        /// last value sent, which keeps native calls to about one per second at most.
        /// </summary>
        [DllImport(PLUGIN_DLL)]
        public static extern int ZionFpsChanged(float fps);

        /// <summary>
        /// Raised by UpdateFPS once per one-second window, and only while DebugMode is on.
        /// </summary>
        public delegate void OnFPSChanged(float fps);
        public event OnFPSChanged FPSChanged;

        //Teardown logic

        void OnDestroy() {
            // Shuts down the native plugin when this singleton's GameObject is destroyed.
            ZionShutdown();
        }

        //Pause logic.
        void OnApplicationPause(bool pause) {
            // On pause the theater is told first and then the native side. On resume the order is
            // reversed, the gaze cursor is shown again and the back-button long-press state is
            // reset, so a press that was in progress at pause time needs a fresh down before
            // Update treats it as a long press.
            if (pause) {
                ZionSingleton<ZionTheaterManager>.Instance.ApplicationDidPause();
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.PauseAppActivity);
            } else {
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.ResumeAppActivity);
                ZionSingleton<ZionTheaterManager>.Instance.ApplicationDidResume();
                ZionSingleton<ZionGaze>.Instance.Show(true);
                isBackButtonDown = false;
                keyDownTime = 0;
            }

        }

        /// <summary>
        /// Focus changes are only logged; pause and resume handling lives in OnApplicationPause.
        /// </summary>
        void OnApplicationFocus(bool focusStatus) {
            Logger.DebugLog("ZionController.OnApplicationFocus(" + focusStatus + ")");
        }

        /* Start up the controllers and lobby */
        void Awake()
        {
            //Add message handlers
            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnHomeLobbyReady, OnHomeLobbyReady);
            // These are registered in Awake, so the handlers are already in place when this
            // object's own Start sends its first EnterLobby and SetVRMode messages.
            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnVideoReady, OnVideoReady);
            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnVideoCancelled, OnVideoCancelled);
            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnVRMode, OnVRMode);
            // Deep-link launches go to HandleDeepLinking. The home-lobby enter listener in
            // OnHomeLobbyReadyCoroutine also calls it once the lobby is shown.
            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnAppLaunchedWithDeepLink, HandleDeepLinking);
            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnUserAlert, HandleUserAlert);
            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnAdminMessage, HandleAdminMessage);
            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnFetchFailed, HandleFetchFailed);

            // Startup test results are queued by HandleStartupTestResult until the home lobby
            // exists.
            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.StartupTestResultReady, HandleStartupTestResult);

            //DebugCanvas enabled globally (on a first run scenario).
            if (DebugCanvas != null && ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().showDebugButton()) {
                // The frame-drop and stream-display handlers are registered only when a
                // DebugCanvas is assigned and the device allows the debug button. Otherwise those
                // messages get no handler from this class.
                ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnFrameDropping, OnFrameDropping);
                ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnStreamDisplay, OnStreamDisplay);
                DebugCanvas.gameObject.SetActive(true);
            }

            //The deeplinkingReceiver is responsible to make the fetch request to get into the initial deep linking destination.
            deeplinkingReceiver = new ZionPlaylistItemReceiver(this);

        }

        /// <summary>
        /// Maps each logical ZionKey to its physical KeyCodes. Dictionary.Add throws on a repeated
        /// ZionKey, so each name appears once. Entries built with true are debug-only and read as
        /// not pressed unless DebugMode is set. Start calls this, so any GetKey* call made before
        /// Start would index a null dictionary.
        /// </summary>
        private void InitKeyTable() {
            
            keysByName = new Dictionary<ZionKey, KeyData>();
            // Only the single-key, two-key and three-key KeyData constructors are used in this
            // table.
            keysByName.Add(ZionKey.EyeSwappingKey, new KeyData(KeyCode.S, true));

            // Back accepts Backspace or Escape and works outside DebugMode.
            keysByName.Add(ZionKey.BackKey, new KeyData(KeyCode.Backspace, KeyCode.Escape, false));
            keysByName.Add(ZionKey.MenuKey, new KeyData(KeyCode.Alpha0, true));

            //Test keys
            keysByName.Add(ZionKey.RecenterKey, new KeyData(KeyCode.R, false));

            //Monocular testing
            keysByName.Add(ZionKey.EnableStereoOnZionDeviceKey, new KeyData(KeyCode.Alpha1, true));
            keysByName.Add(ZionKey.DisableStereoOnZionDeviceKey, new KeyData(KeyCode.Alpha2, true));

            // Any of Space, Return or keypad Enter counts as the selector, with no DebugMode
            // needed.
            keysByName.Add(ZionKey.KeyboardSelectorKey, new KeyData(KeyCode.Space, KeyCode.Return, KeyCode.KeypadEnter, false));

            //Keyboard/Mouse control key debug keys
            keysByName.Add(ZionKey.ToggleFpsKey, new KeyData(KeyCode.F, true));
            keysByName.Add(ZionKey.ToggleDebugInformationKey, new KeyData(KeyCode.D, true));

            keysByName.Add(ZionKey.ToggleMouseRotationKey, new KeyData(KeyCode.M, true));
            keysByName.Add(ZionKey.ToggleRandomLookKey, new KeyData(KeyCode.L, true));

            keysByName.Add(ZionKey.SkipToEndKey, new KeyData(KeyCode.E, true));

            keysByName.Add(ZionKey.ToggleVRMode, new KeyData(KeyCode.V, true));

            //Status manager testing
            keysByName.Add(ZionKey.TestFetchFailedKey, new KeyData(KeyCode.Alpha5, true));

            keysByName.Add(ZionKey.TestBufferStartKey, new KeyData(KeyCode.Alpha6, true));
            keysByName.Add(ZionKey.TestBufferEndKey, new KeyData(KeyCode.Alpha7, true));

            keysByName.Add(ZionKey.TestNetworkFailedKey, new KeyData(KeyCode.Alpha8, true));
            keysByName.Add(ZionKey.TestSoundKey, new KeyData(KeyCode.Alpha9, true));

            keysByName.Add(ZionKey.TestNoConnectionDialog, new KeyData(KeyCode.U, true));
            keysByName.Add(ZionKey.TestDialog, new KeyData(KeyCode.I, true));
            keysByName.Add(ZionKey.TestSlowConnectionDialog, new KeyData(KeyCode.Y, true));

            //Roller testing
            keysByName.Add(ZionKey.RollerMenuNext, new KeyData(KeyCode.N, true));
            keysByName.Add(ZionKey.RollerMenuPrev, new KeyData(KeyCode.P, true));
            // F is mapped to both this and ToggleFpsKey, and P to both RollerMenuPrev and
            // TheaterTogglePlay. Each query checks only its own entry, so one physical press
            // answers true for both names.
            keysByName.Add(ZionKey.RollerMenuToggleFocus, new KeyData(KeyCode.F, true));

            keysByName.Add(ZionKey.TestTransition, new KeyData(KeyCode.T, true));
            //Modal dialog
            keysByName.Add(ZionKey.ModalDialogOk, new KeyData(KeyCode.O, true));
            keysByName.Add(ZionKey.ModalDialogCancel, new KeyData(KeyCode.C, true));
            //theater specific
            keysByName.Add(ZionKey.TheaterTogglePlay, new KeyData(KeyCode.P, true));

            //lobby specific
            keysByName.Add(ZionKey.LobbyRefresh, new KeyData(KeyCode.F5, true));

            //widget fade
            keysByName.Add(ZionKey.TestUnfadeWidget, new KeyData(KeyCode.Q, true));
            keysByName.Add(ZionKey.TestFadeWidget, new KeyData(KeyCode.W, true));
        }

        /// <summary>
        /// Level query that is true on every frame while any mapped key is held. A ZionKey missing
        /// from the table throws KeyNotFoundException from the indexer.
        /// </summary>
        public bool GetKey(ZionKey key) {
            KeyData keyData = keysByName[key];
            if (!DebugMode && keyData.DebugOnly) {
                return false;
            }

            for (var i = 0; i < keyData.Keys.Length; ++i) {
                if (Input.GetKey(keyData.Keys[i])) {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Edge query that is true only on the frame in which any mapped key is released.
        /// </summary>
        public bool GetKeyUp(ZionKey key) {
            KeyData keyData = keysByName[key];
            if (!DebugMode && keyData.DebugOnly) {
                return false;
            }
            
            for (var i = 0; i < keyData.Keys.Length; ++i) {
                if (Input.GetKeyUp(keyData.Keys[i])) {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Edge query that is true only on the frame in which any mapped key goes down.
        /// </summary>
        public bool GetKeyDown(ZionKey key) {
            KeyData keyData = keysByName[key];
            if (!DebugMode && keyData.DebugOnly) {
                return false;
            }
            
            for (var i = 0; i < keyData.Keys.Length; ++i) {
                if (Input.GetKeyDown(keyData.Keys[i])) {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Reports a full press-and-release. It returns false on the down frame and records IsDown,
        /// then returns true on the release frame. For example, Space down at frame 10 sets IsDown
        /// and returns false, frames 11 to 13 return false, and Space up at frame 14 clears IsDown
        /// and returns true. The loop stops at the first mapped key whose edge matches the current
        /// IsDown state.
        /// </summary>
        public bool GetKeyPress(ZionKey key) {
            KeyData keyData = keysByName[key];
            if (!DebugMode && keyData.DebugOnly) {
                return false;
            }
            
            for (var i = 0; i < keyData.Keys.Length; ++i) {
                if (keyData.IsDown && Input.GetKeyUp(keyData.Keys[i])) {
                    keyData.IsDown = false;
                    // KeyData is a struct, so the changed copy has to be stored back into the
                    // dictionary. Without this, IsDown would never persist between frames.
                    keysByName[key] = keyData;
                    return true;
                } else if (!keyData.IsDown && Input.GetKeyDown(keyData.Keys[i])) {
                    keyData.IsDown = true; 
                    keysByName[key] = keyData;
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Gaze-dwell selection counts only while the gaze input module is enabled and the current
        /// device treats a gaze timeout as a trigger.
        /// </summary>
        public bool IsGazeTimeoutSelectionActive() {
            return zionInputModule.enabled && ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().GazeTimeoutIsTrigger();
        }

        /// <summary>
        /// Persisted in PlayerPrefs under "VRMode", where 1 means on. A missing key reads as 0, and
        /// any stored value other than 1 reads as false. The setter only writes the pref; SetVRMode
        /// also pushes the value to the other singletons.
        /// </summary>
        public bool vrmode {
            get {
                int mode = PlayerPrefs.GetInt("VRMode", 0);
                return (mode == 1) ? true : false;
            }
            set {
                PlayerPrefs.SetInt("VRMode", value ? 1 : 0);
            }
        }

        /// <summary>
        /// Installed as currentBackPressedHandler while a transition runs, so back presses during
        /// that time do nothing.
        /// </summary>
        public void HandleQuitButtonPressDuringTransition() {
            // intentionally empty
        }

        /// <summary>
        /// The VRMode entry must hold a boxed bool. A missing entry throws KeyNotFoundException and
        /// any other type throws InvalidCastException.
        /// </summary>
        public void OnVRMode(string messageType, Dictionary<string, object> jsonDict) {
            SetVRMode((bool)jsonDict[ZionMessageFormat.VRMode]);
        }

        /// <summary>
        /// The value passed on is read back through the property, so the singletons receive what
        /// was stored in PlayerPrefs.
        /// </summary>
        public void SetVRMode(bool vrMode) {
            vrmode = vrMode;
            updateVRModeForOtherSingletons(vrmode);
        }

        /// <summary>
        /// The device gets stereo first, then the theater and the status manager, and the device's
        /// own VR mode flag last.
        /// </summary>
        private void updateVRModeForOtherSingletons(bool vrMode) {
            ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().EnableStereo(vrMode);
            ZionSingleton<ZionTheaterManager>.Instance.EnableStereo(vrMode);
            ZionSingleton<ZionStatusManager>.Instance.UpdateVrMode(vrMode);
            ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().SetVRMode(vrMode);
        }

        void Start()
        {
            print("Start() for ZionController and VR Device" + ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().getDeviceType());
            print("Is Side Load?" + ZionSingleton<LocalConfig>.Instance.hasSideLoadContent);

            // Focus events toggle HasVrFocus. Update checks this flag before anything else, so FPS
            // reporting, orientation updates and all input polling stop while focus is lost.
            ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().VrFocusAcquired += delegate {
                HasVrFocus = true;
            };

            ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().VrFocusLost += delegate {
                HasVrFocus = false;
            };

            // The key table must exist before the first Update, which calls GetKeyUp on every
            // frame.
            InitKeyTable(); 

            //Finish the initialization and kick off message send awaits.
            useGUILayout=false;

            // Any reachability other than local area network, including carrier data, sets this
            // flag. Update then shows the no-Wi-Fi dialog once, on Oculus devices without
            // side-loaded content.
            if (Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork) {
                noWiFiDetected = true;
            }

            // The private copy is what the lobby-ready, admin and deep-link paths check for an
            // active loading page.
            _loadingPage = loadingPage;

            // Devices that show loading enter the loading lobby and, if the welcome page is not
            // already up, show it with a loading status. Other devices only drop the placeholder
            // lobby texture.
            if (ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().showLoading()) {
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.EnterLobby,
                    ZionMessageFormat.LobbyID, ZionMessageFormat.LoadingLobbyID);
                if (!_loadingPage.gameObject.activeSelf) {
                    _loadingPage.gameObject.SetActive(true);
                    _loadingPage.okButton.SetPlayAltSound(false);
                    ZionSingleton<ZionStatusManager>.Instance.ShowLoadingStatus(null, null);
                }
            } else { //Remove the fake lobby texture.
                ZionSingleton<ZionLobbyManager>.Instance.ClearLobbyTexture();
            }

            // Taken from the same GameObject. ExitTheaterAndEnterLobby and DownloadMovie call it
            // without a null check, while UserInteractionDisabled does check for null.
            _transition = this.gameObject.GetComponent<ZionTransition>();

            // Touch input is switched off and the cursor hidden, which leaves gaze and device
            // buttons as the input paths.
            touchInputModule.DeactivateModule();
            touchInputModule.enabled = false;
            Cursor.visible = false;


            // Need to wait for the renderer to initialized so we make sure to send shader number commands AFTER the initial one
            StartCoroutine(InitVRMode(ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().GetVrMode()));

            // Remembers the app audio level so ExitTheaterAndEnterLobby can restore it after
            // OnVideoReady mutes it for playback.
            if (audioSource != null) {
                currentVolume = audioSource.volume;
            }
        }

        /// <summary>
        /// Sends the device's mode as read at Start time, not the vrmode pref, and only after the
        /// first frame has ended.
        /// </summary>
        private IEnumerator InitVRMode(bool vrModeEnabled) {
            yield return new WaitForEndOfFrame();
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.SetVRMode,
                ZionMessageFormat.VRMode, vrModeEnabled);
        }

        /* State variables */
        public double longPressDuration = 0.75;
        /// <summary>
        /// Welcome dialog assigned in the inspector. Start copies it into _loadingPage, which is
        /// what the rest of the class checks.
        /// </summary>
        public ZionModalWelcome loadingPage;
        public ZionGazeInputModule zionInputModule;
        public ZionTouchInputModule touchInputModule;
        /// <summary>
        /// Gates both the debug-only keys in the key table and the FPSChanged event.
        /// </summary>
        public bool DebugMode = false;
        public bool ProductionPerformanceMode = false;

        /// <summary>
        /// Starts true so Update runs before any focus event arrives.
        /// </summary>
        public bool HasVrFocus = true;

        /// <summary>
        /// When true, the frame-drop indicator follows isFrameDropping. SetNoFrameDropping and
        /// SetAlwaysFrameDropping turn it off and pin the indicator.
        /// </summary>
        [SerializeField]
        private bool isFrameDropAuto = true;

        private Dictionary<ZionKey, KeyData> keysByName;

        /// <summary>
        /// Library name used by the DllImport attributes above.
        /// </summary>
        private const string PLUGIN_DLL = "ZionPlugin";

        public string ChangeSelectorKey = "return";
        public AudioSource audioSource;
        public Color HighlightColor = Color.cyan;

        /// <summary>
        /// Captured in Start and restored when leaving the theater.
        /// </summary>
        private float currentVolume = 0.0f;

        /// <summary>
        /// Handler that Update runs for a back press the device does not consume. It is swapped as
        /// screens change: a no-op during transitions and the lobby quit handler once a lobby is
        /// shown. When it is null, Update falls back to the status manager's exit handling.
        /// </summary>
        public delegate void OnBackPressed();
        public OnBackPressed currentBackPressedHandler;

        public Canvas DebugCanvas;
        public Text FrameDropIndicator;
        public Text StreamingIndicator;

        /// <summary>
        /// Stays null until the worker thread in OnHomeLobbyReadyCoroutine finishes. Most handlers
        /// below use null here to mean that the front end is not ready yet.
        /// </summary>
        public RenderableObject.Lobby homeLobby { get { return _homeLobby; } }

        /* The isFrameDropping flag indicates if we are currently
         * dropping frames.  The isFrameDropAuto flag indicates if
         * the FrameDropIndicator should enable and disable itself
         * automatically based on the isFrameDropping state.  If
         * this flag is not set then the Indicator will be
         * permanently on or off based on what the editor has chosen
         * for this particular GO.
         */

        public GlobalNavControlsMono navControlsMono;
        /// <summary>
        /// Remembered even while the indicator is pinned, so SetAutoFrameDropping can restore the
        /// latest state.
        /// </summary>
        private bool isFrameDropping = false;
        private RenderableObject.Lobby _homeLobby;
        /// <summary>
        /// Created in Awake with this controller as its RenderableObjectReceiver. NavigateHome and
        /// HandleDeepLinking fetch through it.
        /// </summary>
        private ZionPlaylistItemReceiver deeplinkingReceiver;

        // the renderableObject that needs to be loaded in some way once
        // the device is ready to process it
        private RenderableObject.RenderableObject pendingDeeplinking;

        /// <summary>
        /// Holds an admin message that arrived before the home lobby. A later one replaces an
        /// earlier one, so only the last is kept.
        /// </summary>
        private Dictionary<string, object> pendingAdminMessage;
        /// <summary>
        /// Startup test results that arrived before the home lobby, in arrival order.
        /// </summary>
        private List<Dictionary<string, object>> pendingStartupTestResultMessageList = new List<Dictionary<string, object>>();
        private bool waitForHomeLobbyBeforeHandlingStartupTestResults = false;
        /// <summary>
        /// Set when a startup-test failure dialog is shown and never cleared in this class, so at
        /// most one such dialog appears per run.
        /// </summary>
        private bool isStartupTestFailedDialogVisible = false;

        /// <summary>
        /// Time.time of the last back-button down, used for the long-press check in Update.
        /// </summary>
        private double keyDownTime = 0;
        private bool isBackButtonDown = false;
        /// <summary>
        /// Nullable so that the first frame, and any frame where the device cannot tell, never
        /// counts as the user putting the headset back on.
        /// </summary>
        private bool? isUserPresentLastFrame = null;
        private float lastSetQuaternionTime;

        void Update()
        {
            // Without VR focus the whole frame is skipped, input and native updates included.
            if (!HasVrFocus) {
                return;
            }

            ZionDeviceInterface currentDevice = ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice();

            // FPS and head orientation are sent before any input is handled, on every focused
            // frame.
            UpdateFPS();
            SetQuaternion();

            var userIsPresent = ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().UserIsPresent();

            // Recenters only on a false-to-true change in presence. False last frame and true now
            // recenters; null to true, or true to true, does not.
            if (userIsPresent.HasValue && userIsPresent.Value && isUserPresentLastFrame.HasValue && !isUserPresentLastFrame.Value) {
                // Recentering wen the user has taken their headset off is usually a bad idea. This e.g. happens for HTC Vive
                // when it moves to the home screen. If the user should happen to take their headset off right after we recenter
                // looking at a white wall becomes an uncomfortable experience.
                ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Recenter();
            }

            isUserPresentLastFrame = userIsPresent;

            // The Wi-Fi dialog appears at most once, because the flag is cleared when it is shown.
            // With side-loaded content the flag stays set but the dialog is never shown.
            if (currentDevice.getDeviceType() == ZionDeviceType.Oculus) {
                if (noWiFiDetected) {
                    if (!ZionSingleton<LocalConfig>.Instance.hasSideLoadContent) {
                        noWiFiDetected = false;
                        ZionSingleton<ZionStatusManager>.Instance.ShowNoWifiDialog();
                    }
                }
            }
               
            // Back and menu buttons are ignored while a transition, a pending fetch, the doorman
            // animation or a forced lock is active.
            if (!UserInteractionDisabled()) {
                // There are three cases. A completed back press the device does not take for exit
                // runs the handler at once. A new back down starts the long-press timer. A held
                // back that is released, or held for longPressDuration, asks the device again in
                // long-press mode.
                if (currentDevice.GetBackButtonPressed() && !currentDevice.handleExit(false)) {
                    // this means don't show exit now
                    isBackButtonDown = false;
                    keyDownTime = 0;
                    if (currentBackPressedHandler != null)
                    {
                        currentBackPressedHandler.Invoke();
                    }
                    else
                    {
                        ZionSingleton<ZionStatusManager>.Instance.handleExit(false);
                    }
                }
                else if (currentDevice.GetBackButtonDown()) {
                    isBackButtonDown = true;
                    keyDownTime = Time.time;
                } else if (isBackButtonDown && (currentDevice.GetBackButtonUp() || (Time.time - keyDownTime >= longPressDuration))) {
                    keyDownTime = Time.time;
                    isBackButtonDown = false;
                    
                    if (!currentDevice.handleExit(true))
                    { // this means don't show exit now
                        if (currentBackPressedHandler != null)
                        {
                            currentBackPressedHandler.Invoke();
                        }
                        else {
                            ZionSingleton<ZionStatusManager>.Instance.handleExit(false);
                        }
                    }
                }

                // Releasing the menu button expands the global navigation controls.
                if ((currentDevice.GetMenuButtonUp()))
                {
                    ZionSingleton<ZionLobbyManager>.Instance.globalNav.GetComponent<GlobalNav>().ExpandControls();
                }
            }

            // This else-if chain handles at most one test key per frame and runs even when user
            // interaction is disabled. RecenterKey works without DebugMode, while every other key
            // in this chain is debug-only and reads false otherwise.
            if (GetKeyUp(ZionKey.RecenterKey)) {
                currentDevice.Recenter();
            } else if (GetKeyUp(ZionKey.EnableStereoOnZionDeviceKey)) {
                currentDevice.EnableStereo(true);
            } else if (GetKeyUp(ZionKey.DisableStereoOnZionDeviceKey)) {
                currentDevice.EnableStereo(false);
            } else if (GetKeyUp(ZionKey.TestFetchFailedKey)) {
                // ReceiveTestMessage feeds the message center a fake incoming message of the given
                // type, so the normal handlers react.
                ZionSingleton<ZionMessageCenter>.Instance.ReceiveTestMessage(ZionMessageFormat.OnFetchFailed);
            } else if (GetKeyUp(ZionKey.TestBufferStartKey)) {
                ZionSingleton<ZionMessageCenter>.Instance.ReceiveTestMessage(ZionMessageFormat.OnBufferStarted);
            } else if (GetKeyUp(ZionKey.TestBufferEndKey)) {
                ZionSingleton<ZionMessageCenter>.Instance.ReceiveTestMessage(ZionMessageFormat.OnBufferStopped);
            } else if (GetKeyUp(ZionKey.TestNetworkFailedKey)) {
                ZionSingleton<ZionMessageCenter>.Instance.ReceiveTestMessage(ZionMessageFormat.OnNetworkFailed);
            } else if (GetKeyUp(ZionKey.TestSoundKey)) {
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.PlaySoundMessageType,
                    ZionMessageFormat.PlaySoundURL, "http://test.com");
            } else if (GetKeyUp(ZionKey.ToggleVRMode)) {
                // Tells the native side and the local singletons the opposite of the mode stored
                // in PlayerPrefs.
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.SetVRMode,
                    ZionMessageFormat.VRMode, !vrmode);
                SetVRMode(!vrmode);
            }
        }

        void FixedUpdate()
        {
        }

        /// <summary>
        /// mFpsTimeLeft starts at 0, so the first UpdateFPS call closes a window after a single
        /// frame.
        /// </summary>
        private float mFps = 0.0f;
        private float mFpsAccum = 0.0f; // FPS accumulated over the interval
        private int mFpsFrames = 0;     // Frames drawn over the interval
        private float mFpsTimeLeft;     // Left time for current interval
        private float mLastSentFps = 0.0f;

        /// <summary>
        /// Averages the per-frame rate over roughly one-second windows. With 60 frames at deltaTime
        /// 1/60 and timeScale 1, each frame adds 60, so 3600 divided by 60 gives 60. If the last
        /// value sent was 59.5, the change of 0.5 is under 0.8 and nothing goes to native code. A
        /// timeScale of 0 makes every sample 0.
        /// </summary>
        void UpdateFPS() {
            mFpsTimeLeft -= Time.deltaTime;
            mFpsAccum += Time.timeScale / Time.deltaTime;
            ++mFpsFrames;

            // A window closes once the accumulated deltaTime reaches the window length, or passes
            // it by part of a frame.
            if (mFpsTimeLeft <= 0) {
                mFps= mFpsAccum / mFpsFrames;

                if (Math.Abs(mLastSentFps - mFps) >= 0.8f) {
                    ZionFpsChanged(mFps);
                    mLastSentFps = mFps;
                }

                if (DebugMode && FPSChanged != null) {
                    FPSChanged(mFps);
                }
                    
                // After the first window, every window lasts one second.
                mFpsTimeLeft = 1.0f;
                mFpsAccum = 0.0f;
                mFpsFrames = 0;
            }
        }

        /// <summary>
        /// Sends the center camera's local rotation to the media layer each focused frame, in w, x,
        /// y, z order.
        /// </summary>
        void SetQuaternion()
        {
            var q = ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().centerCameraLocalOrientation;
            ZionMedia.JMSetQuaternion(q.w, q.x, q.y, q.z);
            lastSetQuaternionTime = Time.time;
        }

        private ZionTransition _transition;
        private RenderableObject.Title _currentTitle;

        private ZionModalWelcome _loadingPage;

        private bool noWiFiDetected = false;

        /// <summary>
        /// Set from outside through SetDoormanTransition and read only by UserInteractionDisabled.
        /// </summary>
        private bool doormanTransition = false;

        private bool forceUserInteractionDisabled = false;

        public void SetDoormanTransition(bool status) {
            doormanTransition = status;
        }

        public void SetForceUserInteractionDisabled(bool disabled) {
            forceUserInteractionDisabled = disabled;
        }

        /// <summary>
        /// Interaction is blocked by any one of four conditions: a running transition, an
        /// outstanding fetch, a forced lock, or the doorman animation. The doorman animation blocks
        /// only when no admin message or startup test result is waiting, so those dialogs can still
        /// be answered during it.
        /// </summary>
        public bool UserInteractionDisabled() {
            var hasWaitingMessages = pendingAdminMessage != null || pendingStartupTestResultMessageList.Count > 0;
            var dormanAnimation = doormanTransition && !hasWaitingMessages;
            var transitioning = _transition != null && _transition.IsTransitioning();
            var awaitingFetch = ZionSingleton<ZionMessageCenter>.Instance.awaitingFetch;
            return dormanAnimation ||
                    transitioning ||
                    awaitingFetch ||
                    forceUserInteractionDisabled;
        }

        /// <summary>
        /// Leaves the theater. It resets zoom, the frame-drop indicator and the streaming HUD, and
        /// installs the no-op back handler before the transition check, so an ignored call still
        /// leaves the no-op handler in place. Otherwise it sends NavBackToLobby, restores app
        /// volume and starts the transition. OnTransitionVideoToWorld installs the lobby back
        /// handler again at its end.
        /// </summary>
        public void ExitTheaterAndEnterLobby() {
            // clear the Zoom value when transitioning to a different environment.
            ZionSingleton<ZionGaze>.Instance.Distance = null;

            //If frame dropping hide dropIndicator
            SetFrameDropping(false);

            //If streaming hide HUD
            if (StreamingIndicator) {
                // Hides the streaming HUD that OnStreamDisplay shows.
                StreamingIndicator.gameObject.SetActive(false);
            }

            ZionSingleton<ZionController>.Instance.currentBackPressedHandler = HandleQuitButtonPressDuringTransition;

            // Requires _transition to have been found in Start.
            if (_transition.IsTransitioning()) {
                Logger.DebugLog("ExitTheaterAndEnterLobby already transitioning. Ignore");
            } else {
                Logger.DebugLog("ZionController.ExitTheaterAndEnterLobby. sending ZionMessageFormat.NavBack");
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.NavBackToLobby);
                Logger.DebugLog("onStatusChanged ADD OnTransitionVideoToWorld");

                // restore volume (app audio) to what it was before we played the video
                if (audioSource != null) {
                    audioSource.volume = currentVolume;
                }

                _transition.StartTransition(true, true, false, OnTransitionVideoToWorld);
            }
        }

        /// <summary>
        /// Sends nothing for a null item or for a null or empty URL. Otherwise it sends an async
        /// Fetch with the URL, the item's container and the prefetch flag.
        /// </summary>
        public void FetchPlaylistItem(RenderableObject.PlaylistItem item, bool prefetch = false) {
            Logger.DebugLog("Fetching Playlist Item: " + (item != null ? item.url : null));
            if (item != null && item.url != string.Empty && item.url != null) {
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParamsAsync(ZionMessageFormat.Fetch,
                    ZionMessageFormat.FetchURL, item.url, ZionMessageFormat.FetchContainerURL, item.container, ZionMessageFormat.FetchIsPrefetch, prefetch);
            }
        }

        /// <summary>
        /// Also called again by the admin-message and startup-test dialog callbacks with their own
        /// message. Each call builds the lobby anew in the coroutine.
        /// </summary>
        public void OnHomeLobbyReady(string messageType, Dictionary<string, object> jsonDict) {
            StartCoroutine(OnHomeLobbyReadyCoroutine(messageType, jsonDict));
        }

        /// <summary>
        /// Waits for device loading to finish, then builds the Lobby on a worker thread. Polling
        /// IsAlive once per frame keeps the main thread running while it builds. Queued admin
        /// messages are then handled, and after that either the queued startup test results or the
        /// lobby entry.
        /// </summary>
        public IEnumerator OnHomeLobbyReadyCoroutine(string messageType, Dictionary<string, object> jsonDict) {
            
            while (!ZionSingleton<ZionDeviceManager>.Instance.LoadingIsComplete) {
                yield return null;
            }

            // _homeLobby is written on the worker thread and read on the main thread only after
            // IsAlive turns false.
            Thread lobbyCreateThread = new Thread(() => {
                _homeLobby = RenderableObject.Lobby.Create(jsonDict);
            });

            lobbyCreateThread.Start();
            while (lobbyCreateThread.IsAlive) {
                yield return null;
            }

            // The call passes the lobby message, but because pendingAdminMessage is set,
            // HandleAdminMessage shows the stored message and its plain OK or cancel buttons call
            // OnHomeLobbyReady again. The lobby steps below still run in this same pass.
            if (pendingAdminMessage != null) {
                HandleAdminMessage(messageType, jsonDict);
            }

            // With queued results, lobby entry is left to HandleStartupTestResult. It replays the
            // queue, clears it, and calls OnHomeLobbyReady again, and that later pass takes the
            // else branch.
            if (pendingStartupTestResultMessageList.Count > 0) {
                HandleStartupTestResult(messageType, jsonDict);
            } else {
                ZionSingleton<ZionStatusManager>.Instance.HideLoadingStatus(null, null);

                //We need this additional check here for the admin update message in the event update is checked after the initial lobby is loaded.
                if ((_loadingPage != null) && _loadingPage.gameObject.activeSelf) {
                    // If the welcome page is showing, the lobby is entered with a transition only
                    // after the user continues, and an enter-app usage event is logged at that
                    // point. Without the page it is entered directly.
                    _loadingPage.ReadyToContinue(() => {
                        ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick,
                            ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionEnterApp);
                        ZionSingleton<ZionLobbyManager>.Instance.EnterLobby(homeLobby, doTransition: true);
                    }, () => {
                    });
                } else {
                    ZionSingleton<ZionLobbyManager>.Instance.EnterLobby(homeLobby);
                }

                // The variable is declared as null first so the lambda can refer to itself and
                // unregister after its first call. Deep-link handling then runs once, when the
                // home lobby is actually entered, and later enters of other lobbies are ignored.
                ZionLobbyManager.DidEnterLobby onEnter = null;
                onEnter = l => {
                    if (l == _homeLobby) {
                        HandleDeepLinking(messageType, jsonDict);
                        ZionSingleton<ZionLobbyManager>.Instance.RemoveEnterLobbyListener(onEnter);
                    }
                };

                ZionSingleton<ZionLobbyManager>.Instance.AddEnterLobbyListener(onEnter);
                // From here on, a back press the device does not consume goes to the lobby's quit
                // handler.
                ZionSingleton<ZionController>.Instance.currentBackPressedHandler = ZionSingleton<ZionLobbyManager>.Instance.HandleQuitButtonPress;
            }

        }

        /// <summary>
        /// Mutes app audio and starts playback, unless CancelMovieDownload has set
        /// videoCancelInProgress. In that case the ready message is only logged, until
        /// OnVideoCancelled clears the flag.
        /// </summary>
        public void OnVideoReady(string messageType, Dictionary<string, object> jsonDict) {
            Logger.DebugLog("ZionController received message: OnVideoReady");
            if (!videoCancelInProgress) {
                if (audioSource != null) {
                    audioSource.volume = 0;
                }
                ZionSingleton<ZionTheaterManager>.Instance.StartPlay(jsonDict);
            } else {
                Logger.DebugLog("OnVideoReady, but videoCancelInProgress is true");
            }
        }

        public void OnVideoCancelled(string messageType, Dictionary<string, object> jsonDict) {
            Logger.DebugLog("ZionController received message: OnVideoCancelled, setting videoCancelInProgress=false");
            videoCancelInProgress = false;
        }

        private bool videoCancelInProgress = false;

        /// <summary>
        /// alert_type is converted through its string form using invariant culture, so a
        /// non-numeric value throws FormatException. For types 1 and 2, OK quits the app; other
        /// types get a dialog with no OK action. The dialog never gets a cancel action.
        /// </summary>
        public void HandleUserAlert(string messageType, Dictionary<string, object> jsonDict) {
            Logger.DebugLog("HandleUserAlert, jsonDict: " + jsonDict);
            int alertType = int.Parse((jsonDict["alert_type"]).ToString(), CultureInfo.InvariantCulture);
            ZionModalDialog.OnOk onOk = null;
            ZionModalDialog.OnCancel onCancel = null;
            if (alertType == 1) {
                onOk = () => {
                    ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Quit(true);
                };
            }
            if (alertType == 2) {
                onOk = () => {
                    ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Quit(true);
                };
            }
            ZionSingleton<ZionStatusManager>.Instance.ShowAlert((string)(jsonDict["message_content"]), onOk, onCancel);
        }

        /// <summary>
        /// Shows a server-driven dialog. Before the home lobby exists, the message is only stored.
        /// With a lobby and nothing stored, it reads this message and leaves continue off, because
        /// the lobby flow has already run. On a replay it reads the stored message, clears it and
        /// leaves continue on, so the plain button actions resume the lobby flow.
        /// </summary>
        public void HandleAdminMessage(string messageType, Dictionary<string, object> jsonDict) {
            Logger.DebugLog("HandleAdminMessage, jsonDict: " + jsonDict);
            if (homeLobby == null) {
                pendingAdminMessage = jsonDict;
            } else {
                Dictionary<string, object> adminMessageDict = null;
                bool shouldContinueToHomeLobby = true;
                if (pendingAdminMessage == null) {
                    // The AdminMessage entry must be a Dictionary<string, object>. Each field
                    // below is read with a string cast, so a missing key throws
                    // KeyNotFoundException.
                    adminMessageDict = (Dictionary<string, object>)jsonDict[ZionMessageFormat.AdminMessage];
                    shouldContinueToHomeLobby = false;
                } else {
                    adminMessageDict = (Dictionary<string, object>)pendingAdminMessage[ZionMessageFormat.AdminMessage];
                    pendingAdminMessage = null;
                }

                string messageId = (string)(adminMessageDict["message_id"]);
                string modalDialogBoxMessage = (string)(adminMessageDict["message_content"]);
                string okButtonText = (string)(adminMessageDict["first_button_text"]);
                string okButtonActionType = (string)(adminMessageDict["first_button_action_type"]);
                string okButtonActionPayload = (string)(adminMessageDict["first_button_action_payload"]);
                string cancelButtonText = (string)(adminMessageDict["second_button_text"]);
                string cancelButtonActionType = (string)(adminMessageDict["second_button_action_type"]);
                string cancelButtonActionPayload = (string)(adminMessageDict["second_button_action_payload"]);
                ZionModalDialog.OnOk onOk = null;
                // A button with empty text gets no callback. OpenURL and UpgradeApp log a usage
                // event, open the payload URL and quit. Any other action type logs the event and,
                // on a replay, calls OnHomeLobbyReady again.
                if (okButtonText.Length > 0) {
                    if ("OpenURL".Equals(okButtonActionType)) {
                        // "Open <info_url>
                        onOk = delegate {
                            // The usage event records this button's action type as the action and
                            // sends both buttons' types as context.
                            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageActionAdminMessageAction,
                                ZionMessageFormat.AdminMessage, messageId,
                                ZionMessageFormat.UsageAction, okButtonActionType,
                                ZionMessageFormat.UsageActionModalOK, okButtonActionType,
                                ZionMessageFormat.UsageActionModalCancel, cancelButtonActionType
                            );
                            Application.OpenURL(okButtonActionPayload);
                            ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Quit(true);
                        };
                    } else if ("UpgradeApp".Equals(okButtonActionType)) {
                        // "Open <upgrade_url>
                        onOk = delegate {
                            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageActionAdminMessageAction,
                                ZionMessageFormat.AdminMessage, messageId,
                                ZionMessageFormat.UsageAction, okButtonActionType,
                                ZionMessageFormat.UsageActionModalOK, okButtonActionType,
                                ZionMessageFormat.UsageActionModalCancel, cancelButtonActionType
                            );
                            Application.OpenURL(okButtonActionPayload);
                            ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Quit(true);
                        };
                    } else {
                        // "OK"
                        onOk = delegate {
                            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageActionAdminMessageAction,
                                ZionMessageFormat.AdminMessage, messageId,
                                ZionMessageFormat.UsageAction, okButtonActionType,
                                ZionMessageFormat.UsageActionModalOK, okButtonActionType,
                                ZionMessageFormat.UsageActionModalCancel, cancelButtonActionType
                            );
                            if (shouldContinueToHomeLobby) {
                                OnHomeLobbyReady(messageType, jsonDict);
                            }
                        };
                    }
                }
                ZionModalDialog.OnCancel onCancel = null;
                // The cancel button follows the same three-way rule as OK, but uses the second
                // button's action type and payload.
                if (cancelButtonText.Length > 0) {
                    if ("OpenURL".Equals(cancelButtonActionType)) {
                        // "Open <info_url>
                        onCancel = delegate {
                            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageActionAdminMessageAction,
                                ZionMessageFormat.AdminMessage, messageId,
                                ZionMessageFormat.UsageAction, cancelButtonActionType,
                                ZionMessageFormat.UsageActionModalOK, okButtonActionType,
                                ZionMessageFormat.UsageActionModalCancel, cancelButtonActionType
                            );
                            Application.OpenURL(cancelButtonActionPayload);
                            ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Quit(true);
                        };
                    } else if ("UpgradeApp".Equals(cancelButtonActionType)) {
                        // "Open <upgrade_url>
                        onCancel = delegate {
                            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageActionAdminMessageAction,
                                ZionMessageFormat.AdminMessage, messageId,
                                ZionMessageFormat.UsageAction, cancelButtonActionType,
                                ZionMessageFormat.UsageActionModalOK, okButtonActionType,
                                ZionMessageFormat.UsageActionModalCancel, cancelButtonActionType
                            );
                            Application.OpenURL(cancelButtonActionPayload);
                            ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Quit(true);
                        };
                    } else {
                        // "OK"
                        onCancel = delegate {
                            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageActionAdminMessageAction,
                                ZionMessageFormat.AdminMessage, messageId,
                                ZionMessageFormat.UsageAction, cancelButtonActionType,
                                ZionMessageFormat.UsageActionModalOK, okButtonActionType,
                                ZionMessageFormat.UsageActionModalCancel, cancelButtonActionType
                            );
                            if (shouldContinueToHomeLobby) {
                                OnHomeLobbyReady(messageType, jsonDict);
                            }
                        };
                    }
                }
                ZionSingleton<ZionStatusManager>.Instance.ShowAlert(modalDialogBoxMessage, onOk, onCancel);
            }
        }

        /// <summary>
        /// Acts only when a FetchURL key is present. With a non-empty URL it does nothing while the
        /// home lobby is missing. If the welcome page is up, it hides the page, enters the lobby
        /// and calls itself again with the same message. Otherwise it fetches the URL through
        /// deeplinkingReceiver. An empty or null URL instead runs any parked RenderableObject.
        /// </summary>
        public void HandleDeepLinking(string messageType, Dictionary<string, object> jsonDict) {
            if (jsonDict.ContainsKey(ZionMessageFormat.FetchURL)) {
                Logger.DebugLog("ZionController received message: HandleDeepLinking, url: " + jsonDict[ZionMessageFormat.FetchURL]);
                if ((jsonDict[ZionMessageFormat.FetchURL] != null) && !jsonDict[ZionMessageFormat.FetchURL].ToString().Equals(string.Empty)) {
                    if (homeLobby == null) {
                        // we're not ready to process a deep-link yet
                    } else if ((_loadingPage != null) && _loadingPage.gameObject.activeSelf) {
                      // HideDialog is called first; the recursive call then checks the page's
                      // activeSelf again.
                      _loadingPage.HideDialog();
                      ZionSingleton<ZionLobbyManager>.Instance.EnterLobby(homeLobby, true);
                      HandleDeepLinking(messageType, jsonDict);
                    } else {
                      RenderableObject.PlaylistItem item = new RenderableObject.PlaylistItem();
                      item.url = jsonDict[ZionMessageFormat.FetchURL].ToString();
                      deeplinkingReceiver.FetchPlaylistItem(item);
                    }
                } else if (pendingDeeplinking != null) {
                    // deeplinking with no url means we launched from the App Store directly.
                    // it's time for us to take action on the URL provided by Zion2Go Init
                    var tempDeeplinking = pendingDeeplinking;
                    // The field is cleared before the call because OnRenderableObjectReady may
                    // park the object again.
                    pendingDeeplinking = null;
                    OnRenderableObjectReady(tempDeeplinking);
                }
            }
        }

        /// <summary>
        /// A fetch failure before the home lobby exists is shown as a home-lobby timeout, and any
        /// later one as an ordinary fetch failure.
        /// </summary>
        public void HandleFetchFailed(string messageType, Dictionary<string, object> jsonDict) {
            if (_homeLobby == null) {
                ZionSingleton<ZionStatusManager>.Instance.ShowHomeLobbyDidTimeoutStatus(messageType, jsonDict);
            } else {
                ZionSingleton<ZionStatusManager>.Instance.ShowFetchFailedStatus(messageType, jsonDict);
            }
        }

        /// <summary>
        /// Before the home lobby exists, each result is only queued. Afterwards, an empty queue
        /// means only this message's result is handled. A non-empty queue is replayed instead, and
        /// this message's own result is not read. At most one failure dialog appears per run
        /// because of isStartupTestFailedDialogVisible.
        /// </summary>
        public void HandleStartupTestResult(string messageType, Dictionary<string, object> jsonDict) {
            if (_homeLobby == null) {
                waitForHomeLobbyBeforeHandlingStartupTestResults = true;
            } else {
                waitForHomeLobbyBeforeHandlingStartupTestResults = false;
            }

            if (waitForHomeLobbyBeforeHandlingStartupTestResults) {
                pendingStartupTestResultMessageList.Add(jsonDict);
            } else {
                bool shouldContinueToHomeLobby = true;
                if (pendingStartupTestResultMessageList.Count == 0) {
                    // this should occur when we are not waiting for the home lobby to be fetched
                    Dictionary<string, object> result = jsonDict.GetDictionary(ZionMessageFormat.StartupTestResult);
                    string name = result.GetString("name", string.Empty);
                    bool testResult = result.GetBoolean("result", false);
                    bool isRequired = result.GetBoolean("required", false);
                    Logger.DebugLog("Test: " + name + " result: " + testResult);
                    // The video_frame_size test passes its format-results list to the device,
                    // which sets the video cropping factor from it.
                    if ("video_frame_size".Equals(name)) {
                        var jsonFormatResults = result.GetList("format-results");
                        ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().setVideoCroppingFactor(jsonFormatResults);
                    }

                    // A required test that failed shows the dialog: OK opens the support page and
                    // quits, and cancel does nothing. A test that is not required is only logged.
                    if (!testResult && isRequired && !isStartupTestFailedDialogVisible) {
                        isStartupTestFailedDialogVisible = true;
                        ZionSingleton<ZionStatusManager>.Instance.ShowStartupTestFailedDialog(delegate {
                            Application.OpenURL("https://support.example/unsupported-device");
                            ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Quit(true);
                        }, delegate {
                        });
                    }
                    ZionSingleton<ZionStatusManager>.Instance.LogStartupTestResult(name, testResult);
                } else {
                    // we are waiting for the home lobby to be fetched and there are test results queued up
                    shouldContinueToHomeLobby = true; // we show up to one startup test fail alert, so should `ok` every one after that
                    // For example, with two queued results where the first is a required failure,
                    // the dialog opens for the first, the second is only logged, and the check
                    // after the loop finds the dialog visible, so nothing more happens until a
                    // button is pressed.
                    foreach (var resultDict in pendingStartupTestResultMessageList) {
                        Dictionary<string, object> result = resultDict.GetDictionary(ZionMessageFormat.StartupTestResult);
                        string name = result.GetString("name", string.Empty);
                        bool testResult = result.GetBoolean("result", false);
                        bool isRequired = result.GetBoolean("required", false);
                        Logger.DebugLog("Test: " + name + " result: " + testResult);
                        if ("video_frame_size".Equals(name)) {
                            var jsonFormatResults = result.GetList("format-results");
                            ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().setVideoCroppingFactor(jsonFormatResults);
                        }

                        ZionSingleton<ZionStatusManager>.Instance.LogStartupTestResult(name, testResult);

                        // show up to one dialog (can't show more than one at a time) and don't show if one has already been shown
                        if (!testResult && isRequired && !isStartupTestFailedDialogVisible) {
                            isStartupTestFailedDialogVisible = true;
                            ZionSingleton<ZionStatusManager>.Instance.ShowStartupTestFailedDialog(
                                delegate {
                                    pendingStartupTestResultMessageList.Clear();
                                    Application.OpenURL("https://support.example/unsupported-device");
                                    ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Quit(true);
                                },
                                delegate {
                                    // Cancel clears the queue and, through the captured flag,
                                    // resumes the lobby flow once. That next pass finds the queue
                                    // empty and enters the lobby.
                                    pendingStartupTestResultMessageList.Clear();
                                    if (shouldContinueToHomeLobby) {
                                        shouldContinueToHomeLobby = false;
                                        OnHomeLobbyReady(messageType, jsonDict);
                                    }
                                }
                            );
                        }
                    }

                    // With no dialog showing, the queue is cleared and OnHomeLobbyReady runs
                    // again. It then finds the queue empty and enters the lobby.
                    if (shouldContinueToHomeLobby && !isStartupTestFailedDialogVisible) {
                        pendingStartupTestResultMessageList.Clear();
                        OnHomeLobbyReady(messageType, jsonDict);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the gaze loading state and fetches the server's root URL through the same receiver
        /// that handles deep links.
        /// </summary>
        public void NavigateHome() {
            ZionSingleton<ZionGaze>.Instance.ShowLoading(true);
            RenderableObject.PlaylistItem item = new RenderableObject.PlaylistItem();
            item.url = ZionSingleton<ZionMessageCenter>.Instance.GetServer();
            deeplinkingReceiver.FetchPlaylistItem(item);
        }

        /// <summary>
        /// Inside the theater, the object is parked and the theater is asked to exit;
        /// OnTransitionVideoToWorld hands it back here when the lobby is entered. Without a home
        /// lobby it is only parked. Otherwise any open preview is cancelled first. A title opens a
        /// preview, a lobby is entered with the gaze loading state hidden, and a playlist changes
        /// nothing.
        /// </summary>
        public void OnRenderableObjectReady(RenderableObject.RenderableObject obj) {
            if (ZionSingleton<ZionTheaterManager>.Instance.inTheater) {
                pendingDeeplinking = obj;
                ZionSingleton<ZionTheaterManager>.Instance.UserWantsToExitTheater();
            } else if (homeLobby == null) {
                // our front end needs to update before we can act on this
                pendingDeeplinking = obj;
            } else {

                if (ZionSingleton<ZionLobbyManager>.Instance.previewDialogScript.isActiveAndEnabled) {
                    ZionSingleton<ZionLobbyManager>.Instance.previewDialogScript.CancelPreview();
                }

                if (obj.type == Zion.Protocol.TypeTitle) {
                    ZionSingleton<ZionLobbyManager>.Instance.PreviewVideo(null, (RenderableObject.Title)obj, true);
                } else if (obj.type == Zion.Protocol.TypeLobby) {
                    ZionSingleton<ZionLobbyManager>.Instance.EnterLobby((RenderableObject.Lobby)(obj), true);
                    ZionSingleton<ZionGaze>.Instance.ShowLoading(false);
                } else if (obj.type == Zion.Protocol.TypePlaylist) {
                    // no-op
                }

            }
        }

        /// <summary>
        /// Ignored while a transition runs. Otherwise it installs the no-op back handler and stores
        /// the title. It starts the world-to-video transition if the title has videos, and
        /// otherwise shows the not-available dialog.
        /// </summary>
        public void DownloadMovie(RenderableObject.Title title) {
            if (_transition.IsTransitioning()) {
                Logger.DebugLog("DownloadMovie, but we are already transitioning. Ignore");
            } else {
                ZionSingleton<ZionController>.Instance.currentBackPressedHandler = HandleQuitButtonPressDuringTransition;

                _currentTitle = title;
                if (_currentTitle.videos.Count > 0) {
                    _transition.StartTransition(true, true, false, OnTransitionWorldToVideo);
                } else {
                    ZionSingleton<ZionStatusManager>.Instance.ShowVideoNotAvailableNowDialog(delegate {
                    }, cancel: null);
                }
            }
        }

        /// <summary>
        /// Stays inside the theater: it sends PlayVideo at once, with no transition, and changes
        /// neither the lobby nor the back handler.
        /// </summary>
        public void DownloadMovieWithoutLeavingTheater(RenderableObject.Title title) {
            _currentTitle = title;
            if (_currentTitle.videos.Count > 0) {
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.PlayVideo);
            } else {
                ZionSingleton<ZionStatusManager>.Instance.ShowVideoNotAvailableNowDialog(delegate {
                }, cancel: null);
            }
        }

        /// <summary>
        /// Sets the flag first, so an OnVideoReady that arrives before OnVideoCancelled is ignored.
        /// </summary>
        public void CancelMovieDownload() {
            Logger.DebugLog("ZionController CancelMovieDownload, setting videoCancelInProgress=true");
            videoCancelInProgress = true;
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.CancelVideo);
        }

        /// <summary>
        /// The duration in seconds is passed unchanged to the native side.
        /// </summary>
        public void Vibrate(float durationSec) {
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.Vibrate, ZionMessageFormat.VibrateDuration, durationSec);
        }

        /// <summary>
        /// The transition calls this at each stage. It hides the gaze when the out-fade starts and
        /// moves the nav controls into theater mode at the midpoint. At in-start it starts the
        /// video, leaves the lobby and enters the theater with _currentTitle. Other stages are
        /// ignored.
        /// </summary>
        private void OnTransitionWorldToVideo(ZionTransition.Status currentStatus, ZionTransition transition) {
            Logger.DebugLog("OnTransitionWorldToVideo " + currentStatus + " Time " + Time.time.ToString("F2"));
            if (currentStatus == ZionTransition.Status.OnTransitionOutStart) {
                ZionSingleton<ZionGaze>.Instance.Show(false);
            } else if (currentStatus == ZionTransition.Status.OnTransitionMiddle) {
                if (navControlsMono != null) {
                    navControlsMono.EnterTheater();
                }
            } else if (currentStatus == ZionTransition.Status.OnTransitionInStart) {
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParamsAsync(ZionMessageFormat.PlayVideo);
                ZionSingleton<ZionLobbyManager>.Instance.Exit();
                ZionSingleton<ZionTheaterManager>.Instance.Enter(_currentTitle);
                Logger.DebugLog("onStatusChanged REMOVE OnTransitionWorldToVideo");
            }
        }

        /// <summary>
        /// At the midpoint it loads lobby assets, recenters if the device asks for it, and moves
        /// the nav controls out of theater mode. At in-start it swaps theater for lobby and runs
        /// any parked deep link. At in-end it shows the gaze, installs the lobby back handler and
        /// activates every WidgetGroup under the lobby, inactive ones included.
        /// </summary>
        private void OnTransitionVideoToWorld(ZionTransition.Status currentStatus, ZionTransition transition) {
            Logger.DebugLog("OnTransitionVideoToWorld " + currentStatus + " Time " + Time.time.ToString("F2"));
            if (currentStatus == ZionTransition.Status.OnTransitionOutStart) {
                ZionSingleton<ZionGaze>.Instance.Show(false);
            } else if (currentStatus == ZionTransition.Status.OnTransitionMiddle) {
                ZionSingleton<ZionLobbyManager>.Instance.LoadLobbyAssets();
                if (ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().ShouldResetAfterTransition()) {
                    ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Recenter();
                }
                if (navControlsMono != null) {
                    navControlsMono.ExitTheater();
                }
            } else if (currentStatus == ZionTransition.Status.OnTransitionInStart) {
                ZionSingleton<ZionTheaterManager>.Instance.Exit();
                ZionSingleton<ZionLobbyManager>.Instance.Enter();

                // enter lobby could take a while, so take the opportunity
                // to process a pending deeplinking request
                if (pendingDeeplinking != null) {
                    // The field is cleared before the call because OnRenderableObjectReady may
                    // store the object again.
                    var captureDeeplinking = pendingDeeplinking;
                    pendingDeeplinking = null;
                    OnRenderableObjectReady(captureDeeplinking);
                }
            } else if (currentStatus == ZionTransition.Status.OnTransitionInEnd) {
                ZionSingleton<ZionGaze>.Instance.Show(true);

                Logger.DebugLog("onStatusChanged REMOVE OnTransitionVideoToWorld");
                ZionSingleton<ZionController>.Instance.currentBackPressedHandler = ZionSingleton<ZionLobbyManager>.Instance.HandleQuitButtonPress;
                foreach (var wg in ZionSingleton<ZionLobbyManager>.Instance.GetComponentsInChildren<WidgetGroup>(true)) {
                    wg.Activate();
                }
            }
        }

        /// <summary>
        /// Pins the indicator hidden and stops automatic updates until SetAutoFrameDropping is
        /// called.
        /// </summary>
        public void SetNoFrameDropping() {
            isFrameDropAuto = false;
            if (FrameDropIndicator) {
                FrameDropIndicator.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Pins the indicator visible and stops automatic updates until SetAutoFrameDropping is
        /// called.
        /// </summary>
        public void SetAlwaysFrameDropping() {
            isFrameDropAuto = false;
            if (FrameDropIndicator) {
                FrameDropIndicator.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Re-applies the last remembered frame-drop state now that the indicator is automatic
        /// again.
        /// </summary>
        public void SetAutoFrameDropping() {
            isFrameDropAuto = true;
            SetFrameDropping(isFrameDropping);
        }

        /// <summary>
        /// Always stores the state, but moves the indicator only in automatic mode and only when
        /// one is assigned.
        /// </summary>
        public void SetFrameDropping(bool frameDropping) {
            isFrameDropping = frameDropping;
            if (isFrameDropAuto && FrameDropIndicator) {
                FrameDropIndicator.gameObject.SetActive(isFrameDropping);
            }
        }

        /// <summary>
        /// Only ever turns the flag on; ExitTheaterAndEnterLobby turns it off.
        /// </summary>
        public void OnFrameDropping(string messageType, Dictionary<string, object> jsonDict) {
            SetFrameDropping(true);
        }

        public void OnStreamDisplay(string messageType, Dictionary<string, object> jsonDict) {
            // The text entry must be a string, and a missing key throws before the indicator
            // check.
            string text = (string)(jsonDict[ZionMessageFormat.OnStreamDisplayText]);

            if (StreamingIndicator) {
                StreamingIndicator.gameObject.SetActive(true);
                // Writes through the Text component found on the indicator's GameObject.
                Text t = StreamingIndicator.gameObject.GetComponent<Text>();
                t.text = text;
            }
        }

        /// <summary>
        /// Physical keys and flags for one logical key. As a value type, any copy read from
        /// keysByName must be written back for IsDown changes to last. The constructors take one to
        /// four KeyCodes, and every one starts with IsDown false.
        /// </summary>
        private struct KeyData {
            public KeyCode[] Keys;
            public bool DebugOnly;
            public bool IsDown;
            public KeyData(KeyCode key, bool debugOnly) {
                Keys = new KeyCode[] { key };
                DebugOnly = debugOnly;
                IsDown = false;
            }
            public KeyData(KeyCode key1, KeyCode key2, bool debugOnly) {
                Keys = new KeyCode[] { key1, key2 };
                DebugOnly = debugOnly;
                IsDown = false;
            }
            public KeyData(KeyCode key1, KeyCode key2, KeyCode key3, bool debugOnly) {
                Keys = new KeyCode[] { key1, key2, key3 };
                DebugOnly = debugOnly;
                IsDown = false;
            }
            public KeyData(KeyCode key1, KeyCode key2, KeyCode key3, KeyCode key4, bool debugOnly) {
                Keys = new KeyCode[] { key1, key2, key3, key4 };
                DebugOnly = debugOnly;
                IsDown = false;
            }
        }
    }
}
