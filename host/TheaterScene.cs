// The theater part of the Zion scene: ZionTheaterManager with the video sphere (also the lobby's
// background), the playback controls, the loading page, the finished page, subtitles, the playback
// hotspot, the Atmos logo and the reset-orientation target. Every control carries a collider on the
// UI layer where it is seen: the viewer stands at the origin looking along +z; the controls row sits
// 8 m out along the controls' tilt (41 degrees down with gaze selection, about 25 down in 2D).
using Elbevan.Zion;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static Material TheaterMaterial() => new Material(Shader.Find("Unlit/Transparent")) { mainTexture = new Texture2D(4, 4) };

    /// <summary>A flat piece with a renderer (and a collider on the UI layer when asked), at a local position.</summary>
    static GameObject TheaterQuad(string name, Transform parent, float x, float y, float z, float w, float h, bool collider = true)
    {
        var g = Go(name, parent, typeof(MeshFilter), typeof(MeshRenderer)).At(x, y, z);
        g.layer = UILayer;
        g.GetComponent<MeshRenderer>().sharedMaterial = TheaterMaterial();
        if (collider) g.AddComponent<BoxCollider>().size = new Vector3(w, h, 0.05f);
        return g;
    }

    static T TheaterButton<T>(string name, Transform parent, string label, float x, float y, float z = 0f, float w = 0.6f, float h = 0.4f) where T : ZionButton
    {
        var b = ZButton<T>(name, parent, label, w, h);
        b.gameObject.At(x, y, z);
        b.GetComponent<MeshRenderer>().sharedMaterial = TheaterMaterial();
        return b;
    }

    static Text TheaterText(string name, Transform parent, float x, float y)
    {
        var t = UIText(name, parent);
        t.gameObject.At(x, y, -0.02f);
        return t;
    }

    /// <summary>A bar of unit local width (scaled to its length): a Slider whose fillRect is its fill Image.</summary>
    static Slider TheaterSlider(GameObject g, float length, out Image fill)
    {
        g.layer = UILayer;
        g.transform.localScale = new Vector3(length, 1f, 1f);
        g.AddComponent<BoxCollider>().size = new Vector3(1f, 0.3f, 0.05f);
        var slider = g.AddComponent<Slider>();
        fill = UIImage("Fill", g.transform);
        fill.rectTransform.sizeDelta = new Vector2(1f, 0.1f);
        slider.fillRect = fill.rectTransform;
        return slider;
    }

    static partial void BuildTheater(GameObject zionRoot)
    {
        var rt = zionRoot.transform;
        var sphere = Go("VideoSphere", rt, typeof(MeshFilter), typeof(MeshRenderer), typeof(ZionRenderSurface)).AddComponent<ZionVideoSphere>();

        var tm = Add<ZionTheaterManager>("Theater", rt);
        var tt = tm.transform;
        tm.render = sphere;
        Go("ZionSubtitleProvider", tt, typeof(ZionSubtitleProvider));
        Go("ZionHotSpotManager", tt, typeof(ZionHotSpotManager));

        // ---- playback controls ----
        var ui = Add<ZionTheaterVideoButtons>("VideoControls", tt);
        tm.videoUI = ui;
        ui.controlsTransform = Go("Controls", ui.transform).transform;
        var row = UICanvas("Row", ui.controlsTransform).transform;
        row.localPosition = new Vector3(0, 0, 8f);
        var rowBack = TheaterQuad("RowBackground", row, 0, 0.1f, 0.1f, 6.6f, 1.6f);
        ui.controlsRowCollider = rowBack.GetComponent<Collider>();

        ui.exitButton = TheaterButton<ZionButton>("ExitButton", row, "Exit", -2.8f, 0);
        ui.resetOrientationButton = TheaterButton<ZionButton>("RecenterButton", row, "Recenter", -2f, 0);
        ui.resetOrientationButton.gameObject.AddComponent<ResetOrientationTarget>();
        ui.playOrPause = TheaterButton<ZionButtonDualTexture>("PlayPauseButton", row, "PlayPause", -1.2f, 0);
        ui.playOrPause.normalTexture = new Texture2D(4, 4) { name = "play" };
        ui.playOrPause.pressedTexture = new Texture2D(4, 4) { name = "pause" };
        ui.seekTrigger = TheaterButton<ZionButton>("SeekButton", row, "Seek", -0.4f, 0);
        ui.volumeTrigger = TheaterButton<VolumeTrigger>("VolumeButton", row, "Volume", 0.4f, 0);
        ui.volumeTrigger.icon = UIImage("Icon", ui.volumeTrigger.transform);
        ui.volumeTrigger.dolby = UIImage("Dolby", ui.volumeTrigger.transform);
        ui.subtitleToggleButton = TheaterButton<ZionButtonDualTexture>("SubtitlesButton", row, "Subtitles", 1.2f, 0);
        ui.subtitleToggleButton.normalTexture = new Texture2D(4, 4) { name = "subtitles-off" };
        ui.subtitleToggleButton.pressedTexture = new Texture2D(4, 4) { name = "subtitles-on" };
        ui.qualityTriggerButton = TheaterButton<ZionButton>("QualityButton", row, "Quality", 2f, 0);
        ui.closeButton = TheaterButton<ZionButton>("CloseButton", row, "Close", 2.8f, 0);
        ui.toggleFramerate = TheaterButton<ZionButton>("FramerateButton", row, "Framerate", 0, -0.7f).gameObject.AddComponent<ToggleFramerateTarget>();
        ui.toggleFramerate.gameObject.SetActive(false);
        ui.playTime = TheaterText("PlayTime", row, -1f, 0.6f);
        ui.miniSeekbar = UIImage("MiniSeekbar", row);
        ui.miniSeekbar.gameObject.At(0.8f, 0.6f, -0.02f);

        // Seek: hovering the bar moves the thumbnail (a preview from the atlas) over that point;
        // clicking the thumbnail seeks there.
        var seekParent = Go("SeekParent", row).Inactive();
        var seek = Go("SeekBar", seekParent.transform).AddComponent<ZionSeekbarSlider>();
        ui.seekbarSlider = seek;
        seek.parent = seekParent;
        seek.parentSlider = TheaterSlider(seek.gameObject, 4.8f, out seek.playbackFill);
        seek.parentSlider.onValueChanged.AddListener(_ => seek.OnSliderSeek());
        var bar = Add<ZionSeekThumbnailBar>("SeekThumbnailBar", seek.parent.transform);
        seek.thumbnail = bar;
        bar.seekbar = seek;
        var thumbnail = TheaterQuad("SeekPreview", bar.transform, 0, 0.8f, -0.02f, 1f, 0.6f);
        bar.thumbnail = thumbnail.AddComponent<ZionSeekThumbnail>();
        seek.seekButton = thumbnail.AddComponent<ZionButton>();
        bar.seekTime = TheaterText("SeekTime", thumbnail.transform, 0, 0.45f);
        thumbnail.SetActive(false);

        // Volume: hovering the bar moves the level thumb there; clicking the thumb sets that
        // volume (the far left mutes).
        var volParent = Go("VolumeParent", row).Inactive();
        var volBar = Go("VolumeBar", volParent.transform);
        var vol = volBar.AddComponent<ZionVolumeSlider>();
        ui.volumebarSlider = vol;
        vol.parent = volParent;
        vol.parentSlider = TheaterSlider(volBar, 3f, out vol.volumeFill);
        vol.parentSlider.onValueChanged.AddListener(_ => vol.OnVolumeSliderValueChange());
        vol.volumeIcon = Add<ZionVolumeBarThumb>("VolumeThumb", volParent.transform);
        vol.volumeButton = TheaterButton<ZionButton>("VolumeSet", vol.volumeIcon.transform, "Set", 0, 0.55f, -0.02f, 0.5f, 0.4f);
        vol.volumeIcon.icon = UIImage("Icon", vol.volumeButton.transform);
        vol.volumeIcon.gameObject.SetActive(false);

        var quality = Add<ZionQualityRadio>("QualityRadio", row);
        ui.qualityRadio = quality;
        quality.low = TheaterButton<ZionButton>("Low", quality.transform, "Low", -1.2f, 0);
        quality.med = TheaterButton<ZionButton>("Medium", quality.transform, "Medium", -0.4f, 0);
        quality.high = TheaterButton<ZionButton>("High", quality.transform, "High", 0.4f, 0);
        quality.auto = TheaterButton<ZionButton>("Auto", quality.transform, "Auto", 1.2f, 0);
        quality.gameObject.SetActive(false);

        // The hotspot below the gaze (45 to 75 degrees down) that opens the controls; it turns
        // with the gaze's yaw.
        var hotspot = Add<PlaybackControlsHotspot>("PlaybackHotspot", tt);
        tm.hotspot = ui.hotspot = hotspot;
        hotspot.playbackControls = ui;
        hotspot.target = TheaterButton<ZionButton>("HotspotTarget", hotspot.transform, null, 0, -2.6f, 1.5f, 0.8f, 0.8f);
        hotspot.target.transform.rotation = Quaternion.LookRotation(new Vector3(0, -2.6f, 1.5f));
        hotspot.target.gameObject.AddComponent<PlaybackControlsHotspotTarget>();
        hotspot.gameObject.AddComponent<FollowGazeYaw>().target = hotspot.target.gameObject;

        // ---- the loading page (attached where the preview or the finished page's thumb was) ----
        var loading = Add<ZionModalVideoLoading>("VideoLoading", tt);
        tm.videoDownloadingPage = loading;
        loading.showStyle = ZionModalDialog.ShowStyle.AttachToGameObject;
        loading.localOffset = new Vector3(0, 0, -0.05f);
        var panel = UICanvas("LoadingPanel", loading.transform);
        loading.localTransform = panel.transform;
        loading.thumb = TheaterQuad("LoadingThumb", panel.transform, 0, 0.2f, 0, 1.6f, 1f, false);
        loading.titleText = TheaterText("LoadingTitle", panel.transform, 0, 0.9f);
        loading.percentText = TheaterText("LoadingPercent", panel.transform, 0, -0.45f);
        loading.spinner = UIImage("LoadingSpinner", panel.transform).gameObject;
        loading.cancelButton = TheaterButton<ZionButton>("LoadingCancel", panel.transform, "Cancel", 0, -0.9f, -0.02f);
        panel.gameObject.SetActive(false);

        // ---- the finished page: replay, play next (with the countdown), stop ----
        var fin = Add<ZionVideoFinishedPage>("VideoFinished", tt);
        tm.videoFinishedPage = fin;
        var page = UICanvas("FinishedPanel", fin.transform).transform;
        page.localPosition = new Vector3(0, 0, 3f);
        fin.watchedVideoThumb = TheaterQuad("WatchedThumb", page, -1.3f, 0.4f, 0, 1.6f, 1f, false);
        fin.replayButton = TheaterButton<ZionButton>("ReplayButton", page, "Replay", -1.3f, -0.5f, -0.02f, 0.8f, 0.35f);
        fin.nextVideoThumb = TheaterQuad("NextThumb", page, 1.3f, 0.4f, 0, 1.6f, 1f, false);
        var box = UIImage("NextTitle", page);
        box.gameObject.At(1.3f, 1.1f, -0.02f);
        box.rectTransform.sizeDelta = new Vector2(400f, 60f);
        box.transform.localScale = Vector3.one * 0.004f;
        fin.nextVideoTitle = box.gameObject.AddComponent<ZionScrollingTextbox>();
        fin.nextVideoTitle.thisRect = box.rectTransform;
        fin.nextVideoTitle.textObject = UIText("Text", box.transform);
        fin.nextVideoTitle.textObject.fontSize = 40;
        fin.timeToPlayNextVideo = TheaterText("TimeToPlayNext", page, 1.3f, -0.2f);
        fin.playButton = TheaterButton<ZionButton>("PlayNextButton", page, "Play Next", 1.3f, -0.5f, -0.02f, 0.8f, 0.35f);
        fin.timeoutGraphic = UIImage("Countdown", fin.playButton.transform);
        fin.stopButton = TheaterButton<ZionButton>("StopButton", page, "Stop", 0, -1.2f, -0.02f, 0.8f, 0.35f);
        fin.gameObject.SetActive(false);

        // ---- subtitles (placed by ZionSubtitles under the gaze), buffer info, Atmos logo ----
        tm.subtitles = UICanvas("Subtitles", tt).gameObject;
        tm.subtitles.AddComponent(typeof(ZionTheaterManager).Assembly.GetType("Elbevan.Zion.ZionSubtitles"));
        UIText("SubtitleText", tm.subtitles.transform);

        tm.bufferInfo = Add<ZionTheaterBufferInfoUI>("BufferInfo", tt);
        tm.bufferInfo.bufferInfoText = Go("BufferInfoText", tm.bufferInfo.transform).At(0, 1.2f, 3f).AddComponent<TextMesh>();

        tm.atmosLogo = Add<AtmosLogo>("AtmosLogo", tt);
        var logo = TheaterQuad("AtmosLogoTarget", tm.atmosLogo.transform, 0, 0.3f, 3f, 1.2f, 0.6f, false);
        tm.atmosLogo.gameObject.AddComponent<FollowGazeYaw>().target = logo;

        // The recenter target straight down at the viewer's feet (shown on devices that want it).
        tm.resetOrientation = TheaterButton<ZionButton>("ResetOrientation", tt, null, 0, -2.5f, 0, 0.8f, 0.8f).gameObject;
        tm.resetOrientation.transform.rotation = Quaternion.Euler(90f, 0, 0);
        tm.resetOrientation.AddComponent<ResetOrientationTarget>();
        tm.resetOrientation.SetActive(false);
    }
}
