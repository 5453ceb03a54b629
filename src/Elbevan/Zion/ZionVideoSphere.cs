/*
 * Shows a panoramic video or still image on a sphere through the ZionRenderSurface on the same
 * object and the native ZionMedia player. StartPlay opens a URL and reads its size, layout and
 * texture format. VideoUpdateSurfaceMaterial then creates matching textures and hands their native
 * pointers to the plugin. SetTexture instead puts a still image on a second material and fades the
 * shader's _Blend. _isPlaying, _isPaused, _isStreaming and _seekHasCompleted decide whether Update
 * requests the next frame and whether LateUpdate re-queries stream properties.
 */
namespace Elbevan.Zion
{
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;


public class ZionVideoSphere : MonoBehaviour
{
    private const string PLUGIN_DLL = "ZionPlugin";

    /// <summary>
    /// Layers handed to both the render surface and the device cameras in Start and StartPlay, one
    /// per eye.
    /// </summary>
    public int leftEyeSceneLayer = 30;
    public int rightEyeSceneLayer = 31;
    public float nearClippingPlane = 0.1f;
    public float farClippingPlane = 1000;
    public string videoUrl = null;
    public float scale = 200;
    public TextMesh fpsTextUI = null;
    public bool isPlayingWhenStart = false;
    public bool isPlayingAudio = true;

    private int _prevVideoFormat;
    private float _fps_updateInterval = 0.5f;

    /// <summary>
    /// Null until a material has been applied, then true for the image material and false for the
    /// video material.
    /// </summary>
    private bool? _surfaceMaterialIsImage = null;

    private Material videoMaterial;
    private Material imageMaterial;

    private Texture2D _sphereImageTex = null;
    private string _sphereImageUrl = null;
    private string _nativeImageUrl = null;

    private ZionRenderSurface _renderSurfaceScript;

    private ZionMedia.PanoramaLayout _mediaLayout;

    private int _frameWidth = 0;
    private int _frameHeight = 0;
    private int _frameRate = 0;
    private float _frameScale;
    private float _duration = 0;

    private bool _isReadyToPlay = false;
    private bool _isStreaming = false;
    private bool _isPlaying = false;
    private bool _seekHasCompleted = false;
    private bool _isPaused = false;

    private float _videoFrameTiming;
    private float _fps_accum;
    private int _fps_frames;
    private float _fps_timeleft;

    ZionVideoMaterialFactory.FrameTextureAndMaterial _currentFrameTextureAndMaterial;

    //event handlers

    private void Awake()
    {
        // Two instances of the same shader, so the image and video setups each keep their own
        // material state.
        videoMaterial = new Material(Shader.Find("Zion/Cubemap Panel"));

        imageMaterial = new Material(Shader.Find("Zion/Cubemap Panel"));

        _renderSurfaceScript = GetComponent<ZionRenderSurface>();
    }

    // Use this for initialization
    private void Start()
    {
        transform.eulerAngles = new Vector3(0, 180, 0);
        Logger.DebugLog("Unity: ZionVideoSphere start() get called");

        _renderSurfaceScript.SetCameraLayers(leftEyeSceneLayer, rightEyeSceneLayer);
        transform.localScale = Vector3.one * scale;

        ZionDeviceInterface currentDevice = ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice();

        currentDevice.SetCameraProperties(leftEyeSceneLayer, rightEyeSceneLayer, nearClippingPlane, farClippingPlane);

        Cursor.visible = false;

        if (isPlayingWhenStart)
        {
            StartPlay(videoUrl);
        }

        if (fpsTextUI)
        {
            fpsTextUI.gameObject.SetActive(false);
        }

        // When the stream reports a new layout, the sphere geometry is rebuilt for it. A message
        // without the layout key yields -1, which is cast to a layout as is.
        ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnStreamLayoutChanged,
            
                delegate (string messageType, Dictionary<string, object> jsonDict)
                {
                    if (_renderSurfaceScript != null)
                    {
                        int layout = jsonDict.GetInt(ZionMessageFormat.OnStreamLayoutChangedLayout, -1);
                        _mediaLayout = (ZionMedia.PanoramaLayout)layout;
                        _renderSurfaceScript.CreateVideoSphereGeometry(_mediaLayout);
                        _renderSurfaceScript.Enable(true);
                    }
                });
    }


    // Update is called once per frame
    private void Update()
    {
        GetNextVideoFrame();

        // Only one key is handled per frame; the eye swap wins when both are released together.
        if (ZionSingleton<ZionController>.Instance.GetKeyUp(ZionKey.EyeSwappingKey))
        {
            if (_renderSurfaceScript)
            {
                _renderSurfaceScript.ToggleEyes();
            }
        }
        else if (ZionSingleton<ZionController>.Instance.GetKeyUp(ZionKey.ToggleFpsKey))
        {
            if (fpsTextUI)
            {
                fpsTextUI.gameObject.SetActive(!fpsTextUI.gameObject.activeInHierarchy);
            }
        }
    }

