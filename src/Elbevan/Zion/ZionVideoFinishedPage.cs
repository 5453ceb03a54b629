/*
 * Runs the post-play page shown after a video. Show positions it, sends usage enter and exit
 * events, and restarts a countdown. Update then counts whole seconds toward timeoutSeconds,
 * refreshing a label and a fill graphic. Once the count passes the timeout, it invokes
 * playButton's click callback as if the user had pressed it. Setting watchedVideo or nextVideo
 * copies titles into fields and starts thumbnail downloads, whose callbacks put the textures on
 * the thumbnail renderers.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using UnityEngine.UI;

namespace Elbevan.Zion
{
    public class ZionVideoFinishedPage : MonoBehaviour
    {
        public ZionButton stopButton;
        public ZionButton playButton;
        public ZionButton replayButton;
        public ZionScrollingTextbox nextVideoTitle;
        public UnityEngine.UI.Text nextVideoTitleText;
        public GameObject nextVideoThumb;
        public GameObject watchedVideoThumb;
        /// <summary>
        /// Filled by the watchedVideo setter. No code in this class displays it.
        /// </summary>
        public string watchedVideoTitle = string.Empty;
        public UnityEngine.UI.Text timeToPlayNextVideo;
        public UnityEngine.UI.Image timeoutGraphic;
        /// <summary>
        /// Whole seconds before the automatic play, and also the divisor for the fill graphic.
        /// </summary>
        public int timeoutSeconds = 5;

        /// <summary>
        /// Reset by Show. Update measures elapsed time from here.
        /// </summary>
        private float _startTime;
        /// <summary>
        /// Count of second boundaries already announced. It runs one ahead of the elapsed whole
        /// seconds.
        /// </summary>
        private int countSeconds;

        private RenderableObject.Title _watchedVideo;
        private RenderableObject.Title _nextVideo;
        public RenderableObject.Title watchedVideo
        {
            get
            {
                return _watchedVideo;
            }
            set
            {
                _watchedVideo = value;
                watchedVideoTitle = _watchedVideo.title;
                // Without a thumbnail object, only the title is stored and no download starts.
                if (watchedVideoThumb != null)
                {
                    ZionSingleton<ZionDownloadManager>.Instance.DownloadTexture(_watchedVideo.thumb, OnWatchedTextureReady, false);
                }
            }
        }
        public RenderableObject.Title nextVideo
        {
            get
            {
                return _nextVideo;
            }
            set
            {
                _nextVideo = value;
                if (nextVideoTitle)
                {
                    nextVideoTitle.text = _nextVideo.title;
                }
                if (nextVideoTitleText)
                {
                    nextVideoTitleText.text = _nextVideo.title;
                }
                if (nextVideoThumb != null)
                {
                    // Starts both the thumb and the poster download. Only the thumb reaches a
                    // renderer, through OnNextTextureReady.
                    ZionSingleton<ZionDownloadManager>.Instance.DownloadTexture(_nextVideo.thumb, OnNextTextureReady, false);
                    ZionSingleton<ZionDownloadManager>.Instance.DownloadTexture(_nextVideo.poster, OnPosterTextureReady, false);
                }
            }
        }

        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // Trace with timeoutSeconds 5. At 0.3 s timeDiff is 1 and the label reads "In 5 sec".
            // At 4.0 s it reads "In 1 sec". At 5.0 s timeDiff is 6, the label reads "In 0 sec",
            // and countSeconds becomes 6.
            int timeDiff = (int)(Time.time - _startTime);
            timeDiff++;
            if (timeDiff > countSeconds)
            {
                if (timeToPlayNextVideo)
                {
                    // Uses countSeconds from before this tick, so the label shows the whole
                    // seconds still left.
                    timeToPlayNextVideo.text = "In " + (timeoutSeconds - countSeconds) + " sec";
                }

                countSeconds = timeDiff;
            }

            if (timeoutGraphic)
            {
                // Elapsed time over the timeout, e.g. 2.5 s of 5 gives 0.5.
                timeoutGraphic.fillAmount = ((Time.time - _startTime) / timeoutSeconds);
            }

            // True on every frame after the count passes the timeout while the page stays active.
            // It is skipped when playButton or its callback is missing.
            if (countSeconds > timeoutSeconds && playButton && playButton.onPointerClickCallback != null)
            {
                playButton.onPointerClickCallback(playButton);
            }
        }

        void OnPosterTextureReady(string url, Texture2D tex)
        {
        }

        void OnNextTextureReady(string url, Texture texture)
        {
            OnNextThumbnailReady(texture);
        }

        void OnWatchedTextureReady(string url, Texture texture)
        {
            OnWatchedThumbnailReady(texture);
        }

        void OnNextThumbnailReady(Texture tex)
        {
			nextVideoThumb.GetComponent<Renderer>().material.mainTexture = tex;
			// Unloads assets that nothing references any more, such as a thumbnail texture this
			// assignment replaced.
			Resources.UnloadUnusedAssets();
		}

        void OnWatchedThumbnailReady(Texture tex)
        {
			watchedVideoThumb.GetComponent<Renderer>().material.mainTexture = tex;
			Resources.UnloadUnusedAssets();
		}

        public void Show(bool isShown)
        {
			if (isShown)
			{
				ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventPostPlayEnter);
			}
			else if (!isShown && gameObject.activeSelf)
			{
				ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventPostPlayExit);
			}
            // In VR the page is lifted to the lobby's vertical offset and turned to the center
            // camera's current yaw, with pitch and roll dropped. Otherwise it sits unrotated at
            // its parent's origin.
            if (ZionSingleton<ZionController>.Instance.vrmode)
            {
                transform.localPosition = new Vector3(transform.localPosition.x, ZionSingleton<ZionLobbyManager>.Instance.verticalOffset, transform.localPosition.z);

                transform.eulerAngles = new Vector3(0f, ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().centerCameraLocalOrientation.eulerAngles.y, 0f);
            }
            else
            {
                transform.localPosition = Vector3.zero;
                transform.eulerAngles = Vector3.zero;
            }
            if (isShown)
            {
                ZionSingleton<ZionUpdateUI>.Instance.UpdatePixelsPerUnit(transform);
            }
            gameObject.SetActive(isShown);
			// Reset on both show and hide, so Update counts from zero each time the page becomes
			// active.
			_startTime = Time.time;
			countSeconds = 0;
            if (!ZionSingleton<ZionController>.Instance.vrmode)
            {
                // Outside VR, rotation clamping is switched on for hide as well as for show.
                ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().ClampRotation = true;
            }
        }
    }
}
