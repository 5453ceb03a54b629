/*
 * Drives the on-screen controls for video playback: the play/pause, seek, volume, quality,
 * subtitle, close and exit buttons, their sub-panels and a play-time readout. Start sets gaze
 * timeouts, registers native handlers for volume and buffering messages, lays the row out for the
 * current input mode, records every child's starting alpha and then collapses at once. Restore
 * fades the children back to those alphas and wires the button callbacks. Collapse unwires the
 * callbacks, fades the children to zero and, after the fade time, closes the sub-panels and may
 * show the hotspot. The active and buffering flags together decide whether the play/pause and seek
 * colliders accept input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VR;

namespace Elbevan.Zion
{
    public class ZionTheaterVideoButtons : MonoBehaviour
    {
        public Collider controlsRowCollider;
        public Transform controlsTransform;

        /// <summary>
        /// Kept in step with colorAlpha: index i in both lists refers to the same Renderer, Image,
        /// Text or Slider. SaveState fills both lists, and Restore and Collapse walk only what it
        /// captured.
        /// </summary>
        private List<Component> children = new List<Component>();
        /// <summary>
        /// The alpha each child had when SaveState ran, which Restore fades back to. Sliders store
        /// 0 here as a placeholder, because they are switched on and off rather than faded and
        /// Restore never reads their entry.
        /// </summary>
        private List<float> colorAlpha = new List<float>();

        public ZionButton exitButton;
        public ZionButton closeButton;

        public ZionButton qualityTriggerButton;
        public ZionQualityRadio qualityRadio;

        public ZionButtonDualTexture playOrPause;

        public ZionVolumeSlider volumebarSlider;

        public ToggleFramerateTarget toggleFramerate;

        public VolumeTrigger volumeTrigger;
        public ZionButton seekTrigger;
        public Canvas seekCanvas;
        public ZionSeekbarSlider seekbarSlider;

        public Image miniSeekbar;
        public Text playTime;

        public PlaybackControlsHotspot hotspot;

        public ZionButton resetOrientationButton;

        public ZionButtonDualTexture subtitleToggleButton;

        /// <summary>
        /// True from the end of Restore until Collapse. OnBufferingFinish re-enables colliders only
        /// while this is true, and ResetOrientation(false) turns the row only while it is false.
        /// </summary>
        public bool active;
        /// <summary>
        /// HmdInputDidChange sets this and the next flag to true when trackToGaze is on and to
        /// false otherwise.
        /// </summary>
        public bool clickOnSeekbarSeeks = false;
        public bool clickOnVolumeBarUpdates = false;

        /// <summary>
        /// Only MuteVolume sets this. OnVolumeChanged clears it through MuteVolume(false) when
        /// native reports a volume above zero, and while it is set UpdateVolumeSlider shows a level
        /// of 0.
        /// </summary>
        private bool muted;

        /// <summary>
        /// Set between the native buffer-started and buffer-stopped messages. While it is set,
        /// OnObjectRestoreFinish keeps the play/pause and seek colliders off.
        /// </summary>
        private bool buffering;

        public ZionTheaterVideoButtons()
        {
        }

        private void OnEnable()
        {
            // Runs on every enable, so the config flag switches the controls off again each time
            // something activates them.
            if (ZionSingleton<LocalConfig>.Instance.hideVideoControllers)
            {
                gameObject.SetActive(false);
            }
        }

        // Use this for initialization
        void Start()
        {
            // This only ever turns the toggle on. ShowSecondState later decides its visibility
            // from the same device check.
            if (ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().showFramerateToggle())
            {
                toggleFramerate.gameObject.SetActive(true);
            }

            if (playOrPause != null)
            {
                playOrPause.gazeTimeoutOverride = 0.75f;
            }

            if (closeButton != null)
            {
                closeButton.gazeTimeoutOverride = 1f;
            }

            if (qualityTriggerButton != null)
            {
                qualityTriggerButton.gazeTimeoutOverride = 1f;
            }

            if (exitButton != null)
            {
                // Exit gets the longest gaze timeout (2), against 1 for close and quality and 0.75
                // for play/pause and subtitles.
                exitButton.gazeTimeoutOverride = 2;//Playback Control Enhancement
            }

            if (subtitleToggleButton != null)
            {
                subtitleToggleButton.gazeTimeoutOverride = 0.75f;
            }

            // Listen for volume changed message from native
            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnVolumeChanged, OnVolumeChanged);
            // Listen for buffering messages from native
            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnBufferStarted, OnBufferingStart);
            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnBufferStopped, OnBufferingFinish);
            // Unlike the other buttons, this one is used without a null check, so it must be
            // assigned. It is attached with += and EnableControls and DisableControls never touch
            // it, so it still collapses the row while the controls are collapsed.
            resetOrientationButton.onPointerClickCallback += ResetOrientationActivated;

            // Places the row for the current input mode before SaveState records the children.
            HmdInputDidChange();

            // SaveState has to run before the first Collapse so that it records the authored
            // alphas and not faded zeros. Collapse(0f, false) then hides the row at once and
            // leaves the gaze reticle as it is.
            SaveState();
            Collapse(0f, false);
        }

        public void HmdInputDidChange()
        {
            Logger.DebugLog("VideoUI HmdInputDidChange. trackToGaze " + ZionSingleton<ZionTheaterManager>.Instance.trackToGaze);
            // In gaze tracking mode the row is tilted 9.8 degrees about x and moved to local z =
            // -5. Otherwise it is tilted -90 + 131.35 = 41.35 degrees and placed at the local
            // origin.
            if (ZionSingleton<ZionTheaterManager>.Instance.trackToGaze == true)
            {
                clickOnSeekbarSeeks = true;
                clickOnVolumeBarUpdates = true;
                controlsTransform.localEulerAngles = new Vector3(9.8f, 0f, 0f);
                controlsTransform.localPosition = new Vector3(0, 0, -5f);
            }
            else
            {
                //  When the user accidentally touches the track pad, they end up dragging the volume bar (the defualt for touch devices)
                //  so we need to have the user click on the volume bar when it is visible. They can still drag it to change the volume
                clickOnSeekbarSeeks = false;
                clickOnVolumeBarUpdates = false;
                controlsTransform.localEulerAngles = new Vector3(-90f + 131.35f, 0f, 0f);
                controlsTransform.localPosition = Vector3.zero;
            }

            //when the volume / seekbar / quality is open then we don't want to allow panning the screen.
            //this prevents scrolling the entire scene back and forth when interacting with the volume.
            //snapping 'true' cases a crash on Android TV
            if ((seekbarSlider.isActiveAndEnabled || volumebarSlider.isActiveAndEnabled || qualityRadio.isActiveAndEnabled)
                && !ZionSingleton<ZionController>.Instance.vrmode)
            {
                ZionSingleton<ZionController>.Instance.touchInputModule.disablePan = true;
            }
            else
            {
                ZionSingleton<ZionController>.Instance.touchInputModule.disablePan = false;
            }
        }

        // Update is called once per frame
        void Update()
        {
            // A Unity object test, so a destroyed Text counts as absent. miniSeekbar is used
            // without its own check, so it must be assigned whenever playTime is.
            if (playTime)
            {
                float currentTime = 0f, totalTime = 0f;
                ZionMedia.JMGetVideoTime(ref currentTime, ref totalTime);

                TimeSpan timeSpan_current = TimeSpan.FromSeconds(currentTime);
                TimeSpan timeSpan_total = TimeSpan.FromSeconds(totalTime);

                // If formatting fails, the readout falls back to zeros and does not throw out of
                // Update.
                try
                {
                    // Whole minutes count the hours in too. For example, 3725 s (1:02:05) shows as
                    // "62:05".
                    playTime.text = String.Format("{0:D2}:{1:D2}/{2:D2}:{3:D2}", (int)timeSpan_current.TotalMinutes,
                        timeSpan_current.Seconds, (int)timeSpan_total.TotalMinutes, timeSpan_total.Seconds);
                }
                catch (Exception)
                {
                    playTime.text = "00:00/00:00";
                }

                // The fill is the fraction played. For example, 30 s of 120 s gives 0.25; before the
                // length is known it is 0.
                miniSeekbar.fillAmount = totalTime > 0f ? currentTime / totalTime : 0f;
            }

            bool shouldShowViewport = ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().ShouldShowHmdVideoViewOnScreen;

            // Every frame, the device view is forced off whenever the current device says it
            // should not mirror the headset view. This code never turns it on.
            if (VRSettings.showDeviceView && !shouldShowViewport)
            {
                VRSettings.showDeviceView = false;
            }
        }

        private void LateUpdate()
        {
            // On devices without stereo, other than Android TV, the row is turned to face the user
            // every frame, whether or not it is active, because the true argument bypasses the
            // active check.
            if (!ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().IsStereoEnabled() &&
                ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().getDeviceType() != ZionDeviceType.AndroidTV)
            {
                ResetOrientation(true);
            }
        }

        public void SeekCompleted()
        {
        }

        /// <summary>
        /// Passes the properties through to the seek bar and does nothing when there is none.
        /// </summary>
        public void SetVideoProperty(Dictionary<string, object> jsonDict)
        {
            if (seekbarSlider != null)
            {
                seekbarSlider.SetVideoProperty(jsonDict);
            }
        }

        private void SaveState()
        {
            // Both lists are cleared first, so calling this again replaces the snapshot instead of
            // adding duplicates.
            children.Clear();
            colorAlpha.Clear();

            // The true argument includes inactive children, and the search includes this object
            // itself. The checks run in order, Renderer, then Image, then Text, then Slider, so a
            // child that has more than one of these is recorded only under the first match.
            // Renderers on ArcLayout objects and on the root are skipped for the Renderer branch.
            foreach (Transform child in gameObject.GetComponentsInChildren<Transform>(true))
            {
                if ((child.GetComponent<Renderer>() != null) && (child.GetComponent<ArcLayout>() == null) && (child != transform))
                {
                    children.Add(child.GetComponent<Renderer>());
                    colorAlpha.Add(child.GetComponent<Renderer>().material.color.a);
                }
                else if (child.GetComponent<Image>() != null)
                {
                    children.Add(child.GetComponent<Image>());
                    colorAlpha.Add(child.GetComponent<Image>().color.a);
                }
                else if (child.GetComponent<Text>() != null)
                {
                    children.Add(child.GetComponent<Text>());
                    colorAlpha.Add(child.GetComponent<Text>().color.a);
                }
                else if (child.GetComponent<Slider>() != null)
                {
                    children.Add(child.GetComponent<Slider>());
                    colorAlpha.Add(0);
                }
            }
        }

        private void EnableControls()
        {
            if (closeButton != null)
            {
                // The handlers are assigned with = rather than added with +=, so repeated calls
                // never stack duplicates. DisableControls clears the same fields to null.
                closeButton.onPointerClickCallback = OnCloseButtonClicked;
            }

            if (exitButton != null)
            {
                exitButton.onPointerClickCallback = OnExitButtonClicked;
            }

            if (playOrPause != null)
            {
                playOrPause.onStatusChanged = OnPlayOrPauseChanged;
            }

            if (volumeTrigger != null)
            {
                volumeTrigger.onPointerClickCallback = OnVolumeTriggerButtonClicked;
            }

            if (seekTrigger != null)
            {
                seekTrigger.onPointerClickCallback = OnSeekTriggerButtonClicked;
            }

            if (qualityTriggerButton != null)
            {
                qualityTriggerButton.onPointerClickCallback = OnQualityTriggerButtonClicked;
            }
            else
            {
                Logger.DebugLog("EnableControls ::quality trigger is null");
            }

            if (subtitleToggleButton != null)
            {
                subtitleToggleButton.onStatusChanged = OnSubtitleToggleButtonClicked;
            }
        }

        private void DisableControls()
        {
            if (closeButton != null)
            {
                closeButton.onPointerClickCallback = null;
            }

            if (exitButton != null)
            {
                exitButton.onPointerClickCallback = null;
            }

            if (playOrPause != null)
            {
                playOrPause.onStatusChanged = null;
            }

            if (volumeTrigger != null)
            {
                volumeTrigger.onPointerClickCallback = null;
            }

            if (seekTrigger != null)
            {
                seekTrigger.onPointerClickCallback = null;
            }

            if (qualityTriggerButton != null)
            {
                qualityTriggerButton.onPointerClickCallback = null;
            }

            if (subtitleToggleButton != null)
            {
                subtitleToggleButton.onStatusChanged = null;
            }
        }

        /// <summary>
        /// The value is read with a NaN default, and NaN &gt; 0 is false, so a missing or
        /// unreadable value never unmutes. The slider is refreshed whether or not the key is
        /// present.
        /// </summary>
        private void OnVolumeChanged(string messageType, Dictionary<string, object> jsonDict)
        {
            if (jsonDict.ContainsKey(ZionMessageFormat.OnVolumeChanged))
            {
                Logger.DebugLog("ZionTheaterVideoButtons OnBufferingStart volume: " + jsonDict[ZionMessageFormat.OnVolumeChanged]);
                var newVolume = jsonDict.GetFloat(ZionMessageFormat.OnVolumeChanged, float.NaN);
                if (newVolume > 0f && muted)
                {
                    MuteVolume(false);
                }
            }
            UpdateVolumeSlider();
        }

        private void OnQualityChanged(string messageType, Dictionary<string, object> jsonDict)
        {
            if (jsonDict.ContainsKey(ZionMessageFormat.OnVolumeChanged))
            {
                Logger.DebugLog("ZionTheaterVideoButtons OnBufferingStart quality: " + jsonDict[ZionMessageFormat.OnVolumeChanged]);
                var newVolume = float.Parse(jsonDict[ZionMessageFormat.OnVolumeChanged].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                if (newVolume > 0 && muted)
                {
                    MuteVolume(false);
                }
            }
            UpdateVolumeSlider();
        }

        private void OnBufferingStart(string messageType, Dictionary<string, object> jsonDict)
        {
            Logger.DebugLog("ZionTheaterVideoButtons OnBufferingStart");
            // The colliders go off at once, whether or not the row is active. Both buttons must
            // carry a Collider.
            buffering = true;
            if (playOrPause != null)
            {
                playOrPause.GetComponent<Collider>().enabled = false;
            }
            if (seekTrigger != null)
            {
                seekTrigger.GetComponent<Collider>().enabled = false;
            }
        }

        private void OnBufferingFinish(string messageType, Dictionary<string, object> jsonDict)
        {
            Logger.DebugLog("ZionTheaterVideoButtons OnBufferingFinish");
            buffering = false;
            // While the row is collapsed, the colliders stay off here. Restore switches them back
            // on later through OnObjectRestoreFinish, which itself honours the buffering flag.
            if (active)
            {
                if (playOrPause != null)
                {
                    playOrPause.GetComponent<Collider>().enabled = true;
                }
                if (seekTrigger != null)
                {
                    seekTrigger.GetComponent<Collider>().enabled = true;
                }
            }
        }

        private void OnSeekTriggerButtonClicked(ZionButton button)
        {
            if (seekbarSlider != null)
            {
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick, ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionPlaybackUIActivateSeek);
                // The order matters: ShowSecondState hides every sub-panel, including the seek
                // bar, so the seek bar has to be shown after it. The volume and quality triggers
                // follow the same pattern.
                ShowSecondState(true);
                seekbarSlider.Show(true);
            }
        }

        private void OnVolumeTriggerButtonClicked(ZionButton button)
        {
            if (volumebarSlider != null)
            {
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick, ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionPlaybackUIActivateVolume);
                ShowSecondState(true);
                volumebarSlider.Show(true);
            }
        }

        private void OnSubtitleToggleButtonClicked(ZionButtonDual.Status status)
        {
            ZionSingleton<ZionTheaterManager>.Instance.ToggleSubtitles();
        }

        private void OnQualityTriggerButtonClicked(ZionButton button)
        {
            Logger.DebugLog("Quality trigger clicked");
            if (qualityRadio != null)
            {
                ShowSecondState(true);
                qualityRadio.Show(true);
            }
        }

        private void OnCloseButtonClicked(ZionButton button)
        {
            Collapse();
        }

        private void OnExitButtonClicked(ZionButton zionButton)
        {
            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick, ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionPlaybackUIExit);
            ZionSingleton<ZionTheaterManager>.Instance.UserWantsToExitTheater();
        }

        private void OnPlayOrPauseChanged(ZionButtonDual.Status status)
        {
            ZionSingleton<ZionTheaterManager>.Instance.TogglePlay();
        }

        /// <summary>
        /// Sends only the mute or unmute message to native and records the state. Muting also opens
        /// the mute dialog, and the slider is not refreshed here.
        /// </summary>
        public void MuteVolume(bool mute)
        {
            if (mute)
            {
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.Mute);
                ZionSingleton<ZionStatusManager>.Instance.ShowMutePlaybackDialog();

                muted = true;
            }
            else
            {
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.Unmute);
                muted = false;
            }
        }

        /// <summary>
        /// A negative current acts as a sentinel meaning "ask native for the level". Any value of 0
        /// or more is used as given. For example, UpdateVolumeSlider(0.4f) shows 0.4 without
        /// querying native. While muted, both the icon and the slider show 0 whatever is passed.
        /// volumeTrigger is used without a check, so it must be assigned along with
        /// volumebarSlider.
        /// </summary>
        public void UpdateVolumeSlider(float current = -1)
        {
            if (volumebarSlider != null)
            {
                if (muted)
                {
                    volumeTrigger.UpdateIcon(0);
                    volumebarSlider.UpdateVolume(0);
                }
                else
                {
                    var audioLevel = 0f;
                    if (current < 0)
                    {
                        ZionMedia.JMGetAudioLevel(ref audioLevel);
                    }
                    else
                    {
                        //use optional precached value if it was provided
                        audioLevel = current;
                    }
                    Logger.DebugLog("Current volume level: " + audioLevel);
                    volumebarSlider.UpdateVolume(audioLevel);
                    volumeTrigger.UpdateIcon(audioLevel);
                }
            }
        }

        /// <summary>
        /// With show true, the main row's buttons are hidden and the close button stays visible.
        /// With show false, they are shown again. In both cases all three sub-panels are closed, so
        /// a caller that wants one of them open must show it afterwards.
        /// </summary>
        private void ShowSecondState(bool show, GameObject secondState = null)
        {
            if (playOrPause != null)
            {
                playOrPause.gameObject.SetActive(!show);
            }

            if (seekTrigger != null)
            {
                seekTrigger.gameObject.SetActive(!show);
            }

            if (volumeTrigger != null)
            {
                volumeTrigger.gameObject.SetActive(!show);
            }

            if (qualityTriggerButton != null)
            {
                qualityTriggerButton.gameObject.SetActive(!show);
            }

            if (exitButton != null)
            {
                exitButton.gameObject.SetActive(!show);
            }

            if (closeButton != null)
            {
                closeButton.gameObject.SetActive(true);
            }

            if (volumebarSlider != null)
            {
                volumebarSlider.Show(false);
            }
            if (qualityRadio != null)
            {
                qualityRadio.Show(false);
            }

            if (toggleFramerate != null)
            {
                bool deviceShowsFramerateToggle = ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().showFramerateToggle();
                // The framerate toggle comes back only in the main state, and only if the device
                // supports it.
                toggleFramerate.gameObject.SetActive(!show && deviceShowsFramerateToggle);
            }

            if (seekbarSlider != null)
            {
                seekbarSlider.Show(false);
            }

            if (secondState != null)
            {
                secondState.SetActive(show);
            }

            if (subtitleToggleButton != null)
            {
                // The subtitle button appears only in the main state and only when the current
                // video has subtitles.
                var active = !show && ZionSingleton<ZionTheaterManager>.Instance.HasSubtitles;
                subtitleToggleButton.gameObject.SetActive(active);
            }
        }

        private void ResetOrientation(bool resetNowWhetherActiveOrNot)
        {
            // With false, the row turns only while it is collapsed, so restoring a row that is
            // already visible does not make it jump. With true, it turns regardless.
            if (!active || resetNowWhetherActiveOrNot)
            {
                if (ZionSingleton<ZionTheaterManager>.Instance.trackToGaze)
                {
                    transform.rotation = ZionSingleton<ZionGaze>.Instance.GetUIOrientationNearGaze();
                }
                else
                {
                    // Only the reticle's yaw is kept, with pitch and roll set to zero. For
                    // example, a reticle at (20, 135, 0) places the row at (0, 135, 0).
                    transform.eulerAngles = new Vector3(0, ZionSingleton<ZionGaze>.Instance.gazeReticle.transform.eulerAngles.y, 0);
                }
            }
        }

        public void Restore(float time = 0.5f)
        {
            if (hotspot != null)
            {
                hotspot.Show(false);
            }

            ZionSingleton<ZionGaze>.Instance.Show(true);

            // This has to run before active is set to true below, otherwise
            // ResetOrientation(false) would skip turning the row.
            ResetOrientation(false);
            ShowSecondState(false);

            UpdateUI();

            EnableControls();
            ZionSingleton<ZionUpdateUI>.Instance.UpdatePixelsPerUnit(transform);
            active = true;

            controlsRowCollider.enabled = true;

            for (int i = 0; i < children.Count; i++)
            {
                if (children[i].GetComponent<Renderer>() != null)
                {
                    Renderer childRenderer = (Renderer)children[i];
                    // The renderer is switched on first, because Collapse may have disabled it.
                    childRenderer.enabled = true;
                    // Stops any fade still running from Collapse on this material, so the two
                    // tweens do not fight.
                    DOTween.Kill(childRenderer.material);

                    // With gaze-timeout selection on, the collider comes back only once the fade
                    // ends, so a half-faded button cannot be selected by dwelling on it. Otherwise
                    // it comes back at once.
                    if (ZionSingleton<ZionController>.Instance.IsGazeTimeoutSelectionActive())
                    {
                        childRenderer.material.DOFade(colorAlpha[i], time).OnComplete(() => OnObjectRestoreFinish(childRenderer.gameObject)).OnKill(() => { });
                    }
                    else
                    {
                        childRenderer.material.DOFade(colorAlpha[i], time).OnKill(() => { });
                        OnObjectRestoreFinish(childRenderer.gameObject);
                    }
                }
                else if (children[i].GetComponent<Image>() != null)
                {
                    Image childImage = (Image)children[i];
                    DOTween.Kill(childImage);
                    childImage.DOFade(colorAlpha[i], time).OnKill(() => { });
                }
                else if (children[i].GetComponent<Text>() != null)
                {
                    Text childText = (Text)children[i];
                    DOTween.Kill(childText);
                    childText.DOFade(colorAlpha[i], time).OnKill(() => { });
                }
                else if (children[i].GetComponent<Slider>() != null)
                {
                    Slider childSlider = (Slider)children[i];
                    {
                        // Sliders are switched back on and their colliders restored at once, with
                        // no fade.
                        childSlider.enabled = true;
                        OnObjectRestoreFinish(childSlider.gameObject);
                    }
                }
            }

            StartCoroutine(OnRestoreFinish(time));
        }

        private void OnObjectRestoreFinish(GameObject childObject)
        {
            if (childObject.GetComponent<Collider>() != null)
            {
                // Every restored collider is switched on first. Play/pause and seek are then
                // switched off again while buffering, which keeps them in line with
                // OnBufferingStart.
                childObject.GetComponent<Collider>().enabled = true;
                if (buffering)
                {
                    if ((playOrPause != null && childObject == playOrPause.gameObject) || (seekTrigger != null && childObject == seekTrigger.gameObject))
                    {
                        childObject.GetComponent<Collider>().enabled = false;
                    }
                }
            }
        }

        private IEnumerator OnRestoreFinish(float time)
        {
            yield return new WaitForSeconds(time);
        }

        public void Collapse(float time = 1f, bool hideGaze = true)
        {
            if (hideGaze)
            {
                // The reticle is hidden when gaze-timeout selection is off, or when the playback
                // hotspot is not currently gazed at.
                if (!ZionSingleton<ZionController>.Instance.IsGazeTimeoutSelectionActive() || (hotspot != null && hotspot.playbackHotspot != null && !hotspot.playbackHotspot.isGazeOn))
                {
                    ZionSingleton<ZionGaze>.Instance.Show(false);
                }
            }

            // The callbacks are removed and active cleared before any fading starts, so clicks
            // during the fade have no effect.
            DisableControls();
            active = false;

            // if the hotspot hasn't been set, there is no tap dot and we should not animate the controls and should instead hide them
            if (hotspot != null)
            {
                controlsRowCollider.enabled = false;

                for (int i = 0; i < children.Count; i++)
                {
                    //disable any children colliders
                    if (children[i].GetComponent<Collider>() != null)
                    {
                        children[i].GetComponent<Collider>().enabled = false;
                    }

                    //animate renderers
                    if (children[i].GetComponent<Renderer>() != null)
                    {
                        Renderer childRenderer = (Renderer)children[i];

                        // Only children that are active in the hierarchy are faded. Hidden ones
                        // keep their alpha, which is what Restore fades back from.
                        if (childRenderer.gameObject.activeInHierarchy)
                        {
                            DOTween.Kill(childRenderer.GetComponent<Renderer>().material);
                            // With gaze-timeout selection on, the renderer is disabled once the
                            // fade ends. Otherwise it is disabled at once, so the fade itself is
                            // not seen.
                            if (ZionSingleton<ZionController>.Instance.IsGazeTimeoutSelectionActive())
                            {
                                childRenderer.material.DOFade(0.0f, time).OnComplete(() => OnObjectCollapseFinish(childRenderer.gameObject)).OnKill(() => { });
                            }
                            else
                            {
                                childRenderer.material.DOFade(0.0f, time).OnKill(() => { });
                                OnObjectCollapseFinish(childRenderer.gameObject);
                            }
                        }
                    }
                    else if (children[i].GetComponent<Image>() != null)
                    {
                        Image childImage = (Image)children[i];
                        if (childImage.gameObject.activeInHierarchy)
                        {
                            DOTween.Kill(childImage);
                            childImage.DOFade(0.0f, time).OnKill(() => { });
                        }
                    }

                    //animate text
                    else if (children[i].GetComponent<Text>() != null)
                    {
                        Text childText = (Text)children[i];
                        if (childText.gameObject.activeInHierarchy)
                        {
                            DOTween.Kill(childText);
                            childText.DOFade(0.0f, time).OnKill(() => { });
                        }
                    }

                    else if (children[i].GetComponent<Slider>() != null)
                    {
                        Slider childSlider = (Slider)children[i];
                        if (childSlider.gameObject.activeInHierarchy)
                        {
                            // Sliders are disabled rather than faded, because they have no alpha
                            // recorded.
                            childSlider.enabled = false;
                        }
                    }
                }


            }
            if(gameObject.activeInHierarchy) //if this is false, we are about to be deactivated, and we cannot run a coroutine on a deactivated object.
                StartCoroutine(OnCollapseFinish(time));

            // Panning is switched back on unconditionally, because Collapse closes every
            // sub-panel.
            ZionSingleton<ZionController>.Instance.touchInputModule.disablePan = false;
        }

        private void ResetOrientationActivated(ZionButton button)
        {
            // Collapsing clears active, so the next Restore turns the row to face the user again
            // through ResetOrientation(false).
            Collapse();
        }

        private void OnObjectCollapseFinish(GameObject childObject)
        {
            // Assumes the object still has the Renderer that SaveState recorded.
            childObject.GetComponent<Renderer>().enabled = false;
        }

        private IEnumerator OnCollapseFinish(float time)
        {
            // Waits for the fade time before closing the sub-panels, so they fade out with the
            // rest of the row instead of vanishing first.
            yield return new WaitForSeconds(time);

            if (volumebarSlider != null)
            {
                volumebarSlider.Show(false);
            }
            if (seekbarSlider != null)
            {
                seekbarSlider.Show(false);
            }
            if (qualityRadio != null)
            {
                qualityRadio.Show(false);
            }

            // The hotspot comes back only while the video is playing and the hotspot is set to
            // follow the gaze.
            if (hotspot != null && ZionSingleton<ZionTheaterManager>.Instance.IsPlaying() && ZionSingleton<ZionTheaterManager>.Instance.trackHotspotToGaze)
            {
                Logger.DebugLog("OnCollapseFinish trackHotspotToGaze set hotSpot active TRUE");
                hotspot.Show(true);
            }
        }


        public void UpdateUI()
        {
            if (playOrPause != null)
            {
                // Paused maps to Normal and playing to Pressed.
                playOrPause.status = ZionSingleton<ZionTheaterManager>.Instance.IsPaused() ? ZionButtonDual.Status.Normal : ZionButtonDual.Status.Pressed;
                Logger.DebugLog("TheaterVideoButtons.UpdateUI: is paused? " + ZionSingleton<ZionTheaterManager>.Instance.IsPaused() + ", playOrPause.status: " + playOrPause.status);
            }

            if (subtitleToggleButton != null)
            {
                // Pressed means subtitles are on.
                subtitleToggleButton.status = ZionSingleton<ZionTheaterManager>.Instance.IsSubtitleButtonEnabled ? ZionButtonDual.Status.Pressed : ZionButtonDual.Status.Normal;
            }

            UpdateVolumeSlider();
        }
    }
}