    private void LateUpdate()
    {
        int layout = 0;
        int textureFlag = 0;
        int frameRate = 0;
        int width = 0;
        int height = 0;
        float frameScale = 0.0f;
        float duration = 0.0f;
        float startX = 0.0f;
        float startY = 0.0f;
        float scaleX = 1.0f;
        float scaleY = 1.0f;
        int streaming = 0;
        // For a playing stream, properties are re-queried every frame while unpaused or while a
        // seek awaits its first frame. Only the texture flag, width and height are used, passed to
        // ZionVideoMaterialFactory.ANDROIDHACK with the surface's current material. A failed query
        // skips that call.
        if (_isStreaming && _isPlaying)
        {
            if (_isPaused == false || _seekHasCompleted == true)
            {
                int queryError = ZionMedia.JMQueryVideoProperties(Time.frameCount, ref layout, ref frameRate, ref width, ref height, ref frameScale, ref duration, ref textureFlag, ref startX, ref startY, ref scaleX, ref scaleY, ref streaming);
                if( queryError == (int)ZionRender.ElbevanRenderError.ERROR_NO_ERROR )
                {
                    ZionVideoMaterialFactory.ANDROIDHACK(_renderSurfaceScript.material, (ZionRender.JMFlag)textureFlag, width, height);
                }
                
            }

        }

        UpdateFps();
    }

    public bool IsVideoReady()
    {
        return _isReadyToPlay;
    }

    public bool IsPlaying()
    {
        return _isPlaying;
    }

    public bool IsPaused()
    {
        return _isPaused;
    }

    public void EnableStereo(bool doEnable)
    {
        if (_renderSurfaceScript == null)
        {
            return;
        }

        _renderSurfaceScript.EnableStereo(doEnable);
    }

