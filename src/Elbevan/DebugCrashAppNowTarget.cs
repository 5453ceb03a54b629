using UnityEngine;

namespace Elbevan
{
namespace Zion
{

#if UNITY_LOAD_SCRIPTS
public class DebugCrashAppNowTarget : MonoBehaviour
#else
public class DebugCrashAppNowTarget : MonoBehaviour
#endif
{
    private ZionButton button;
    void Start()
    {
        button = GetComponent<ZionButton>();
        button.gazeTimeoutOverride = 3.0f;
        button.onPointerClickCallback += TargetOnClick;
    }

    // This is a callback bound to the button that crashes the app.
    public void TargetOnClick(ZionButton button)
    {
		// Send a crash signal using the messaging framework.
		ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.DebugCrashAppNow);
    }
}

}
}
