/*
 * Singleton that collects the device interface components under its GameObject, picks the current
 * device and forwards lifecycle calls to it. Start, OnConfigReceive and OnLoadingComplete loop
 * over the list that only EnumerateDevices fills, and they skip interfaces whose GameObject is
 * inactive. EnumerateDevices chooses the first attached interface and deactivates the ones it
 * rejected before it. If none is attached, it falls back to a prefab. The rest of the class turns
 * the current device's eye pixel width and horizontal field of view into a pixel focal distance,
 * which it uses to size quads on screen and pick the closest-width display asset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Elbevan.Zion
{
    public class ZionDeviceManager : ZionSingleton<ZionDeviceManager>
    {
        public Transform[] transformStack;

        private ZionDeviceInterface[] _devices;
        private ZionDeviceInterface _currentDevice;

        private bool _loadingIsComplete = false;

        /// <summary>
        /// Tangent of one degree. Multiplying the pixel focal distance by it gives the
        /// pixels-per-degree value written to the log.
        /// </summary>
        private float TanOneDegree = Mathf.Tan(Mathf.Deg2Rad);
        /// <summary>
        /// Lets GetPixelUnitDistance log only when the computed distance changes.
        /// </summary>
        private float _lastPixelUnitDistance = 0;

        void Awake()
        {

        }

        void Start()
        {
            foreach (ZionDeviceInterface deviceInterface in _devices)
            {
                if (deviceInterface.gameObject.activeSelf)
                {
                    deviceInterface.Initialize();
                    deviceInterface.DisableAudioListener();
                }
            }
        }

        // Called by ZionManager
        public void BuildInitialize(ZionDeviceType deviceType, ZionOSType osType)
        {
            // Searches the hierarchy again, including inactive objects, instead of using _devices.
            // Every interface therefore gets BuildInitialize, even before EnumerateDevices has
            // run.
            ZionDeviceInterface[] devices = gameObject.GetComponentsInChildren<ZionDeviceInterface>(true);
            foreach (ZionDeviceInterface device in devices)
            {
                device.BuildInitialize(deviceType, osType);
            }
        }

        // Called after a config object has been sent
        public void OnConfigReceive()
        {
            foreach (ZionDeviceInterface deviceInterface in _devices)
            {
                if (deviceInterface.gameObject.activeSelf)
                {
                    deviceInterface.OnConfigReceive();
                }
            }
        }

        // Called after the scene and all content has been loaded
        public void OnLoadingComplete()
        {
            foreach (ZionDeviceInterface deviceInterface in _devices)
            {
                if (deviceInterface.gameObject.activeSelf)
                {
                    deviceInterface.InitializeAfterLoading();
                }
            }
            
            // Set only after every active interface has run InitializeAfterLoading.
            _loadingIsComplete = true;
        }

        public bool LoadingIsComplete
        {
            get { return _loadingIsComplete; }
        }

        // Enumerate all devices and find the first active device as the current device
        public void EnumerateDevices(bool allowDetachedDevice = false)
        {
            // Interfaces are tried in the order GetComponentsInChildren returns them. Those after
            // the chosen one are neither checked nor deactivated, so they stay active. With
            // allowDetachedDevice true, the first interface is always chosen.
            _devices = gameObject.GetComponentsInChildren<ZionDeviceInterface>(true);
            foreach (ZionDeviceInterface device in _devices)
            {
                Logger.DebugLog("Found an device interface " + device.gameObject.name);
                if (allowDetachedDevice || device.IsDeviceAttached())
                {
                    _currentDevice = device;
                    Logger.DebugLog("Set current device interface " + _currentDevice.gameObject.name);
                    break;
                }
                else
                {
                    Logger.DebugLog("Disabling device interface " + device.gameObject.name);
                    device.gameObject.SetActive(false);
                }  
            }

            // With no attached device, falls back to the desktop stereo prefab from Resources. It is
            // parented under this manager, so enumerating again adds it to the devices.
            if (_currentDevice == null)
            {
                Debug.LogWarning("No active devices. Creating default device.");
                CreateZionDevice();
                _devices = gameObject.GetComponentsInChildren<ZionDeviceInterface>(true);
            }
        }

        public ZionDeviceInterface GetCurrentDevice() {
            // Serializes lazy enumeration, which runs only while no current device is set. If the
            // fallback prefab fails to load, this returns null and the next call enumerates again.
            lock (this) {
                if (_currentDevice == null)
                {
                    EnumerateDevices();
                }
                return _currentDevice;
            }
        }

        private void CreateZionDevice()
        {    
            GameObject prefab = Resources.Load("ZionStereoDevice") as GameObject;
            // A missing prefab leaves _currentDevice null.
            if (prefab == null) 
            {
                Debug.LogError("Cannot find any active device and fails to create default device.");
                return;
            }
            GameObject deviceObject = Instantiate(prefab);
            _currentDevice = deviceObject.GetComponent<ZionDeviceInterface>();
            _currentDevice.Initialize();
            _currentDevice.DisableAudioListener();
            deviceObject.transform.parent = gameObject.transform;
        }

        /// <summary>
        /// Focal length in pixels is half the eye width divided by the tangent of half the field of
        /// view. Example: a width of 1000 at 90° gives 500 / tan 45° = 500, logged as about 8.73
        /// pixels per degree.
        /// </summary>
        private float GetPixelUnitDistance()
        {
            float renderTargetEyeWidth = _currentDevice.GetRenderTargetEyeWidth();
            float monoHfovDegrees = _currentDevice.GetEyeHorizontalFOV();

            float monoHfovRadians = monoHfovDegrees / 2 * Mathf.Deg2Rad;

            float pixelUnitDistance = renderTargetEyeWidth / 2 / Mathf.Tan(monoHfovRadians);

            if (pixelUnitDistance != _lastPixelUnitDistance)
            {
                Logger.DebugLog("renderTargetEyeWidth: " + renderTargetEyeWidth + ", monoHfovDegrees: " + monoHfovDegrees + ", pixels per degree (PPD): " + pixelUnitDistance * TanOneDegree);
            }
            _lastPixelUnitDistance = pixelUnitDistance;


            return pixelUnitDistance;
        }

        public float GetPixelsPerUnit(float distance)
        {
            // Pixels per world unit at the given distance. For example, 500 / 2 = 250.
            return GetPixelUnitDistance() / distance;
        }

        private float GetQuadPixelSize(float width, float distance)
        {
            // The tangent of the half-angle is width / 2 / distance, so the result equals width /
            // distance times the focal distance. For example, width 1, distance 2 and focal
            // distance 500 give 250.
            float halfWidthAngleRads = Mathf.Atan2( width / 2, distance );
            float widthAngleRads = halfWidthAngleRads * 2;
            float screenPixels = Mathf.Tan( widthAngleRads / 2 ) * GetPixelUnitDistance() * 2;

            return screenPixels;
        }

        public RenderableObject.DisplayAsset GetDisplayAssetType(float width, float distance, ICollection<RenderableObject.DisplayAsset> displayAssets)
        {
            if (displayAssets == null || displayAssets.Count == 0)
            {
                return null;
            }

            float quadPixelSize = GetQuadPixelSize(width, distance);

            RenderableObject.DisplayAsset outAtlas = null;

            float minPixelDist = float.PositiveInfinity;
            foreach (RenderableObject.DisplayAsset atlas in displayAssets)
            {
                // Keeps the asset whose width is nearest the quad's pixel size, and the first one
                // on a tie. Example: with widths 256 and 512 and a quad of 300 pixels, 256 wins
                // (44 against 212).
                float pixelDist = Mathf.Abs(atlas.GetWidth() - quadPixelSize);
                if (pixelDist < minPixelDist)
                {
                    minPixelDist = pixelDist;
                    outAtlas = atlas;
                }
            }

            return outAtlas;
        }

        /// <returns>DisplayAsset AtlasInfo. NULL if no result is found</returns>
        public RenderableObject.DisplayAsset GetPosterDisplayAsset(ICollection<RenderableObject.DisplayAsset> displayAssets)
        {
            RenderableObject.DisplayAsset posterDisplayAsset = null;

            foreach (RenderableObject.DisplayAsset asset in displayAssets)
            {
                // Returns the first asset whose type is "image-poster", or null when none matches.
                if (asset.assetType == "image-poster")
                {
                    posterDisplayAsset = asset;
                    break;
                }
            }
            return posterDisplayAsset;
        }
    }
}
