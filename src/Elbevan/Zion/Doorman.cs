/*
 * Runs the startup gate shown before the main "Zion" scene loads. A small state machine goes from
 * a background fade-in through a network check, then a policy dialog and an Android
 * storage-permission prompt (only on devices with showDisclaimer set), to a choice between 2D and
 * VR viewing. It then loads "Zion" additively and removes its own UI. NextState only records a
 * target; Update calls UpdateState, which runs the matching entry of _stateActions once per
 * change, so coroutines, button listeners and the network-restored handler all steer the flow
 * through NextState. After Done sets Global.DoormanDone and the scene load finishes, Update
 * signals loading complete and removes the canvas and splash cube once the lobby background is
 * loaded.
 */
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace Elbevan.Zion
{
    /// <summary>
    /// Lives on a scene object and drives every part of the gate from Awake, Update and
    /// OnApplicationPause; all UI references are looked up by scene object name, so renaming a
    /// scene object breaks the matching lookup.
    /// </summary>
    public class Doorman : MonoBehaviour
    {
        const string PLUGIN_DLL = "ZionPlugin";
        /// <summary>
        /// Java class reached through AndroidJavaClass for the hasPermission,
        /// showPermissionRequestRationale and promptPermissionDialog static calls.
        /// </summary>
        const string ZionAndroidUtilityClass = "com.rennonia.zion.shared.Utility";
        const string ANDROID_WRITE_PERMISSION = "android.permission.WRITE_EXTERNAL_STORAGE";
        /// <summary>
        /// Used as a PlayerPrefs key, not as a permission name: it stores the rationale answer from
        /// the previous run as 1 or 0, which PopupPermissionRequest compares with the current
        /// answer.
        /// </summary>
        const string SAVE_NEVER_ASK_ANDROID_WRITE_PERMISSION = "android.permission.WRITE_EXTERNAL_STORAGE_NEVER_ASK_AGAIN";
        /// <summary>
        /// Set while the permission popup is up, so the next resume in OnApplicationPause re-checks
        /// the permission and moves on to the chooser.
        /// </summary>
        private bool pausedForPermission = false;

        /// <summary>
        /// Each value except None has exactly one action in _stateActions; None is only the
        /// starting value, so UpdateState never looks it up.
        /// </summary>
        enum State { None, Init, NetworkCheck, UpdateCheck, PolicyCheck, RequestPermission, Chooser, GetReady2D, GetReady3D }

        // Current and next state and actions
        State _currentState = State.None;
        /// <summary>
        /// UpdateState compares this with _currentState; setting it to the state already running is
        /// a no-op, so an action cannot re-run itself by calling NextState with its own state.
        /// </summary>
        State _nextState = State.None;
        /// <summary>
        /// Gates OnApplicationPause: pause and resume messages are sent only between the first
        /// dialog, chooser or permission popup and Done, which turns them off again.
        /// </summary>
        bool reportAppPauseEvents = false;
        /// <summary>
        /// Built once in InitStateActions; UpdateState indexes it directly, so a State without an
        /// entry would throw when reached.
        /// </summary>
        Dictionary<State, System.Action> _stateActions;

        // GameObjects
        GameObject _objEventSystem;
        GameObject _objDoormanCanvas, _objDoormanBackground, _objDialogPanel, _objChooserPanel, _objGetReadyPanel, _objPolicyPanel;
        /// <summary>
        /// Popup for the storage permission; it is hidden at the end of InitGameObjects and shown
        /// by PopupPermissionRequest.
        /// </summary>
        GameObject _objrequestPermissions = null;
        Text _textViewerName, _textVendorName,
            _textDialogHeading, _textDialogMessage, _textDialogPolicy, _textDialogPolicyTitle,
            _textRequestPermissionTitle, _textRequestPermissionText, _textRequestPermissionButton;
        GameObject _spinnerDialog, _objDialogButtonLeft, _objDialogButtonRight, _objDialogButtonWide
            , _objrequestPermissionButton;
        Button _btnDialogButtonLeft, _btnDialogButtonRight, _btnDialogButtonWide, _btnRequestPermission;
        /// <summary>
        /// Assigned from outside the class; ChangeButtonFormat puts BtnCancel on the left dialog
        /// button and BtnOK on the right one for the policy layout.
        /// </summary>
        public Sprite BtnOK, BtnCancel;
        /// <summary>
        /// Sprite, size, position and message size captured by InitLayOuts before the policy layout
        /// changes them, so ResetLayouts can put them back; they stay at default values when
        /// showDisclaimer is off.
        /// </summary>
        Sprite _BtnSpriteOrigin;
        Vector2 _BtnSizeOrigin, _MessageBoxSizeOrigin, _BtnLocationOrigin;
        Text _textDialogButtonLeft, _textDialogButtonRight, _textDialogButtonWide;

        Button _btnChooseViewer, _btnChooseDevice;
        Text _textGetReady, _textChooserTitle, _textChooseViewLabel, _textChooseDeviceLabel
            , _textGetReadyHeadphones, _textGetReadyViewer;
        /// <summary>
        /// Null until Enter2D or Enter3D starts loading "Zion"; Update does its whole teardown
        /// branch only once this exists and reports isDone.
        /// </summary>
        AsyncOperation _asyncLoadMainScene;
        GameObject _splashCube;

        /// <summary>
        /// Saved viewing mode: -1 means nothing saved, 0 means 2D and any other value means VR. It
        /// is read from the "VRMode" preference in InitialBlur.
        /// </summary>
        int _vrmode;
        /// <summary>
        /// Makes the loading-complete work in Update happen in one frame only, even though the
        /// surrounding branch runs every frame after the load is done.
        /// </summary>
        bool _signalLoadingComplete;


        /// <summary>
        /// Order matters here: the splash cube must be found before InitGameObjects tints its
        /// images, the state table must exist before any state runs, and the dialog fields must be
        /// filled before HideDialog and InitViewerInfo use them.
        /// </summary>
        void Awake()
        {
            // Remove old Canvas
            Remove(GameObject.Find("SplashCanvas2D"));

            // Kept so InitGameObjects can turn its images black and Update can destroy it after
            // the lobby background has loaded.
            _splashCube = GameObject.Find("Splash Cube");

            InitStateActions();
            InitGameObjects();

            HideDialog();

            InitViewerInfo();

            // Only records Init; its action, the InitialBlur coroutine, starts on the first
            // Update.
            NextState(State.Init);

            // Placeholder until InitialBlur reads the saved mode; no state action has run yet at
            // this point, because actions only start in Update.
            _vrmode = -1;

            _signalLoadingComplete = false;
        }

        #region Init

        /// <summary>
        /// GameObject.Find returns active objects only, so every lookup here happens before the
        /// panels and popup are deactivated at the end of this method; a missing name makes the
        /// following GetComponent call throw.
        /// </summary>
        void InitGameObjects()
        {
            // Canvas object
            _objEventSystem = GameObject.Find("EventSystem");
            _objDoormanCanvas = GameObject.Find("DoormanCanvas");

            // Panels
            _objDoormanBackground = GameObject.Find("DoormanBackground");
            _objDialogPanel = GameObject.Find("DoormanDialogPanel");
            _objChooserPanel = GameObject.Find("DoormanChooserPanel");
            _objGetReadyPanel = GameObject.Find("DoormanGetReadyPanel");
            _objPolicyPanel = GameObject.Find("DoormanPolicyPanel");

            _textViewerName = GetText("DoormanViewerName");
            _textVendorName = GetText("DoormanVendorName");

            // Handle request write permissions popup.
            _objrequestPermissions = GameObject.Find("RequestPermissions");
            _textGetReady = GetText("DoormanGetReadyTitle");

            _textChooserTitle = GetText("DoormanChooserTitle");
            _textChooseViewLabel = GetText("DoormanChooserViewerLabel");
            _textChooseDeviceLabel = GetText("DoormanChooserDeviceLabel");

            _textGetReadyHeadphones = GetText("DoormanGetReadyHeadphonesLabel");
            _textGetReadyViewer = GetText("DoormanGetReadyViewerLabel");

            _textRequestPermissionTitle = GetText("RequestTitle");
            _textRequestPermissionText = GetText("RequestText");
            _objrequestPermissionButton = GameObject.Find("RequestButton");
            // The popup's button label and Button both come from this one object, so
            // PopupPermissionRequest can set the text and attach the prompt listener.
            _textRequestPermissionButton = _objrequestPermissionButton.GetComponentInChildren<Text>();
            _btnRequestPermission = _objrequestPermissionButton.GetComponent<Button>();

            _textDialogHeading = GetText("HeadingText");
            _textDialogMessage = GetText("MessageText");
            _textDialogPolicy = GetText("PolicyText");
            _textDialogPolicyTitle = GetText("PolicyTitle");

            _spinnerDialog = GameObject.Find("DoormanSpinner");
            // The spinner is shown only by NoNetworkDialog and hidden again by OnNetworkRestored.
            _spinnerDialog.SetActive(false);

            _objDialogButtonLeft = GameObject.Find("LeftButton");
            _btnDialogButtonLeft = _objDialogButtonLeft.GetComponent<Button>();
            _textDialogButtonLeft = _objDialogButtonLeft.GetComponentInChildren<Text>();

            _objDialogButtonRight = GameObject.Find("RightButton");
            _btnDialogButtonRight = _objDialogButtonRight.GetComponent<Button>();
            _textDialogButtonRight = _objDialogButtonRight.GetComponentInChildren<Text>();

            _objDialogButtonWide = GameObject.Find("WideButton");
            _btnDialogButtonWide = _objDialogButtonWide.GetComponent<Button>();
            _textDialogButtonWide = _objDialogButtonWide.GetComponentInChildren<Text>();

            // The original button and message sizes are captured only for devices that show the
            // disclaimer, which are also the only ones that reach PolicyTextDialog and
            // ResetLayouts.
            if (ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().showDisclaimer)
            {
                InitLayOuts();
            }

            _btnChooseViewer = GameObject.Find("DoormanChooserViewerButton").GetComponent<Button>();
            _btnChooseDevice = GameObject.Find("DoormanChooserDeviceButton").GetComponent<Button>();

            GetText("VersionNumber").text = "Build " + ZionSingleton<ZionMessageCenter>.Instance.buildNumber;
            GetText("DeviceId").text = "Device Id: " + ZionSingleton<ZionMessageCenter>.Instance.deviceId;

            // Hide all panels
            _objChooserPanel.SetActive(false);
            _objGetReadyPanel.SetActive(false);
            _objPolicyPanel.SetActive(false);
            // Hidden only after all lookups are done, because a Find on an inactive object would
            // return null.
            _objrequestPermissions.SetActive(false);

            // Hide splash
            Color col = new Color(0f, 0f, 0f, 1f);
            Image[] imageList = _splashCube.GetComponentsInChildren<Image>();
            foreach (Image img in imageList)
            {
                img.color = col;
            }
        }

        /// <summary>
        /// Viewer details are optional here: if ViewerInfo.Get throws, the error is only logged and
        /// Global.ViewerName and ViewerVendor keep their previous values.
        /// </summary>
        void InitViewerInfo()
        {
            try { ViewerInfo info = ViewerInfo.Get(); Global.ViewerName = info.ViewerName; Global.ViewerVendor = info.VendorName; }
            catch (Exception err) { Logger.DebugLog("Harmless Error: " + err.Message); }

            // Hide this. It doesn't mean anything coming in the door.
            _textViewerName.text = _textVendorName.text = string.Empty;
        }

        Text GetText(string name)
        {
            // Uses the first Text found on the named object or its children, so for buttons this
            // picks up the label.
            return GameObject.Find(name).GetComponentInChildren<Text>();
        }

        Button GetButton(string name)
        {
            return GameObject.Find(name).GetComponentInChildren<Button>();
        }

        /// <summary>
        /// Checks only whether the key exists, so any stored value counts as accepted.
        /// </summary>
        bool IfPolicyHasChecked()
        {
            return PlayerPrefs.HasKey("PolicyHasChecked");
        }

        void SetPolicyChecked()
        {
            // Written when the right-hand button of the policy dialog is pressed; from then on
            // PolicyCheck goes straight to RequestPermission.
            PlayerPrefs.SetInt("PolicyHasChecked", 1);
        }

        #endregion

        #region Loop

        /// <summary>
        /// The handler registered here is removed again on every path out of the chooser toward
        /// GetReady, so a late network event cannot restart the flow after a mode is chosen.
        /// </summary>
        void Start()
        {
            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnNetworkRestored, OnNetworkRestored);
        }

        /// <summary>
        /// Each frame checks Escape, advances the state machine, and then, once the "Zion" load has
        /// finished, runs the handover to the lobby.
        /// </summary>
        void Update()
        {
            // BACK button must quit on home panel (Android only)
            if (Input.GetKey(KeyCode.Escape))
            {
                // GetKey is true on every frame the key is held, so Quit can be called more than
                // once before the app exits.
                ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Quit(true);
            }

            // Continue w state machine 
            UpdateState();

            // Update doorman state
            if (_asyncLoadMainScene != null && _asyncLoadMainScene.isDone)
            {
                // Set on every frame after the load completes; from here on, messages with no
                // handler are dropped rather than kept.
                ZionSingleton<ZionMessageCenter>.Instance.discardUnhandledMessages = true;

                // EnterAppLobby has been sent, so tell ZionDeviceManager that we've loaded all assets
                if (Global.DoormanDone && !_signalLoadingComplete)
                {
                    // Requires both Done having set Global.DoormanDone and the load being
                    // finished; in Enter3D, Done runs two seconds after the load starts, so
                    // whichever finishes last triggers this block.
                    ZionSingleton<ZionDeviceManager>.Instance.OnLoadingComplete();

                    if (_objDoormanBackground.activeSelf)
                    {
                        Image background = _objDoormanBackground.GetComponent<Image>();
                        // DOTween fades the background image alpha to 0 over one second and
                        // deactivates it only when the fade completes.
                        background.DOFade(0, 1f).OnComplete(() => { _objDoormanBackground.SetActive(false); });
                    }
                    // Hide on fading
                    _objGetReadyPanel.SetActive(false);
                    _objChooserPanel.SetActive(false);

                    // Hide main Doorman canvas background so we can see AppLobby
                    _objDoormanCanvas.GetComponent<Image>().enabled = false;

                    // Tell Controller to do transition to app lobby
                    ZionSingleton<ZionController>.Instance.SetDoormanTransition(true);

                    // Set last so everything in this block runs in a single frame.
                    _signalLoadingComplete = true;
                }

                // The loading indicator is shown on each frame until the lobby background reports
                // loaded, then hidden in the block below.
                ZionSingleton<ZionGaze>.Instance.ShowLoading(true, false);

                // To avoid popping in and out of app lobby, wait until background finishes before removing doorman canvas and splash cube
                if(ZionSingleton<ZionLobbyManager>.Instance.BackgroundIsLoaded)
                {
                    // Remove deactivates and then destroys; the canvas and splash cube are kept
                    // until the lobby background exists, so the view is never empty between them.
                    Remove(_objDoormanCanvas);
                    Remove(_splashCube);
                    // Done with transition now
                    ZionSingleton<ZionController>.Instance.SetDoormanTransition(false);

                    // Done loading assets, hide loading panel
                    ZionSingleton<ZionGaze>.Instance.ShowLoading(false, false);
                }
            }
        }

        #endregion



        #region State Actions

        /// <summary>
        /// Each action runs once, when UpdateState enters its state. Long-running steps start
        /// coroutines, and each step ends by calling NextState directly, through a button or dialog
        /// listener, or through OnNetworkRestored.
        /// </summary>
        void InitStateActions()
        {
            _stateActions = new Dictionary<State, System.Action>()
            {
                { State.Init,() => { StartCoroutine(InitialBlur()); }},
                { State.NetworkCheck,() =>
                    {
                        // Sideloaded content skips the network test entirely and goes straight to
                        // UpdateCheck.
                        if (ZionSingleton<LocalConfig>.Instance.hasSideLoadContent == false)
                        {
                            // On Wi-Fi or LAN the flow moves straight on; with no network or
                            // carrier data it waits on a dialog whose Continue button re-enters
                            // UpdateCheck.
                            switch (Application.internetReachability)
                            {
                                case NetworkReachability.NotReachable:
                                    NoNetworkDialog();
                                    break;
                                case NetworkReachability.ReachableViaCarrierDataNetwork:
                                    MobileNetworkDialog();
                                    break;
                                case NetworkReachability.ReachableViaLocalAreaNetwork:
                                    NextState(State.UpdateCheck);
                                    break;
                            }
                        }
                        else
                        {
                            NextState(State.UpdateCheck);
                        }
                    }
                },
                { State.UpdateCheck,() => {
                        // Repeats the reachability test because the dialog's Continue button lands
                        // here. With no network and no sideloaded content the flow goes back to
                        // NetworkCheck, which shows the no-network dialog again.
                        if(ZionSingleton<LocalConfig>.Instance.hasSideLoadContent || Application.internetReachability != NetworkReachability.NotReachable)
                        {
                            // Devices without the disclaimer skip both the policy dialog and the
                            // permission prompt and go directly to the chooser.
                            if(ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().showDisclaimer)
                            {
                                NextState(State.PolicyCheck);
                            }
                            else
                            {
                                NextState(State.Chooser);
                            }
                        }
                        else
                        {
                            NextState(State.NetworkCheck);
                        }
                    } 
                }, 
                {State.PolicyCheck, ()=>
                    {
                        // First run: the policy dialog is shown and its accept button records
                        // acceptance and moves to RequestPermission; later runs skip the dialog.
                        if(IfPolicyHasChecked() == false)
                        {
                            StartCoroutine(PolicyTextDialog());
                        } 
                        else
                        {
                            NextState(State.RequestPermission);
                        }
                    }
                },
                { State.RequestPermission, () =>
                    {
                        // The coroutine either shows the permission popup, after which
                        // OnApplicationPause later moves to the chooser, or moves to the chooser
                        // itself.
                        StartCoroutine(PopupPermissionRequest());
                    }
                },
                { State.Chooser, () => {

                    //If disclaimer is visible, reset the layout back to its original state.
                    if (ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().showDisclaimer)
                        ResetLayouts();

                    // Both the chooser labels and the get-ready labels are localized here, before
                    // either panel can be shown.
                    _textChooserTitle.text = ZionSingleton<StringsManager>.Instance.GetLocalizedString(ZionStrings.doorman_chooser_title);
                    _textChooseViewLabel.text = ZionSingleton<StringsManager>.Instance.GetLocalizedString(ZionStrings.doorman_choose_viewer);
                    _textChooseDeviceLabel.text = ZionSingleton<StringsManager>.Instance.GetLocalizedString(ZionStrings.doorman_choose_device);

                    _textGetReady.text = ZionSingleton<StringsManager>.Instance.GetLocalizedString(ZionStrings.doorman_get_ready_title);
                    _textGetReadyHeadphones.text = ZionSingleton<StringsManager>.Instance.GetLocalizedString(ZionStrings.doorman_get_ready_headphones);
                    _textGetReadyViewer.text = ZionSingleton<StringsManager>.Instance.GetLocalizedString(ZionStrings.doorman_get_ready_viewer);

                    Logger.DebugLog("Doorman State.Chooser get vrmode");
                    Logger.DebugLog("Doorman State.Chooser get vrmode " + _vrmode);
                    // A saved mode skips the chooser panel. For example, VRMode 0 calls
                    // SetVrMode(false) and leads to GetReady2D; a saved 1 calls SetVrMode(true)
                    // and leads to GetReady3D, based on what GetVrMode then reports.
                    if(_vrmode != -1)
                    {
                        if(_vrmode == 0)
                        {
                            ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().SetVrMode(false);
                        }
                        else
                        {
                            ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().SetVrMode(true);
                        }

                        // The scene EventSystem is destroyed once a mode is fixed, so the Doorman
                        // UI stops reacting to input from this point on.
                        Destroy(_objEventSystem);
                        ZionSingleton<ZionMessageCenter>.Instance.RemoveMessageHandler(ZionMessageFormat.OnNetworkRestored, OnNetworkRestored);

                        if (ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().GetVrMode())
                        {
                            NextState(State.GetReady3D);
                        } 
                        else
                        {
                            NextState(State.GetReady2D);
                        }
                    }
                    else
                    {
                        // With no saved mode, the chooser lobby is announced and the chooser panel
                        // is shown; pause events are reported from here on.
                        _objDoormanCanvas.GetComponent<Image>().enabled = false;
                        reportAppPauseEvents = true;
                        ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.EnterLobby
                                , ZionMessageFormat.LobbyID, ZionMessageFormat.DoormanHMDChooserLobbyID);
                        _objChooserPanel.SetActive(true);

                        // A non-empty defaultViewerSelection picks the mode without a click: "2d"
                        // in any letter case leads to GetReady2D, and any other value leads to
                        // GetReady3D. The click is still logged as choosing the HMD.
                        if (!string.Empty.Equals(ZionSingleton<LocalConfig>.Instance.defaultViewerSelection)
                            && ZionSingleton<LocalConfig>.Instance.defaultViewerSelection != null)
                        {
                            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick
                                    , ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionChooseHMD);
                            Destroy(_objEventSystem);
                            ZionSingleton<ZionMessageCenter>.Instance.RemoveMessageHandler(ZionMessageFormat.OnNetworkRestored, OnNetworkRestored);
                            if ("2d".Equals(ZionSingleton<LocalConfig>.Instance.defaultViewerSelection.ToLower()))
                            {
                                NextState(State.GetReady2D);
                            }
                            else
                            {
                                NextState(State.GetReady3D);
                            }
                        }
                        else
                        {
                            // The buttons are wired here only when neither a saved mode nor a
                            // config default applies. A network-restored message can bring the
                            // flow back here, so earlier listeners are removed first.
                            _btnChooseViewer.onClick.RemoveAllListeners();
                            _btnChooseDevice.onClick.RemoveAllListeners();
                            // The viewer button does not call SetVrMode itself; Enter3D announces
                            // VR mode through the SetVRMode message.
                            _btnChooseViewer.onClick.AddListener(() => {
                                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick
                                        , ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionChooseHMD);
                                Destroy(_objEventSystem);
                                ZionSingleton<ZionMessageCenter>.Instance.RemoveMessageHandler(ZionMessageFormat.OnNetworkRestored, OnNetworkRestored);
                                NextState(State.GetReady3D);
                            });
                            _btnChooseDevice.onClick.AddListener(() => {
                                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick
                                        , ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionChooseMono);
                                // The device button sets 2D on the device directly before moving
                                // to GetReady2D.
                                ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().SetVrMode(false);
                                Destroy(_objEventSystem);
                                ZionSingleton<ZionMessageCenter>.Instance.RemoveMessageHandler(ZionMessageFormat.OnNetworkRestored, OnNetworkRestored);
                                NextState(State.GetReady2D);
                            });
                        }
                    }
                } },
                { State.GetReady2D, () =>
                    {
                        StartCoroutine(Enter2D());
                    }
                },
                { State.GetReady3D, () =>
                    {
                        StartCoroutine(Enter3D());
                    }
                }
            };
        }

        /// <summary>
        /// Runs on the RequestPermission state. It checks the storage permission through the
        /// Android utility class and either shows the popup or moves on to the chooser.
        /// </summary>
        IEnumerator PopupPermissionRequest()
        {
            // The canvas image is turned off so the popup is shown over the background alone.
            _objDoormanCanvas.GetComponent<Image>().enabled = false;

            AndroidJavaClass utility = new AndroidJavaClass(ZionAndroidUtilityClass);
            bool permissionGranted = utility.CallStatic<bool>("hasPermission", ANDROID_WRITE_PERMISSION);

            if(!permissionGranted)
            {
                // When the saved mode is 2D, InitialBlur deactivated the background, so it is
                // turned back on and faded in here: a 0.8 s wait, then a 0.5 s fade.
                if (_vrmode == 0)
                {
                    _objDoormanBackground.SetActive(true);
                    _objDoormanBackground.GetComponent<CanvasRenderer>().SetAlpha(0);
                    yield return new WaitForSeconds(0.8f); // Wait for head gaze latency
                    _objDoormanBackground.GetComponent<Image>().CrossFadeAlpha(1, 0.5f, false);
                    yield return new WaitForSeconds(0.5f);
                }

                // The previous run's answer is read before this run's answer overwrites it, so the
                // two can be compared below.
                int savedShowRationale = PlayerPrefs.GetInt(SAVE_NEVER_ASK_ANDROID_WRITE_PERMISSION, 0);
                bool showRationale = utility.CallStatic<bool>("showPermissionRequestRationale", ANDROID_WRITE_PERMISSION);
                PlayerPrefs.SetInt(SAVE_NEVER_ASK_ANDROID_WRITE_PERMISSION, (showRationale) ? 1 : 0);

                // The popup is skipped only when the saved answer is 1 and the current one is
                // false. For example, first run: saved 0, so the popup is shown; a later run with
                // saved 1 and current false goes straight to Chooser.
                if(showRationale || savedShowRationale == 0)
                {
                    _textRequestPermissionTitle.text = ZionSingleton<StringsManager>.Instance.GetLocalizedString(ZionStrings.request_permission_title);
                    _textRequestPermissionText.text = ZionSingleton<StringsManager>.Instance.GetLocalizedString(ZionStrings.request_permission_text);
                    _textRequestPermissionButton.text = ZionSingleton<StringsManager>.Instance.GetLocalizedString(ZionStrings.request_permission_button);

                    reportAppPauseEvents = true;
                    pausedForPermission = true;
                    // From here the flow waits: the button opens the system prompt, and the
                    // resulting pause and resume in OnApplicationPause hides the popup and
                    // continues to the chooser.
                    _objrequestPermissions.SetActive(true);

                    PlayerPrefs.SetInt(ANDROID_WRITE_PERMISSION, 1);

                    // The listener is added without clearing earlier ones; the captured utility
                    // object is reused for the prompt call.
                    _btnRequestPermission.onClick.AddListener(() => {
                        utility.CallStatic("promptPermissionDialog", ANDROID_WRITE_PERMISSION);
                    });
                }
                else
                {
                    NextState(State.Chooser);
                }
            }
            else
            {
                NextState(State.Chooser);
            }
            
            yield return null;
        }

        /// <summary>
        /// Unity calls this on focus loss and return; nothing is sent unless reportAppPauseEvents
        /// is set.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (!reportAppPauseEvents)
                return;

            if (pause)
            {
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.PauseAppActivity);
            }
            else
            {
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.ResumeAppActivity);

                // The first resume after the permission popup was shown is treated as the user
                // returning from the system prompt. Whether or not the permission was granted, the
                // popup is closed and the flow continues to the chooser; SetUpViewer runs only
                // when it was granted.
                if(pausedForPermission)
                {
                    AndroidJavaClass utility = new AndroidJavaClass(ZionAndroidUtilityClass);
                    bool permissionGranted = utility.CallStatic<bool>("hasPermission", ANDROID_WRITE_PERMISSION);
                    if (permissionGranted)
                    {
                        ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().SetUpViewer();
                    }

                    _objrequestPermissions.SetActive(false);
                    pausedForPermission = false;
                    NextState(State.Chooser);
                }
            }
        }

        /// <summary>
        /// Runs on the Init state and after each network restore. It loads the saved mode and fades
        /// the background in unless the mode is 2D.
        /// </summary>
        IEnumerator InitialBlur()
        {
            // -1 when no mode has been saved; the Chooser state uses that value to show the
            // chooser panel.
            _vrmode = PlayerPrefs.GetInt("VRMode", -1);
            if (_vrmode != 0)
            {
                _objDoormanBackground.GetComponent<CanvasRenderer>().SetAlpha(0);
                // One second of wait for head gaze latency, a 0.5 s cross-fade to full alpha, then
                // 0.7 s more before the network check.
                yield return new WaitForSeconds(1f); // Wait for head gaze latency
                _objDoormanBackground.GetComponent<Image>().CrossFadeAlpha(1, 0.5f, false);
                yield return new WaitForSeconds(0.7f);
            }
            else
            {
                // In saved 2D mode the background is hidden at once, and the flow reaches the
                // network check with no delay.
                _objDoormanBackground.SetActive(false);
            }

            NextState(State.NetworkCheck);
        }

        /// <summary>
        /// Announces 2D mode and the app lobby, starts the additive load of "Zion", and after one
        /// second calls Done so Update can finish the handover.
        /// </summary>
        IEnumerator Enter2D()
        {
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.SetVRMode
                    , ZionMessageFormat.VRMode, false);
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.EnterLobby
                    , ZionMessageFormat.LobbyID, ZionMessageFormat.DoormanEnterAppLobbyID);
            _objChooserPanel.SetActive(false);
            // Additive loading keeps this scene alive while "Zion" loads; Update watches the
            // returned operation for isDone.
            _asyncLoadMainScene = Application.LoadLevelAdditiveAsync("Zion");
            
            yield return new WaitForSeconds(1f);
            _objDialogPanel.SetActive(false);
            _objChooserPanel.SetActive(false);

            Done();
        }

        /// <summary>
        /// Same handover as Enter2D in VR mode. The canvas is disabled and the get-ready panel is
        /// shown for two seconds before Done.
        /// </summary>
        IEnumerator Enter3D()
        {
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.SetVRMode
                    , ZionMessageFormat.VRMode, true);
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.EnterLobby
                    , ZionMessageFormat.LobbyID, ZionMessageFormat.DoormanEnterAppLobbyID);

            _objChooserPanel.SetActive(false);
            _objDoormanCanvas.GetComponent<Canvas>().enabled = false;   // Must hide so that it doesn't get doubled in VR render twice
            _asyncLoadMainScene = Application.LoadLevelAdditiveAsync("Zion");
            _objGetReadyPanel.SetActive(true);
            yield return new WaitForSeconds(2f);
            Done();
        }

        /// <summary>
        /// Marks the gate finished: pause reporting stops, Global.DoormanDone lets Update signal
        /// loading complete, and the whitelist layers are cleared.
        /// </summary>
        void Done()
        {
            reportAppPauseEvents = false;
            Global.DoormanDone = true;

            ZionSingleton<ZionWhitelist>.Instance.ClearAllWhitelistLayers();
        }

        /// <summary>
        /// Runs at most one state action per frame. If an action calls NextState again, the new
        /// state runs on the next frame.
        /// </summary>
        void UpdateState()
        {
            if (_nextState == _currentState)
                return;

            _currentState = _nextState;
            // The current state is updated before the action runs, so an action that calls
            // NextState with its own state causes no repeat.
            _stateActions[_currentState]();
        }

        void NextState(State state)
        {
            _nextState = state;
        }
        #endregion

        #region DialogCode
        void ShowSpinner(bool show)
        {
            _spinnerDialog.SetActive(show);
        }

        /// <summary>
        /// Shown when there is no network. The spinner stays visible until OnNetworkRestored hides
        /// it, and both buttons close the dialog before acting.
        /// </summary>
        void NoNetworkDialog()
        {
            _objChooserPanel.SetActive(false);
            _objGetReadyPanel.SetActive(false);

            reportAppPauseEvents = true;
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.EnterLobby
                    , ZionMessageFormat.LobbyID, ZionMessageFormat.DoormanNoNetworkLobbyID);
            ShowSpinner(true);
            Dialog(ZionSingleton<StringsManager>.Instance.GetLocalizedString(ZionStrings.doorman_no_network_found)
                , ZionSingleton<StringsManager>.Instance.GetLocalizedString(ZionStrings.doorman_connect_wifi)
                , ZionSingleton<StringsManager>.Instance.GetLocalizedString(ZionStrings.doorman_settings)
                , true,() => { OpenNetworkSettings(); }
                , ZionSingleton<StringsManager>.Instance.GetLocalizedString(ZionStrings.doorman_continue)
                , true,() => { ContinueToUpdate(); }
            );
        }

        /// <summary>
        /// Handler for the message-center network-restored event. Its arguments are not used.
        /// </summary>
        void OnNetworkRestored(string messageType, Dictionary<string, object> jsonDict)
        {
            ShowSpinner(false);
            HideDialog();

            // Going back to Init replays the background fade and the network check from the start.
            // Init counts as a change from any later state, the chooser included; during Init
            // itself the running fade just goes on.
            NextState(State.Init);
        }

        /// <summary>
        /// Shown on carrier data. Unlike the no-network dialog it shows no spinner; Continue goes
        /// to UpdateCheck, which passes on to the policy check or the chooser because the network
        /// is reachable.
        /// </summary>
        void MobileNetworkDialog()
        {
            reportAppPauseEvents = true;
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.EnterLobby
                    , ZionMessageFormat.LobbyID, ZionMessageFormat.DoormanMobileNetworkLobbyID);
            Dialog(
                ZionSingleton<StringsManager>.Instance.GetLocalizedString(ZionStrings.doorman_wifi_recommended)
                , ZionSingleton<StringsManager>.Instance.GetLocalizedString(ZionStrings.doorman_connect_wifi)
                , ZionSingleton<StringsManager>.Instance.GetLocalizedString(ZionStrings.doorman_settings)
                , true, () => { OpenNetworkSettings(); }
                , ZionSingleton<StringsManager>.Instance.GetLocalizedString(ZionStrings.doorman_continue)
                , true, () => { ContinueToUpdate(); }
            );
        }

        /// <summary>
        /// Captures the left button's sprite, size and upper offset and the message text size, so
        /// ResetLayouts can restore both side buttons from the left button's values.
        /// </summary>
        void InitLayOuts()
        {
            _BtnSpriteOrigin = _objDialogButtonLeft.GetComponent<Image>().sprite;

            RectTransform _buttonRect = _objDialogButtonLeft.transform as RectTransform;
            RectTransform _messageComponent = _objDialogPanel.transform.Find("MessageText") as RectTransform;

            if (_buttonRect != null && _messageComponent != null)
            {
                _BtnSizeOrigin = _buttonRect.sizeDelta;
                _BtnLocationOrigin = _buttonRect.offsetMax;
                _MessageBoxSizeOrigin = _messageComponent.sizeDelta;
            }
        }

        bool ResetButton(GameObject theButton)
        {
            // Restores only if InitLayOuts recorded a size, and reports true only when the sprite
            // was also put back; a false return does not stop the other resets in ResetLayouts.
            if (_BtnSizeOrigin != Vector2.zero && theButton.transform is RectTransform)
            {
                RectTransform buttonComponent = theButton.transform as RectTransform;
                buttonComponent.offsetMax = _BtnLocationOrigin;
                buttonComponent.sizeDelta = _BtnSizeOrigin;

                if (_MessageBoxSizeOrigin != Vector2.zero)
                {
                    Image image = theButton.GetComponent<Image>();
                    if (image != null)
                    {
                        image.sprite = _BtnSpriteOrigin;
                        return true;
                    }
                }

            }
            return false;
        }

        bool ResetMessageDialogSize()
        {
            RectTransform _messageComponent = _objDialogPanel.transform.Find("MessageText") as RectTransform;
            if (_messageComponent != null)
            {
                _messageComponent.sizeDelta = _MessageBoxSizeOrigin;
                return true;
            }
            return false;
        }

        /// <summary>
        /// All three resets run even if one fails, because each result is stored before they are
        /// combined.
        /// </summary>
        bool ResetLayouts()
        {
            bool _leftReset = ResetButton(_objDialogButtonLeft);
            bool _rightReset = ResetButton(_objDialogButtonRight);
            bool _messageReset = ResetMessageDialogSize();

            return _leftReset && _rightReset && _messageReset;
        }

        /// <summary>
        /// The arguments are set as absolute sizes on the current anchors; ChangeWholeLayOut passes
        /// 1200 by 500.
        /// </summary>
        bool ScaleMessageDialog(float xScale, float yScale)
        {
            RectTransform _messageComponent = _objDialogPanel.transform.Find("MessageText") as RectTransform;
            if (_messageComponent != null)
            {
                _messageComponent.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, xScale);
                _messageComponent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, yScale);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets a 200 by 200 button with its upper offset at (0, 59); isOK picks BtnOK, otherwise
        /// BtnCancel.
        /// </summary>
        bool ChangeButtonFormat(GameObject theButton, bool isOK)
        {
            RectTransform _buttonRect = theButton.transform as RectTransform;

            if (_buttonRect != null)
            {
                Vector2 _size = _buttonRect.sizeDelta;
                _size.x = _size.y = 200.0f;
                _buttonRect.offsetMax = new Vector2(0.0f, 59.0f);
                _buttonRect.sizeDelta = _size;

                Image image = theButton.GetComponent<Image>();
                if (image != null)
                {
                    image.sprite = isOK ? BtnOK : BtnCancel;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Left gets the cancel sprite and right gets the OK sprite, matching the policy dialog
        /// where left quits and right accepts.
        /// </summary>
        bool ChangeWholeLayOut()
        {
            bool _leftChanged = ChangeButtonFormat(_objDialogButtonLeft, false);
            bool _rightChanged = ChangeButtonFormat(_objDialogButtonRight, true);
            bool _messageScaled = ScaleMessageDialog(1200, 500);
            return _leftChanged && _rightChanged && _messageScaled;
        }

        /// <summary>
        /// The button labels are left empty because the layout from ChangeWholeLayOut shows the
        /// sprites instead; left quits the app and right records acceptance and moves to
        /// RequestPermission.
        /// </summary>
        IEnumerator PolicyTextDialog()
        {
            ChangeWholeLayOut();

            Dialog(ZionSingleton<StringsManager>.Instance.GetLocalizedString(ZionStrings.doorman_policy_title)
                , ZionSingleton<StringsManager>.Instance.GetLocalizedString(ZionStrings.doorman_policy_text)
                , string.Empty
                , true, () => 
                {
                    Application.Quit();
                }
                , string.Empty
                , true, () => 
                {
                    SetPolicyChecked();
                    NextState(State.RequestPermission);
                }
            );
            yield return new WaitForSeconds(1f);
        }

        /// <summary>
        /// Two-button mode needs both a right label and a right action that are not null; otherwise
        /// only the wide button is shown, with the left label and action. HideDialog runs first, so
        /// listeners from an earlier dialog never stack.
        /// </summary>
        void Dialog(string heading, string message, string buttonTextLeft, bool closeLeft, System.Action actionLeft,
            string buttonTextRight = null, bool closeRight = false, System.Action actionRight = null)
        {
            HideDialog();

            _textDialogHeading.text = heading;
            _textDialogMessage.text = message;

            if (buttonTextRight != null && actionRight != null)
            {
                _objDialogButtonLeft.SetActive(true);
                _objDialogButtonRight.SetActive(true);
                _objDialogButtonWide.SetActive(false);

                _textDialogButtonLeft.text = buttonTextLeft;
                _textDialogButtonRight.text = buttonTextRight;

                // When the close flag is set, the panel is hidden and listeners are cleared before
                // the action runs, so an action that opens a new dialog is not undone afterward.
                _btnDialogButtonLeft.onClick.AddListener(() => {
                    if (closeLeft)
                        HideDialog();

                    actionLeft();
                });
                _btnDialogButtonRight.onClick.AddListener(() => {
                    if (closeRight)
                        HideDialog();

                    actionRight();
                });
            }
            else
            {
                _objDialogButtonLeft.SetActive(false);
                _objDialogButtonRight.SetActive(false);
                _objDialogButtonWide.SetActive(true);

                _textDialogButtonWide.text = buttonTextLeft;

                _btnDialogButtonWide.onClick.AddListener(() => {
                    if (closeLeft)
                        HideDialog();

                    actionLeft();
                });
            }

            ShowDialog();
        }

        private void ShowDialog()
        {
            _objDialogPanel.SetActive(true);
        }

        void HideDialog()
        {
            // Awake calls this right after InitGameObjects, so the button references are already
            // set whenever the panel exists.
            if (_objDialogPanel != null)
            {
                _btnDialogButtonLeft.onClick.RemoveAllListeners();
                _btnDialogButtonRight.onClick.RemoveAllListeners();
                _btnDialogButtonWide.onClick.RemoveAllListeners();
                _objDialogPanel.SetActive(false);
            }
        }

        /// <summary>
        /// Logs a settings click tagged "wifi_prompt" and then asks the message center to open
        /// network settings; the dialog stays in its current state until Continue is pressed or the
        /// network-restored handler runs.
        /// </summary>
        void OpenNetworkSettings()
        {
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick
                    , ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionSettings
                    , ZionMessageFormat.UsageInfoItemID, "wifi_prompt");
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.OpenNetworkSettings);
        }

        /// <summary>
        /// Logs a continue click tagged "wifi_prompt" and returns to UpdateCheck, which moves on or
        /// shows the network dialog again depending on current reachability.
        /// </summary>
        void ContinueToUpdate()
        {
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick
                    , ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionContinue
                    , ZionMessageFormat.UsageInfoItemID, "wifi_prompt");
            NextState(State.UpdateCheck);
        }

        void UpdateApp()
        {
        }

        /// <summary>
        /// Deactivated before Destroy because Destroy takes effect only at the end of the frame;
        /// this way the object disappears at once.
        /// </summary>
        void Remove(GameObject obj)
        {
            obj.SetActive(false);
            Destroy(obj);
        }
        #endregion
    }
}