    /// <summary>
    /// Records the image size, sets the ELBEVAN5_STEREO layout and applies the image material. It
    /// then tweens _Blend from 1 to 0 linearly over 2 seconds when transition is true, or at once
    /// otherwise.
    /// </summary>
    public void SetTexture(string url, Texture2D texture, bool transition = false)
    {
        _frameWidth = texture.width;
        _frameHeight = texture.height;

        _mediaLayout = ZionMedia.PanoramaLayout.ELBEVAN5_STEREO;

        _sphereImageUrl = url;
        _sphereImageTex = texture;
        ImageUpdateSurfaceMaterial(ZionRender.JMFlag.JM_FLAG_NEED_RGB_TEXTURE);

        DOTween.To(UpdateMaterialBlend, 1, 0, transition ? 2.0f : 0.0f).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Tween setter that writes to whichever material the surface holds at the time, so a switch of
    /// material during the fade receives the remaining values.
    /// </summary>
    void UpdateMaterialBlend(float val) 
    {
        if (_renderSurfaceScript == null)
        {
            return;
        }

        _renderSurfaceScript.material.SetFloat("_Blend", val);
    }

    /// <summary>
    /// Unlike SetTexture, this uses the video material and registers native textures with the
    /// plugin.
    /// </summary>
    public void PrepareElbevan5ImageMaterial(int textureFlag, int width, int height)
    {
        _frameWidth = width;
        _frameHeight = height;
        _mediaLayout = ZionMedia.PanoramaLayout.ELBEVAN5_STEREO;
        VideoUpdateSurfaceMaterial((ZionRender.JMFlag)textureFlag);
    }

    public void CleanUpSphereImageTex(Texture2D tex)
    {
        if (tex != null)
        {
        }
    }

    /// <summary>
    /// Marks the sphere ready only when both the open and the property query succeed. Either way
    /// the queried layout and texture flag are applied (0 when the query did not run). The
    /// surface's video rect is reset to the whole frame (0, 0, 1, 1), not the queried start and
    /// scale.
    /// </summary>
    public void StartPlay(string url)
    {
        _mediaLayout = ZionMedia.PanoramaLayout.ELBEVAN5_MONO_FLAG;

        Logger.DebugLog("Start play url: " + url);

        Logger.DebugLog("Unity: ZionVideoSphere, startplay get called");

        // Clears the previous frame, through a plugin render event without GLES3 and with GL.Clear
        // to opaque black under GLES3.
        if (!ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().isUseGLES3)
        {
            ZionMedia.IssuePluginEvent((int)ZionRender.ElbevanRendererEvents.ELBEVAN_EVENT_CLEAR_FRAME);
        }
        else
        {
            GL.Clear(false, true, new Color(0.0f, 0.0f, 0.0f, 1.0f));
        }

        ZionDeviceInterface currentDevice = ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice();

        currentDevice.SetCameraProperties(leftEyeSceneLayer, rightEyeSceneLayer, nearClippingPlane, farClippingPlane);

        int layout = 0;
        int textureFlag = 0;
        float startX = 0.0f;
        float startY = 0.0f;
        float scaleX = 1.0f;
        float scaleY = 1.0f;
        int streaming = 0;

        // A result of 0 is treated as success here; a previous video's success does not count.
        _isReadyToPlay = false;
        int openError = ZionMedia.JMOpen(url);

        if (openError == (int)ZionRender.ElbevanRenderError.ERROR_NO_ERROR)
        {
            // The streaming result decides _isStreaming, which enables the per-frame polling in
            // LateUpdate.
            ZionRender.ElbevanRenderError errorValue = (ZionRender.ElbevanRenderError)ZionMedia.JMQueryVideoProperties(Time.frameCount, ref layout, ref _frameRate, ref _frameWidth, ref _frameHeight, ref _frameScale, ref _duration, ref textureFlag, ref startX, ref startY, ref scaleX, ref scaleY, ref streaming);

            Logger.DebugLog("did error happen? " + errorValue);

            if (errorValue == ZionRender.ElbevanRenderError.ERROR_NO_ERROR)
            {
                if (streaming == 1)
                {
                    _isStreaming = true;
                }
                else
                {
                    _isStreaming = false;
                }

                _isReadyToPlay = true;
            }
        }

        _mediaLayout = (ZionMedia.PanoramaLayout)layout;

        VideoUpdateSurfaceMaterial((ZionRender.JMFlag)textureFlag);

        // The playback flags, the start time for GetVideoTiming and the device's video render
        // quality are set only after a successful open.
        if (_isReadyToPlay)
        {
            SetIsPlaying(true);

            SetIsPaused(false);

            _videoFrameTiming = Time.time;

            ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().SetRenderQualityForVideo(true);
        }
        _renderSurfaceScript.UpdateVideoProperties((ZionMedia.PanoramaLayout)layout, 0.0f, 0.0f, 1.0f, 1.0f);
    }

    /// <summary>
    /// Stops frame requests and stream polling, restores normal render quality and clears the
    /// frame; the media stays open until ShutdownMedia.
    /// </summary>
    public void FinishPlay()
    {
        Logger.DebugLog("ZionRender.FinishPlay");

        if (_isPlaying)
        {
            SetIsPlaying(false);
        }

        ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().SetRenderQualityForVideo(false);

        if (!ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().isUseGLES3)
        {
            GL.IssuePluginEvent((int)ZionRender.ElbevanRendererEvents.ELBEVAN_EVENT_CLEAR_FRAME);
        }
        else
        {
            GL.Clear(false, true, new Color(0.0f, 0.0f, 0.0f, 1.0f));
        }
    }

    public void ShutdownMedia()
    {
        ZionMedia.JMClose();
        _renderSurfaceScript.Enable(false);
    }

    /// <summary>
    /// Lets GetNextVideoFrame keep requesting frames while paused until the plugin reports a
    /// rendered frame.
    /// </summary>
    public void SeekHasCompleted()
    {
        _seekHasCompleted = true;
    }

    private void ImageUpdateSurfaceMaterial(ZionRender.JMFlag texFormat)
    {
        // Needs an image from SetTexture; without one, or without a render surface, the current
        // material is kept.
        if (_sphereImageTex == null || _renderSurfaceScript == null)
        {
            return;
        }
        Logger.DebugLog("ImageUpdateSurfaceMaterial w,h " + _frameWidth + "," + _frameHeight);
        _renderSurfaceScript.material = imageMaterial;
        _currentFrameTextureAndMaterial = ZionVideoMaterialFactory.GetImageTextureAndMaterial(_renderSurfaceScript.material, _sphereImageUrl, _sphereImageTex, texFormat, _frameWidth, _frameHeight);

        if (_renderSurfaceScript != null)
        {
            _renderSurfaceScript.CreateVideoSphereGeometry(_mediaLayout);
            _renderSurfaceScript.Enable(true);
        }
        _surfaceMaterialIsImage = true;
    }

    /// <summary>
    /// Builds textures for the given format at _frameWidth by _frameHeight and registers their
    /// native pointers, so the size fields must be set first. RGB and RGBA use one texture, I420
    /// three and NV12 two; the external-image format registers none. Each call passes the first
    /// texture's size.
    /// </summary>
    private void VideoUpdateSurfaceMaterial(ZionRender.JMFlag texFormat)
    {
        if (_renderSurfaceScript == null)
        {
            return;
        }

        _renderSurfaceScript.material = videoMaterial;
        ZionVideoMaterialFactory.FrameTextureAndMaterial textureAndMaterial = ZionVideoMaterialFactory.GetTextureAndMaterial(_renderSurfaceScript.material, texFormat, _frameWidth, _frameHeight);
        _currentFrameTextureAndMaterial = textureAndMaterial;

        switch (texFormat)
        {
            case ZionRender.JMFlag.JM_FLAG_NEED_RGB_TEXTURE:
                ZionMedia.JMSetRGBTexture(textureAndMaterial.textures[0].GetNativeTexturePtr(), textureAndMaterial.textures[0].width, textureAndMaterial.textures[0].height);
                break;
            case ZionRender.JMFlag.JM_FLAG_NEED_RGBA_TEXTURE:
                ZionMedia.JMSetRGBATexture(textureAndMaterial.textures[0].GetNativeTexturePtr(), textureAndMaterial.textures[0].width, textureAndMaterial.textures[0].height);
                break;
            case ZionRender.JMFlag.JM_FLAG_NEED_GLSL_IMAGE_EXTERNAL_TEXTURE:
                break;
            case ZionRender.JMFlag.JM_FLAG_NEED_I420_TEXTURE:
                ZionMedia.JMSetI420Texture(textureAndMaterial.textures[0].GetNativeTexturePtr(), textureAndMaterial.textures[1].GetNativeTexturePtr(), textureAndMaterial.textures[2].GetNativeTexturePtr(), textureAndMaterial.textures[0].width, textureAndMaterial.textures[0].height);
                break;
            case ZionRender.JMFlag.JM_FLAG_NEED_NV12_TEXTURE:
                ZionMedia.JMSetNV12Texture(textureAndMaterial.textures[0].GetNativeTexturePtr(), textureAndMaterial.textures[1].GetNativeTexturePtr(), textureAndMaterial.textures[0].width, textureAndMaterial.textures[0].height);
                break;
            default:
                break;
        }

        if (_renderSurfaceScript != null)
        {
            _renderSurfaceScript.CreateVideoSphereGeometry(_mediaLayout);
            _renderSurfaceScript.Enable(true);
        }
        _surfaceMaterialIsImage = false;
    }

    private void GetNextVideoFrame()
    {
        if (_isPlaying)
        {
            // While paused, frames are still requested after a seek until one is rendered. The
            // flag is then cleared and the theater manager is told, and requests stop again if
            // playback is still paused.
            if (_isPaused == false || _seekHasCompleted == true)
            {
                ZionMedia.IssuePluginEvent((int)ZionRender.ElbevanRendererEvents.ELBEVAN_EVENT_NEXT_FRAME);

                if (_seekHasCompleted == true)
                {
                    int newFrameRendered = 0;
                    ZionMedia.JMGetFrameWasUpdated(ref newFrameRendered);

                    if (newFrameRendered == 1)
                    {
                        _seekHasCompleted = false;
                        ZionSingleton<ZionTheaterManager>.Instance.SeekCompletedAndFrameRendered();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Seconds of game time since the last successful StartPlay.
    /// </summary>
    private float GetVideoTiming()
    {
        return Time.time - _videoFrameTiming;
    }

    private void UpdateFps()
    {
        _fps_timeleft -= Time.deltaTime;
        // Time.deltaTime already includes timeScale, so each sample is one over the unscaled frame
        // time. With timeScale 0.5 at 60 real frames per second, deltaTime is 1/120 and each
        // sample is 0.5 * 120 = 60. The 0.5 second window itself counts scaled time.
        _fps_accum += Time.timeScale / Time.deltaTime;
        ++_fps_frames;

        // Interval ended - update GUI text and start new interval
        if (_fps_timeleft <= 0.0)
        {
            float fps = _fps_accum / _fps_frames;

            if (fpsTextUI != null)
            {
                fpsTextUI.text = fps.ToString("F1");
            }

            _fps_timeleft = _fps_updateInterval;

            _fps_accum = 0.0f;

            _fps_frames = 0;
        }
    }

    public void SetIsPaused(bool val)
    {
        _isPaused = val;
    }

    /// <summary>
    /// Stopping also clears _isStreaming, which ends LateUpdate polling; starting does not restore
    /// it, and only StartPlay sets it.
    /// </summary>
    public void SetIsPlaying(bool val)
    {
        _isPlaying = val;

        if (!val)
        {
            _isStreaming = false;
        }
    }
}
}
