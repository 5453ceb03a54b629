using UnityEngine;

namespace Elbevan
{
namespace Zion
{

#if UNITY_LOAD_SCRIPTS
public class CallDebugMenuTarget : MonoBehaviour
#else
public class CallDebugMenuTarget : MonoBehaviour
#endif
{
    public GameObject debugUi;
    private ZionButton button;
    private ArcLayout parentArc; //Layout dots

    private void Awake()
    {
        parentArc = transform.parent.GetComponent<ArcLayout>();
    }

    private void Start()
    {
        ZionSingleton<ZionWhitelist>.Instance.AddWhitelistOverride(gameObject);
        if (ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().showDebugButton() == false)
        {
            gameObject.SetActive(false);
            if (parentArc != null)
            {
                parentArc.CollectImmediateChildren();
                parentArc.UpdatePositions();
            }
            return;
        }
        button = GetComponent<ZionButton>();
        button.gazeTimeoutOverride = 1.5f;
        button.onPointerClickCallback += TargetOnClick;        
    }

    // This is a callback bound to the button that opens the debug menu.
    public void TargetOnClick(ZionButton button)
    {
        ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick,
            ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionDebugMenuUnlock);
        debugUi.SetActive(true);
        gameObject.SetActive(false);
        ZionSingleton<ZionController>.Instance.DebugMode = true;
        if (parentArc != null)
        {
            parentArc.CollectImmediateChildren();
            parentArc.UpdatePositions();
        }

    }
}

}
}
