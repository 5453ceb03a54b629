/*
 * Gates startup behind a state machine that must finish before the additively loaded "Zion" scene
 * takes over. Awake caches the UI and queues Init. NextState only records a target, and Update
 * runs that state's action once on the next frame. The path is Init (background fade), then
 * NetworkCheck (local network continues, otherwise a two-button dialog), then UpdateCheck (passes
 * straight on), then Chooser (saved VR choice or viewer/device buttons). GetReady2D or GetReady3D
 * then starts the scene load and sets Global.DoormanDone. Update hides the doorman canvas once the
 * load has finished and DoormanDone is set, whichever comes last.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Elbevan.Zion;
using System;

// The purpose of this class is to handle startup use cases that depend on network connectivity.

public class Doorman : MonoBehaviour {
    // Dependencies
    private const string PLUGIN_DLL = "ZionPlugin";

    // State management
    private enum State { None, Init, NetworkCheck, UpdateCheck, Chooser, GetReady2D, GetReady3D }
    /// <summary>
    /// Starts as None, the enum default, so the Init target set in Awake differs and the first
    /// Update runs the Init action.
    /// </summary>
    private State _currentState;
    private State _nextState;
    /// <summary>
    /// Holds the one action run when each state is entered. UpdateState indexes it directly, so
    /// entering a state with no entry would throw KeyNotFoundException.
    /// </summary>
    private Dictionary<State, Action> _stateActions;

    // GameObject references
    private GameObject _objEventSystem;
    private GameObject _objDoormanCanvas;
    private GameObject _objDoormanBackground;
    private GameObject _objDialogPanel;
    private GameObject _objChooserPanel;
    private GameObject _objGetReadyPanel;
    private GameObject _objViewerName;
    private GameObject _objVendorName;
    private Text _textViewerName;
    private Text _textVendorName;
    private Text _textDialogHeading;
    private Text _textDialogMessage;
    private GameObject _objDialogButtonLeft;
    private GameObject _objDialogButtonRight;
    private GameObject _objDialogButtonWide;
    private Button _btnDialogButtonLeft;
    private Button _btnDialogButtonRight;
    private Button _btnDialogButtonWide;
    private Text _textDialogButtonLeft;
    private Text _textDialogButtonRight;
    private Text _textDialogButtonWide;
    private Button _btnChooseViewer;
    private Button _btnChooseDevice;

    // Asynchronous loading of main scene
    private AsyncOperation _asyncLoadMainScene;

#region BASIC_BEHAVIORS

    void Awake() {
        // Remove calls SetActive on the result, so a scene without "SplashCanvas2D" makes Awake
        // throw NullReferenceException here.
        Remove(GameObject.Find("SplashCanvas2D"));
        // InitGameObjects must come before HideDialog and InitViewerInfo, which use the button and
        // text references it caches.
        InitStateActions();
        InitGameObjects();
        HideDialog();
        InitViewerInfo();
        NextState(State.Init);
    }

    /// <summary>
    /// GameObject.Find only returns active objects, so every panel and button looked up here must
    /// be active when the scene loads. The chooser and get-ready panels are switched off only after
    /// their lookups, at the end.
    /// </summary>
    private void InitGameObjects() {
        _objEventSystem = GameObject.Find("EventSystem");
        _objDoormanCanvas = GameObject.Find("DoormanCanvas");
        _objDoormanBackground = GameObject.Find("DoormanBackground");
        _objDialogPanel = GameObject.Find("DoormanDialogPanel");
        _objChooserPanel = GameObject.Find("DoormanChooserPanel");
        _objGetReadyPanel = GameObject.Find("DoormanGetReadyPanel");
        _objViewerName = GameObject.Find("DoormanViewerName");
        _objVendorName = GameObject.Find("DoormanVendorName");
        _textViewerName = GetText("DoormanViewerName");
        _textVendorName = GetText("DoormanVendorName");
        _textDialogHeading = GetText("HeadingText");
        _textDialogMessage = GetText("MessageText");

        _objDialogButtonLeft = GameObject.Find("LeftButton");
        _btnDialogButtonLeft = _objDialogButtonLeft.GetComponent<Button>();
        _textDialogButtonLeft = _objDialogButtonLeft.GetComponentInChildren<Text>();

        _objDialogButtonRight = GameObject.Find("RightButton");
        _btnDialogButtonRight = _objDialogButtonRight.GetComponent<Button>();
        _textDialogButtonRight = _objDialogButtonRight.GetComponentInChildren<Text>();

        _objDialogButtonWide = GameObject.Find("WideButton");
        _btnDialogButtonWide = _objDialogButtonWide.GetComponent<Button>();
        _textDialogButtonWide = _objDialogButtonWide.GetComponentInChildren<Text>();

        _btnChooseViewer = GameObject.Find("DoormanChooserViewerButton").GetComponent<Button>();
        _btnChooseDevice = GameObject.Find("DoormanChooserDeviceButton").GetComponent<Button>();

        GetText("VersionNumber").text = "Build " + ZionSingleton<ZionMessageCenter>.Instance.buildNumber;

        _objChooserPanel.SetActive(false);
        _objGetReadyPanel.SetActive(false);
    }

    private void InitViewerInfo() {
        ViewerInfo viewerInfo = ViewerInfo.Get();
        Global.ViewerName = viewerInfo.ViewerName;
        Global.ViewerVendor = viewerInfo.VendorName;
        _textViewerName.text = _textVendorName.text = string.Empty;
    }

    private Text GetText(string name) {
        return GameObject.Find(name).GetComponentInChildren<Text>();
    }

    private Button GetButton(string name) {
        return GameObject.Find(name).GetComponentInChildren<Button>();
    }

    void Start() {
         
    }
    
    /// <summary>
    /// Unity reports the Android Back key as Escape, and GetKey is true on every frame it is held,
    /// so Back quits from any state.
    /// </summary>
    void Update() {
        // Handle Back button
        if (Input.GetKey(KeyCode.Escape)) {
            Application.Quit();
        }

        // Controls state transitions
        UpdateState();

        // Waiting for the scene to load before play can get control from the doorman.
        if (_asyncLoadMainScene != null && _asyncLoadMainScene.isDone) {
            // Once the additive load reports done, this runs on every later frame, not only once.
            ZionSingleton<ZionMessageCenter>.Instance.discardUnhandledMessages = true;
            // Enter2D and Enter3D call Done only after a 1 s or 2 s wait. If the load finishes
            // first, the doorman canvas stays up until Done runs.
            if (Global.DoormanDone) {
                ZionSingleton<ZionDeviceManager>.Instance.OnLoadingComplete();
                _objDoormanCanvas.SetActive(false);
            }
        }
    }
#endregion // BASIC_BEHAVIORS

#region STATE_MANAGEMENT

    private void InitStateActions() {
        _stateActions = new Dictionary<State, Action>() {
            { State.Init, () => {
                StartCoroutine(InitialBlur());
            }},
            { State.NetworkCheck, () => {
                // NetworkReachability has only these three values. A dialog leaves the state at
                // NetworkCheck until one of its buttons calls NextState.
                switch (Application.internetReachability) {
                case NetworkReachability.NotReachable: NoNetworkDialog(); break;
                case NetworkReachability.ReachableViaCarrierDataNetwork: MobileNetworkDialog(); break;
                case NetworkReachability.ReachableViaLocalAreaNetwork:
                    NextState(State.UpdateCheck);
                    break;
                }
            }},
            { State.UpdateCheck, () => {
                NextState(State.Chooser);
            }},
            { State.Chooser, () => {
                // -1 means no choice is stored. Otherwise any nonzero value selects VR, so 1 goes
                // to GetReady3D and 0 to GetReady2D without showing the chooser.
                int savedVrMode = PlayerPrefs.GetInt("VRMode", -1);
                if (savedVrMode != -1) {
                    Global.VrMode = savedVrMode != 0;
                    // Every path out of Chooser destroys the doorman's EventSystem before the main
                    // scene load starts.
                    GameObject.Destroy(this._objEventSystem);
                    NextState (Global.VrMode ? State.GetReady3D : State.GetReady2D);
                } else {
                    _objChooserPanel.SetActive(true);
                    // Each button logs a usage event, fixes Global.VrMode and moves to the
                    // matching get-ready state. Enter2D or Enter3D then hides the panel.
                    _btnChooseViewer.onClick.AddListener(() => {
                        ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick, ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionChooseHMD);
                        // The headset path sets Global.VrMode true, as the device path sets it false.
                        Global.VrMode = true;
                        GameObject.Destroy(_objEventSystem);
                        NextState(State.GetReady3D);
                    });
                    _btnChooseDevice.onClick.AddListener(() => {
                        ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick, ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionChooseMono);
                        Global.VrMode = false;
                        GameObject.Destroy(_objEventSystem);
                        NextState(State.GetReady2D);
                    });
                }
            }},
            { State.GetReady2D, () => {
                StartCoroutine(Enter2D());
            }},
            { State.GetReady3D, () => {
                StartCoroutine(Enter3D());
            }}
        };
    }

    /// <summary>
    /// The background starts transparent, waits 1 s, then fades to opaque over 0.5 s. After a
    /// further 0.7 s wait, NetworkCheck is queued about 1.7 s after Init.
    /// </summary>
    private IEnumerator InitialBlur() {
        _objDoormanBackground.GetComponent<CanvasRenderer>().SetAlpha(0f);
        yield return new WaitForSeconds(1);
        _objDoormanBackground.GetComponent<Image>().CrossFadeAlpha(1, 0.5f, false);
        yield return new WaitForSeconds(0.7f);
        NextState(State.NetworkCheck);
    }
    
    /// <summary>
    /// Done may run before the load completes. Update waits for both before handing over.
    /// </summary>
    private IEnumerator Enter2D() {
        _objChooserPanel.SetActive(false);
        _asyncLoadMainScene = Application.LoadLevelAdditiveAsync("Zion");
        yield return new WaitForSeconds(1);
        _objDialogPanel.SetActive(false);
        _objChooserPanel.SetActive(false);
        Done();
    }

    /// <summary>
    /// Same as Enter2D, except the get-ready panel is shown during a 2 s wait.
    /// </summary>
    private IEnumerator Enter3D() {
        _objChooserPanel.SetActive(false);
        _asyncLoadMainScene = Application.LoadLevelAdditiveAsync("Zion");
        _objGetReadyPanel.SetActive(true);
        yield return new WaitForSeconds(2);
        Done();
    }

    private void Done() {
        Global.DoormanDone = true;
    }

    // Handles state transtions and invokes the action for the new state
    private void UpdateState() {
        // Requesting the state that is already current does not rerun its action.
        if (_nextState == _currentState) {
            return;
        }

        _currentState = _nextState;
        _stateActions[_currentState].Invoke();
    }

    /// <summary>
    /// The action runs from UpdateState in a later Update, not inside this call. Two calls before
    /// that Update keep only the last target.
    /// </summary>
    private void NextState(State state) {
        _nextState = state;
    }

#endregion // STATE_MANAGEMENT

#region DIALOGS

    // Network connectivity
    void NoNetworkDialog() {
        // Settings closes the dialog, opens network settings and quits. Continue closes the dialog
        // and goes to UpdateCheck.
        Dialog("No Network Found",
            "For best experience,\nconnect to Wi-Fi.",
            "Settings", true, OpenNetworkSettings,
            "Continue", true, ContinueToUpdate);
    }

    void MobileNetworkDialog() {
        Dialog("Wi-Fi Recommended",
            "For best experience,\nconnect to Wi-Fi.",
            "Settings", true, OpenNetworkSettings,
            "Continue", true, ContinueToUpdate);
    }

    void UpdateAvailableDialog() {
        Dialog("Update Available",
            "An update is suggested to improve your Elbevan VR experience.",
            "Update", false, UpdateApp,
            "Not Now", true, () => NextState(State.Chooser));
    }

    /// <summary>
    /// With no right button, Dialog uses the wide layout. closeLeft false keeps the dialog open
    /// after the button is pressed.
    /// </summary>
    void UpdateRequiredDialog() {
        Dialog("Update Required",
            "Elbevan VR is out of date.\nAn update is required.",
            "Update Now", false, UpdateApp);
    }

    // Basic purpose of "doorman" is to keep the user off the experience until we know the app is in the proper state.
    void Dialog(string heading, string message, 
        string buttonTextLeft, bool closeLeft, Action actionLeft,
        string buttonTextRight = null, bool closeRight = false, Action actionRight = null) {

        // Clears listeners left by the previous dialog, so each button fires only this dialog's
        // action instead of stacking old ones.
        HideDialog();

        _textDialogHeading.text = heading;
        _textDialogMessage.text = message;

        // The two-button layout needs both a right label and a right action. If either is missing,
        // the wide button takes the left label and action and the right arguments are ignored.
        if (buttonTextRight != null && actionRight != null) {
            _objDialogButtonLeft.SetActive(true);
            _objDialogButtonRight.SetActive(true);
            _objDialogButtonWide.SetActive(false);

            _textDialogButtonLeft.text = buttonTextLeft;
            _textDialogButtonRight.text = buttonTextRight;
            _btnDialogButtonLeft.onClick.AddListener(() => {
                // When closeLeft is false the panel stays visible with its listeners attached, so
                // the button can be pressed again.
                if (closeLeft) {
                    HideDialog();
                }
                actionLeft();
            });
            _btnDialogButtonRight.onClick.AddListener(() => {
                if (closeRight) {
                    HideDialog();
                }
                actionRight();
            });

        } else {
            _objDialogButtonLeft.SetActive(false);
            _objDialogButtonRight.SetActive(false);
            _objDialogButtonWide.SetActive(true);

            _textDialogButtonWide.text = buttonTextLeft;
            _btnDialogButtonWide.onClick.AddListener(() => {
                if (closeLeft) {
                    HideDialog();
                }
                actionLeft();
            });
        }

        ShowDialog();
    }

    void ShowDialog() {
        _objDialogPanel.SetActive(true);
    }

    /// <summary>
    /// Removes every listener from all three dialog buttons as well as hiding the panel, which is
    /// why Awake needs the cached buttons before calling it.
    /// </summary>
    void HideDialog() {
        _btnDialogButtonLeft.onClick.RemoveAllListeners();
        _btnDialogButtonRight.onClick.RemoveAllListeners();
        _btnDialogButtonWide.onClick.RemoveAllListeners();
        _objDialogPanel.SetActive(false);
    }

    /// <summary>
    /// Logs the click tagged "wifi_prompt", sends the OpenNetworkSettings message, then quits the
    /// app.
    /// </summary>
    void OpenNetworkSettings() {
        // Open the settings page
        ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick, ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionSettings, ZionMessageFormat.UsageInfoItemID, "wifi_prompt");
        ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.OpenNetworkSettings);
        ExitApp();
    }

    void ContinueToUpdate() {
        ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick, ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionContinue, ZionMessageFormat.UsageInfoItemID, "wifi_prompt");
        NextState(State.UpdateCheck);
    }

    void UpdateApp() {
    }

    void ExitApp() {
        Application.Quit();
    }

#endregion // DIALOGS

#region UTILITIES

    /// <summary>
    /// SetActive(false) hides the object within this frame, because Destroy only takes effect at
    /// the end of the frame.
    /// </summary>
    private void Remove(GameObject obj) {
        obj.SetActive(false);
        GameObject.Destroy(obj);
    }

#endregion // UTILITIES
}
