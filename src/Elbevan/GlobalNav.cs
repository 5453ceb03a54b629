using UnityEngine;

namespace Elbevan
{
namespace Zion
{

#if UNITY_LOAD_SCRIPTS
public class GlobalNav : MonoBehaviour
#else
public class GlobalNav : MonoBehaviour
#endif
{
    public GlobalNavControls globalNavTarget;
    public GameObject globalNavControls;
    private ZionDeviceInterface currentDeviceInterface;

    void Awake()
    {
		currentDeviceInterface = ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice();
		if (currentDeviceInterface.HasPositionalTracking()) {
            // Position the content elements at home
            globalNavTarget.SetPositionalVRMode();
            globalNavControls.transform.localRotation = Quaternion.identity;
            globalNavControls.transform.localPosition = new Vector3(0, 0, 12);

            // Turn off the FollowGaze component for global nav
            GetComponent<FollowGazeYaw>().enabled = false;
        }
    }

    void Update()
    {
        // If we are tracking position, update our controls position to match the device.
        if (currentDeviceInterface.HasPositionalTracking()) {
            transform.position = (currentDeviceInterface.centerCameraWorldOrigin);
        }
    }

    public void ExpandControls()
    {
        transform.eulerAngles = new Vector3(currentDeviceInterface.centerCameraWorldOrientation.eulerAngles.x,
			currentDeviceInterface.centerCameraWorldOrientation.eulerAngles.y,
			0);

        globalNavTarget.Expand(0.5f);
    }
}

}
}
