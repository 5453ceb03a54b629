/*
 * Drives a native panorama video decoder through ZionMedia and maps its frames onto a sphere.
 * Start turns and scales the sphere, optionally starts playback, then hands over to RenderFrames,
 * which at the end of every frame updates the FPS readout and asks the plugin for the next frame.
 * StartPlay opens a URL and reads its properties. Through UpdateSurfaceMaterial it then binds
 * native textures sized for the stream's format and rebuilds the sphere for its layout. The
 * playing, paused and seek-completed flags are shared with setters driven from outside, and only
 * the playing state issues frame requests.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Elbevan.Zion
{
    public class ZionRender : MonoBehaviour
    {

        /// <summary>
        /// Texture format the plugin reports in its flags. UpdateSurfaceMaterial compares the whole
        /// value against each member, so a combination such as 0x03 matches no case and binds no
        /// texture.
        /// </summary>
        public enum JMFlag
        {
            JM_FLAG_NEED_RGB_TEXTURE = 0x00,
            JM_FLAG_NEED_RGBA_TEXTURE = 0x01,
            JM_FLAG_NEED_I420_TEXTURE = 0x02,
            JM_FLAG_NEED_NV12_TEXTURE = 0x04,
            JM_FLAG_NEED_UYVY_TEXTURE = 0x08,
            JM_FLAG_NEED_GLSL_IMAGE_EXTERNAL_TEXTURE = 0x10
        }

        /// <summary>
        /// Return codes of the native calls; StartPlay only tests for ERROR_NO_ERROR.
        /// </summary>
        public enum ElbevanRenderError
        {
            ERROR_NOT_IMPLEMENTED = -1,
            ERROR_NO_ERROR = 0,
            ERROR_MEDIA_NOT_EXIST,
            ERROR_NO_MEDIA_OPEN,
            ERROR_NO_DECODER
        }

        private enum ElbevanRenderStatus
        {
            JM_STATUS_CONNECTED = 0,
            JM_STATUS_PROPETIES_READY,
            JM_STATUS_READY_PLAY,
            JM_STATUS_PAUSED,
            JM_STATUS_STOPPED,
            JM_STATUS_DOWNLOAD_DONE,
            JM_STATUS_BUFFERING = 18
        }

        /// <summary>
        /// Values passed to ZionMedia.IssuePluginEvent, for example to request the next frame or
        /// clear the current one.
        /// </summary>
        public enum ElbevanRendererEvents
        {
            ELBEVAN_EVENT_NEXT_FRAME = 0,
            ELBEVAN_EVENT_CLEAR_FRAME = 1,
            ELBEVAN_EVENT_RENDER_IMAGE = 2,
        }

        // Scene layer numbers for left & right side
        public int leftEyeSceneLayer = 30;
        public int rightEyeSceneLayer = 31;
        public float nearClippingPlane = 0.1f;
        public float farClippigPlane = 1000.0f;
        /// <summary>
        /// Uniform local scale applied to the sphere in Start when geometry is needed.
        /// </summary>
        public float scale = 200.0f;
        /// <summary>
        /// When false, no surface script is fetched, so UpdateSurfaceMaterial, EnableStereo and eye
        /// swapping do nothing.
        /// </summary>
        public bool isGeometryNeeded = true;
        public bool isPlayingAudio = true;
        private int _audioNumChannel = 4;
        private int _audioSampleRate = 48000;

        public string videoUrl;
        public TextMesh fpsTextUI;
        /// <summary>
        /// When set, Start plays videoUrl immediately.
        /// </summary>
        public bool isPlayingWhenStart;

        private float _fps_updateInterval = 0.5f;

        private ZionRenderSurface _renderSurfaceScript = null;
        private ZionMedia.PanoramaLayout _mediaLayout;

        private int _frameWidth = 0;
        private int _frameHeight = 0;
        private int _frameRate = 0;
        private float _frameScale = 0.0f;
        private float _duration = 0.0f;
        private int _flags = 0;
        private bool _isReadyToPlay = false;
        private bool _isPlaying = false;
        /// <summary>
        /// Set by SeekHasCompleted and cleared once the plugin reports the sought frame updated; it
        /// lets frames be fetched while paused.
        /// </summary>
        private bool _seekHasCompleted = false;
        private bool _isPaused = false;

        private float _videoFrameTiming = 0.0f;
        private float _fps_accum = 0.0f;
        private int _fps_frames = 0;
        /// <summary>
        /// Starts at 0, so the very first frame already publishes an FPS value based on that single
        /// frame.
        /// </summary>
        private float _fps_timeleft = 0.0f;

        private ZionVideoMaterialFactory.FrameTextureAndMaterial _currentFrameTextureAndMaterial;


        // Use this for initialization
        IEnumerator Start()
        {
            // All UnityEngine Sphere surfaces calculate positive Z as the front side.
            // Elbevan video expects the south pole to be the front.
            // There is no way to properly test orientation without an 
            // engine change to reset the gaze
            transform.eulerAngles = new Vector3(0.0f, 180.0f, 0.0f);

            // Setup render surface with cameras, materials and info
            if (isGeometryNeeded)
            {
                _renderSurfaceScript = GetComponent<ZionRenderSurface>();
                _renderSurfaceScript.SetCameraLayers(leftEyeSceneLayer, rightEyeSceneLayer);

                // Set the scale
                transform.localScale = Vector3.one * scale;
            }
            // hide mouse cursor
            Cursor.visible = false;

            if (isPlayingWhenStart == true)
            {
                StartPlay(videoUrl);
            }

            // hide fps by default
            if (fpsTextUI)
            {
                fpsTextUI.gameObject.SetActive(false);
            }
            // RenderFrames loops forever, so this Start coroutine never completes. Playback
            // started above is picked up at the first end of frame.
            yield return StartCoroutine("RenderFrames");
        }

        void Update()
        {
            // The else-if handles at most one key per frame; the eye swap key wins if both are
            // released together.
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
            if (_renderSurfaceScript != null)
            {
                _renderSurfaceScript.EnableStereo(doEnable);
            }
        }

        public void StartPlay(string url)
        {
            Logger.DebugLog("Start play url: " + url);

            // Before opening, the previous picture is cleared: by plugin event normally, or by
            // clearing the colour buffer to opaque black when the device uses GLES3.
            if (!ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().isUseGLES3)
            {
                ZionMedia.IssuePluginEvent((int)ElbevanRendererEvents.ELBEVAN_EVENT_CLEAR_FRAME);
            }
            else
            {
                GL.Clear(false, true, new Color(0.0f, 0.0f, 0.0f, 1.0f));
            }


            // Update camera properites based on the device
            ZionDeviceInterface device = ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice();
            device.SetCameraProperties(leftEyeSceneLayer, rightEyeSceneLayer, nearClippingPlane, farClippigPlane);


            int layout = 0;
            float yaw = 0.0f;
            float pitch = 0.0f;
            float xScale = 1.0f;
            float yScale = 1.0f;
            int streaming = 0;
            // The properties are queried only after a successful open, and both calls must succeed
            // before playback can start; a previous video's success does not count.
            _isReadyToPlay = false;
            // The && short-circuits: a failed open skips the query, so frame size, rate and flags
            // keep the previous video's values while the layout falls to 0.
            if (ZionMedia.JMOpen(url) == (int)ElbevanRenderError.ERROR_NO_ERROR &&
                ZionMedia.JMQueryVideoProperties(Time.frameCount, ref layout, ref _frameRate, ref _frameWidth, ref _frameHeight,
                                                  ref _frameScale, ref _duration, ref _flags,
                                                  ref yaw, ref pitch, ref xScale, ref yScale, ref streaming) == (int)ElbevanRenderError.ERROR_NO_ERROR)
            {
                _isReadyToPlay = true;
            }
            _mediaLayout = (ZionMedia.PanoramaLayout)layout;

            // Runs even when opening failed, so the surface is rebuilt and enabled with those
            // leftover or default values.
            UpdateSurfaceMaterial();

            if (_isReadyToPlay)
            {
                Logger.DebugLog("Audio settings output sample rate " + AudioSettings.outputSampleRate);

                SetIsPlaying(true);
                SetIsPaused(false);
                _videoFrameTiming = Time.time;
            }
        }

        public void FinishPlay()
        {
            Logger.DebugLog("ZionRender.FinishPlay");

            // Only clears the playing flag, so RenderFrames stops requesting frames; the paused
            // flag is left unchanged.
            if (_isPlaying)
            {
                // Show final image, stop playback and rendering
                SetIsPlaying(false);
            }
        }

        public void ShutdownMedia()
        {
            // Closes the native media and disables the surface; the playing and paused flags are
            // left as they are.
            ZionMedia.JMClose();
            if (_renderSurfaceScript != null)
            {
                _renderSurfaceScript.Enable(false);
            }
        }

        public void SeekHasCompleted()
        {
            _seekHasCompleted = true;
        }

        private void UpdateSurfaceMaterial()
        {
            // Without geometry there is no surface material to bind the frames to.
            if (_renderSurfaceScript == null)
            {
                return;
            }

            // Modify the system material to add native textures, not managed references.
            ZionVideoMaterialFactory.FrameTextureAndMaterial textureAndMaterial = ZionVideoMaterialFactory.GetTextureAndMaterial(_renderSurfaceScript.material, (JMFlag)_flags, _frameWidth, _frameHeight);
            _currentFrameTextureAndMaterial = textureAndMaterial;

            // Each format gets native pointers for its planes, all using the first texture's width
            // and height. RGB and RGBA use one texture, I420 three and NV12 two; the
            // external-image format binds nothing here.
            switch (_flags)
            {
                case (int)JMFlag.JM_FLAG_NEED_RGB_TEXTURE:
                    {
                        Texture2D[] textures = textureAndMaterial.textures;
                        ZionMedia.JMSetRGBTexture(textures[0].GetNativeTexturePtr(), textures[0].width, textures[0].height);
                        break;
                    }
                case (int)JMFlag.JM_FLAG_NEED_RGBA_TEXTURE:
                    {
                        Texture2D[] textures = textureAndMaterial.textures;
                        ZionMedia.JMSetRGBATexture(textures[0].GetNativeTexturePtr(), textures[0].width, textures[0].height);
                        break;
                    }
                case (int)JMFlag.JM_FLAG_NEED_GLSL_IMAGE_EXTERNAL_TEXTURE:
                    break;
                case (int)JMFlag.JM_FLAG_NEED_I420_TEXTURE:
                    {
                        Texture2D[] textures = textureAndMaterial.textures;
                        ZionMedia.JMSetI420Texture(textures[0].GetNativeTexturePtr(),
                                                    textures[1].GetNativeTexturePtr(),
                                                    textures[2].GetNativeTexturePtr(), textures[0].width, textures[0].height);
                        break;
                    }
                case (int)JMFlag.JM_FLAG_NEED_NV12_TEXTURE:
                    {
                        Texture2D[] textures = textureAndMaterial.textures;
                        ZionMedia.JMSetNV12Texture(textures[0].GetNativeTexturePtr(),
                                                    textures[1].GetNativeTexturePtr(), textures[0].width, textures[0].height);
                        break;
                    }
            }

            // Always true here: a null script returned at the top.
            if (_renderSurfaceScript != null)
            {
                // Reset the mesh geometry to match the video layout if it has been changed by a new video
                _renderSurfaceScript.CreateVideoSphereGeometry(_mediaLayout);
                _renderSurfaceScript.Enable(true);
            }

        }

        /// <summary>
        /// Waits for end of frame so the frame just rendered has been displayed. The FPS readout is
        /// updated first, then the next frame is requested.
        /// </summary>
        IEnumerator RenderFrames()
        {
            while (true)
            {
                // wait for frame to be displayed
                yield return new WaitForEndOfFrame();

                // calculate fps
                UpdateFps();

                // get another frame to render
                GetNextVideoFrame();
            }

        }

        private void GetNextVideoFrame()
        {
            if (_isPlaying)
            {
                // Frames are requested while playing and not paused, or while paused with a seek
                // pending so the sought position appears.
                if (!_isPaused || _seekHasCompleted)
                {
                    // Request a new frame and get its timing
                    ZionMedia.IssuePluginEvent((int)ElbevanRendererEvents.ELBEVAN_EVENT_NEXT_FRAME);

                    if (_seekHasCompleted)
                    {
                        int frameWasUpdated = 0;
                        ZionMedia.JMGetFrameWasUpdated(ref frameWasUpdated);
                        // Only the value 1 counts as updated. For example, when paused and
                        // SeekHasCompleted is called, every end of frame requests a frame until
                        // the plugin reports one; then the flag clears and the theater manager is
                        // told.
                        if (frameWasUpdated == 1)
                        {
                            _seekHasCompleted = false;
                            ZionSingleton<ZionTheaterManager>.Instance.SeekCompletedAndFrameRendered();
                        }
                    }
                }
            }
        }

        private float GetVideoTiming()
        {
            return Time.time - _videoFrameTiming;
        }

        private void UpdateFps()
        {
            _fps_timeleft -= Time.deltaTime;
            // Adds the instantaneous rate timeScale/deltaTime. For example, 30 frames at deltaTime
            // 1/60 and timeScale 1 each add 60, so the average shown is "60.0".
            _fps_accum += Time.timeScale / Time.deltaTime;

            ++_fps_frames;
            // Once per _fps_updateInterval, the average is published and the window restarts;
            // without fpsTextUI it is still computed.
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

        /// <summary>
        /// Pause state only changes whether GetNextVideoFrame requests frames; nothing is sent to
        /// the plugin.
        /// </summary>
        public void SetIsPaused(bool val)
        {
            _isPaused = val;
        }

        /// <summary>
        /// Setting false stops frame requests from the next end of frame.
        /// </summary>
        public void SetIsPlaying(bool val)
        {
            _isPlaying = val;
        }

    }
}
