using UnityEngine;

namespace Elbevan 
{
namespace Zion
{
// This should be kept up to date with what is supported
// by both the server and device side.
#if UNITY_LOAD_SCRIPTS
public class GlobalNavButton : MonoBehaviour
#else
public class GlobalNavButton : MonoBehaviour
#endif
{
    public enum GlobalNavButtonType
    {
        home,
        back,
        info,
        sideload,
        allworlds,
        recenter
    }

    public GlobalNavButtonType buttonType;

	private ZionButton button;
	
	void Start () {

        if (buttonType == GlobalNavButtonType.sideload && !ZionSingleton<LocalConfig>.Instance.hasSideLoadContent) {
            gameObject.SetActive(false);
            return;
        }
        else if (buttonType == GlobalNavButtonType.home && !ZionSingleton<LocalConfig>.Instance.showHomeNavLink)
        {
            gameObject.SetActive(false);
            return;
        }

        ZionSingleton<ZionWhitelist>.Instance.AddWhitelistOverride(gameObject);
		button = GetComponent<ZionButton>();
		button.onPointerClickCallback += OnClick;

        if (buttonType == GlobalNavButtonType.recenter && !ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().showResetOrientation() ) {
            gameObject.SetActive(false);
            return;
        }
    }

    private void OnClick(ZionButton button)
    {
        switch (buttonType)
        {
            case GlobalNavButtonType.back:
				ZionSingleton<ZionController>.Instance.currentBackPressedHandler();
                break;
            case GlobalNavButtonType.home:
				ZionSingleton<ZionController>.Instance.NavigateHome();
                break;
            case GlobalNavButtonType.sideload:
			// Show the sideloaded world through the messaging framework
			ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.ShowSideloadWorld,
				ZionMessageFormat.LaunchReferrer, "web");

            break;
            case GlobalNavButtonType.info:
                ZionSingleton<ZionLobbyManager>.Instance.InfoDialog();
                break;
            case GlobalNavButtonType.allworlds:
                if (GetComponent<ZionGlobalModalAllWorlds>() != null)
                    GetComponent<ZionGlobalModalAllWorlds>().ShowAllWorlds();

                break;
            case GlobalNavButtonType.recenter:
                ZionDeviceInterface device = ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice();
                device.Recenter();
                device.SetYawOffsetAbsolute(0);
                break;
            default:
                break;

        }
    }
}
}
}
