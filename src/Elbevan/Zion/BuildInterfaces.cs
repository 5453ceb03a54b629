/*
 * Declares the shared enums, delegates and interfaces that the rest of the program builds on, and
 * holds no executable logic. The enums name builds, displays, devices, OS targets, quality
 * presets, swipe directions, input keys and string identifiers. The interfaces set contracts for
 * device configuration, playlists, subtitles, widgets and dictionary- or spawner-driven setup.
 * Several of their methods return IEnumerator, so they can run as Unity coroutines across frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Elbevan.Zion {
    public enum BuildLevel {
        Development,
        Staging,
        Production
    }

    public enum DisplayType {
        Unknown,
        LCD,
        OLED,
        Glyph
    }

    /// <summary>
    /// Members take implicit values in order, Default 0 through WMR 17, so inserting a member
    /// anywhere but the end shifts the integer value of every later member.
    /// </summary>
    public enum ZionDeviceType {
        Default,
        Oculus,
        GearVR,
        Cardboard,
        VROne,
        SteamVR,
        OSVR, //Open Source Virtual Reality
        Glyph,
        LG,
        AndroidTV,
        PSVR,
        GoogleVR,
        LeEco,
        Alcatel,
        Huawei,
        DayDream,
        Xiaomi,
        WMR,
    };

    public enum ZionQualitySettings {
        Windows,
        PSVR,
        OSX,
        iOSCardboard,
        AndroidGearVR,
        AndroidCardboard,
        AndroidDayDream,
        AndroidHuawei,
        AndroidLeEco,
        AndroidXiaomi,
        AndroidAlcatelAllInOne,
        AndroidTV
    };

    public enum SwipeDirection {
        Up,
        Right,
        Down,
        Left
    }

    public enum ZionOSType {
        Windows,
        OSX,
        Android,
        iOS,
        Playstation
    }

    /// <summary>
    /// Blank lines only group the keys visually; numbering continues across them, so ToggleVRMode
    /// is 11, TestFetchFailedKey 12 and MenuKey 30.
    /// </summary>
    public enum ZionKey {
        EyeSwappingKey,
        BackKey,
        RecenterKey,
        EnableStereoOnZionDeviceKey,
        DisableStereoOnZionDeviceKey,
        KeyboardSelectorKey,
        ToggleFpsKey,
        ToggleDebugInformationKey,
        ToggleMouseRotationKey,
        ToggleRandomLookKey,
        SkipToEndKey,
        ToggleVRMode,

        TestFetchFailedKey,
        TestBufferStartKey,
        TestBufferEndKey,
        TestNetworkFailedKey,
        TestSoundKey,
        TestNoConnectionDialog,
        TestSlowConnectionDialog,
        TestDialog,
        TestTransition,
        RollerMenuNext,
        RollerMenuPrev,
        RollerMenuToggleFocus,
        ModalDialogOk,
        ModalDialogCancel,
        TheaterTogglePlay,

        LobbyRefresh,
        TestUnfadeWidget,
        TestFadeWidget,

        MenuKey
    };

    /// <summary>
    /// Passing the maximum alongside the new value lets a handler derive a fraction itself, e.g. 30
    /// of 120 gives 0.25.
    /// </summary>
    public delegate void OnValueChanged(float newValue, float maximalValue);


    /// <summary>
    /// Values are explicit and form two consecutive runs, 0x3dc to 0x3e8 and 0x7b7 to 0x7d2, with
    /// none as 0. A member added without a value takes the previous value plus one, so one inserted
    /// after doorman_policy_text would become 0x3e9.
    /// </summary>
    public enum ZionStrings {
        none = 0,
        doorman_get_ready_title = 0x3dc,
        doorman_get_ready_headphones = 0x3dd,
        doorman_get_ready_viewer = 0x3de,
        doorman_no_network_found = 0x3df,
        doorman_connect_wifi = 0x3e0,
        doorman_settings = 0x3e1,
        doorman_continue = 0x3e2,
        doorman_wifi_recommended = 0x3e3,
        doorman_chooser_title = 0x3e4,
        doorman_choose_viewer = 0x3e5,
        doorman_choose_device = 0x3e6,
        doorman_policy_title = 0x3e7,
        doorman_policy_text = 0x3e8,
        exit_application = 0x7b7,
        internet_is_slow = 0x7b8,
        network_noconnection = 0x7b9,
        network_fetchfailed = 0x7ba,
        network_videotimeout = 0x7bb,
        network_lobbytimeout = 0x7bc,
        playback_pause = 0x7bd,
        playback_mute = 0x7be,
        playback_resuming = 0x7bf,
        playback_buffering = 0x7c0,
        playback_loading = 0x7c1,
        playback_sorry_video_cannot_be_played_right_now = 0x7c2,
        network_wifi_not_available = 0x7c3,
        playback_disk_full = 0x7c4,
        network_home_lobby_timeout = 0x7c5,
        lobby_parse_err = 0x7c6,
        playback_error = 0x7c7,
        network_home_lobby_failed = 0x7c8,
        exit_playback = 0x7c9,
        reset_view = 0x7ca,
        privacy_policy_header = 0x7cb,
        privacy_policy_body = 0x7cc,
        privacy_policy_accept = 0x7cd,
        privacy_policy_cancel = 0x7ce,
        request_permission_title = 0x7cf,
        request_permission_text = 0x7d0,
        request_permission_button = 0x7d1,
        startup_test_failed = 0x7d2
    }


    /// <summary>
    /// BuildInitialize receives the device and OS type, and the other members return UI flags, a
    /// status offset and a quality choice as plain values.
    /// </summary>
    public interface IDeviceConfiguration {
        void BuildInitialize(ZionDeviceType deviceType, ZionOSType osType);
        ZionDeviceType getDeviceType();
        bool showLoading();
        bool showDebugButton();
        bool showReportDiagnostics();
        bool showFramerateToggle();
        Vector3 GetStatusLocalOffset();
        void SetRenderQualityForVideo(bool start);
        int GetPreferredQualitySetting();
        void OnConfigReceive();
        bool Show2DButtons();
    }

    public interface IPlaylist {
        /// <summary>
        /// Returns an IEnumerator, so applying a playlist can be spread over frames as a coroutine;
        /// the lobby URL, markup version and style dictionary travel with the playlist object.
        /// </summary>
        IEnumerator ApplyPlaylistObject(RenderableObject.Playlist pl, string lobbyUrl, MarkupVersion markupVersion, Dictionary<string, object> worldStyle);
    }

    /// <summary>
    /// Both methods report through callbacks rather than return values: Parse signals completion
    /// with SubtitleReady, and GetNextSubtitleText delivers text for a playback time in
    /// milliseconds through OnSubtitle.
    /// </summary>
    public interface ISubtitleProvider {
        void Parse(Uri uri, SubtitleReady parserCallback);
        void GetNextSubtitleText(int timeMS, OnSubtitle subtitleCallback);
    }

    public delegate void SubtitleReady(Uri uri, bool success);
    public delegate void OnSubtitle(int timeMS, string text);

    public interface IWidgetElement {
        /// <summary>
        /// Setup data arrives as an untyped params object array, so each implementer must know the
        /// count, order and types of the values its caller passes.
        /// </summary>
        IEnumerator SetupWidgetElement(string layoutName, MarkupVersion markupVersion, Dictionary<string, object> styleDict, params object[] data);
        void ClearWidget();
        void Fade(float val);
    }

    public interface IWidgetGroupItem {
        void SetWidgetGroup(WidgetGroup group);
        void OnWidgetFocus();
        void OnWidgetUnfocus();
        void WidgetTranslate(Vector3 target);
        void WidgetCollider(bool enabled);
    }

    public interface IWidgetLayout {
        void Setup(params object[] data);
        void UpdateLayout();
        void Clear();
    }

    public interface IWidgetSubLayout {
        void Setup(params object[] data);
        void ClearLayout();
    }

    /// <summary>
    /// Setup comes from a string-keyed dictionary of object values, so implementers look up keys
    /// and cast values themselves.
    /// </summary>
    public interface ConfigurableObject {
        void JSONSetup(Dictionary<string, object> dict);
    }

    // used to make any class spawnable via RenderableObjectSpawner
    public interface RenderableObjectReceiver {
        void OnRenderableObjectReady(RenderableObject.RenderableObject obj);
    }
}
