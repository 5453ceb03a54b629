// The theater part of the Zion scene: ZionTheaterManager with the video sphere (also the lobby's
// background) and its controls. Minimal version: what start-up reads; the playback controls,
// finished page and loading page are for the theater job to complete.
using Elbevan.Zion;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void BuildTheater(GameObject zionRoot)
    {
        var rt = zionRoot.transform;
        var sphere = Go("VideoSphere", rt, typeof(MeshFilter), typeof(MeshRenderer), typeof(ZionRenderSurface)).AddComponent<ZionVideoSphere>();

        var tm = Add<ZionTheaterManager>("Theater", rt);
        tm.render = sphere;
        Go("ZionSubtitleProvider", tm.transform, typeof(ZionSubtitleProvider));
        Go("ZionHotSpotManager", tm.transform, typeof(ZionHotSpotManager));

        var controls = Add<ZionTheaterVideoButtons>("VideoControls", tm.transform);
        controls.controlsTransform = Go("Controls", controls.transform).transform;
        controls.seekbarSlider = Add<ZionSeekbarSlider>("Seekbar", controls.controlsTransform);
        controls.volumebarSlider = Add<ZionVolumeSlider>("Volume", controls.controlsTransform);
        controls.qualityRadio = Add<ZionQualityRadio>("Quality", controls.controlsTransform);
        controls.gameObject.SetActive(false);
        tm.videoUI = controls;

        // Awake hides it before looking up its text, so the text is on the object itself.
        tm.subtitles = UICanvas("Subtitles", tm.transform).gameObject.At(0, -1f, 3f);
        tm.subtitles.AddComponent<Text>();
        tm.resetOrientation = Go("ResetOrientation", tm.transform).Inactive();
    }
}
