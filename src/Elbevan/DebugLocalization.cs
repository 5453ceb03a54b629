using UnityEngine;
using System.Collections.Generic;

namespace Elbevan
{
namespace Zion
{

#if UNITY_LOAD_SCRIPTS
public class DebugLocalization : MonoBehaviour
#else
public class DebugLocalization : MonoBehaviour
#endif
{
    private ZionButton button;
    public ZionModalPrompt debugDialog;
    private ArcLayout parentArc; //Layout dots

    private readonly float displayTime = 2.8f;
    private float accTime = 0.0f;

    private bool isMessageActive = false;    
    IDictionary<ZionStrings, string> pseudoLocalized = new Dictionary<ZionStrings, string>();

    // This flag is supposed to signal whether we 
    // should start the process of displaying the 
    // pseudo localized strings.
    private bool showDialog = false;
    IEnumerator<KeyValuePair<ZionStrings, string>> iter;

    private void Awake()
    {
        parentArc = transform.parent.GetComponent<ArcLayout>();
    }

    void Start()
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

        // Load test strings.
        string lang = ZionSingleton<StringsManager>.Instance.GetCurrentLocale();
        ZionSingleton<StringsManager>.Instance.LoadLocalizedStrings(ref pseudoLocalized, lang);

        iter = pseudoLocalized.GetEnumerator();
    }

    // Display the pseudo localized dialogs
    void Update()
    {
        if (showDialog)
        {

            // In this case, there isn't a message currently being
            // displayed, so show the next one.
            if (!isMessageActive)
            {
                // If the iterator is at the end of the collection,
                // then reset the iterator and this flag.
                if (!iter.MoveNext())
                {
                    showDialog = false;
                    Reset();
                }

                // Else show the next pseudo localized value.
                else
                {
                    string msg = iter.Current.Value;

                    ZionModalPrompt.DialogType dialogType = ZionModalPrompt.DialogType.NoButton;
                    
                    debugDialog.ShowPrompt(msg, ZionSingleton<ZionGaze>.Instance.gazeReticle.transform.position,
                        ZionSingleton<ZionGaze>.Instance.GetUIOrientationNearGaze (),
                        dialogType, null, null);
                    debugDialog.gameObject.SetActive(true);
                    isMessageActive = true;
                }
            }
            else
            {
                if (accTime > displayTime)
                {
                    isMessageActive = false;
                    accTime = 0.0f;
                    debugDialog.HideDialog();
                }
                else
                {
                    accTime += Time.deltaTime;
                }
            }

        }
    }

    void Reset()
    {
        isMessageActive = false;
        iter.Reset();
        accTime = 0.0f;
        debugDialog.HideDialog();
    }

    // This is a callback bound to the button that toggles the pseudo localized dialogs.
    public void TargetOnClick(ZionButton button)
    {
        if (parentArc != null)
        {
            parentArc.CollectImmediateChildren();
            parentArc.UpdatePositions();
        }
        if (showDialog)
        {
            showDialog = false;
            Reset();
        }

        // If the dialog isn't being displayed already,
        // then start the display process.
        else
        {
            showDialog = true;
        }
                
    }
}

}
}
