using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace Elbevan
{
namespace Zion
{
#if UNITY_LOAD_SCRIPTS
public class GalleryScroll : MonoBehaviour, ZionEventInterface, ZionIntValueChangeEventInterface, IPointerExitHandler, IPointerEnterHandler
#else
public class GalleryScroll : MonoBehaviour, ZionEventInterface, ZionIntValueChangeEventInterface, IPointerExitHandler, IPointerEnterHandler
#endif
{
    public GameObject       targetGrid;
    private int             numIndicators = 5;
    public GameObject       dotPrototype;
    public ArcLayout        dotsArc;   // indicators like dots.
    public ArcLayout        arrowsArc;    // navigation arrows.
    public ZionButton       prevButton;
    public ZionButton       nextButton;
    private ZionBehaviors   behaviors;
    private int             activeIndicator;

    private List<GameObject> dotIndicators = new List<GameObject>();

    public string           layoutName = string.Empty;
    public string           markupVersion = string.Empty;

    private bool            onHover = false;

    private ZionGazeInputModule.GlobalSwipeListener swipeListener;
    private JSONTransform   vrTransform = new JSONTransform();
    private JSONTransform   monoTransform = new JSONTransform();
    private bool            vrShowHome;
    private bool            monoShowHome;
    public ZionButton       homeButton;

    void Awake()
    {
        swipeListener = new ZionGazeInputModule.GlobalSwipeListener(OnSwipe);
    }

    void OnEnable()
    {
        ZionSingleton<ZionController>.Instance.zionInputModule.globalSwipeListener += swipeListener;
        ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnVRMode, OnVRMode);
    }

    void OnDisable()
    {
        if (ZionSingleton<ZionController>.HasInstance()) {
            ZionSingleton<ZionController>.Instance.zionInputModule.globalSwipeListener -= swipeListener;
        }
        if (ZionSingleton<ZionMessageCenter>.HasInstance()) {
            ZionSingleton<ZionMessageCenter>.Instance.RemoveMessageHandler(ZionMessageFormat.OnVRMode, OnVRMode);
        }
    }
    
    void Start()
    {
        prevButton.onPointerClickCallback = PrevClicked;
        nextButton.onPointerClickCallback = NextClicked;
        prevButton.gazeTimeoutOverride = 0.5f;
        nextButton.gazeTimeoutOverride = 0.5f;
    }

    public void SetIndicators(int count, int activeIndex)
    {
        numIndicators = count;
        if (numIndicators < 0) {
            numIndicators = 0;
        }
        activeIndicator = activeIndex;
        if (activeIndicator < 0) {
            activeIndicator = 0;
        } else if (activeIndicator > numIndicators - 1) {
            activeIndicator = numIndicators - 1;
        }
        UpdateIndicators();
    }

    private void PrevClicked(ZionButton b)
    {
        if (activeIndicator > 0)
        {
            activeIndicator--;
            HighlightActiveIndicator();
            FireValueChangeEvent();

            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick,
                ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionGalleryScrollPrevious,
                ZionMessageFormat.UsageInfoLayoutName, layoutName,
                ZionMessageFormat.UsageInfoMarkupVersion, markupVersion);
        }
    }

    private void NextClicked(ZionButton b)
    {
        if (activeIndicator < numIndicators - 1)
        {
            activeIndicator++;
            HighlightActiveIndicator();
            FireValueChangeEvent();

            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick,
                ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionGalleryScrollNext,
                ZionMessageFormat.UsageInfoLayoutName, layoutName,
                ZionMessageFormat.UsageInfoMarkupVersion, markupVersion);
        }
    }

    public void TargetIndexClicked(int i)
    {
        if (i >= 0 && i < numIndicators)
        {
            activeIndicator = i;
            HighlightActiveIndicator();
            FireValueChangeEvent();

            ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventClick,
                ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionGalleryScrollJump, 
                ZionMessageFormat.UsageInfoIndex, activeIndicator,
                ZionMessageFormat.UsageInfoLayoutName, layoutName,
                ZionMessageFormat.UsageInfoMarkupVersion, markupVersion);
        }
    }

    public void TargetIndexInit(int i)
    {
        if (i >= 0 && i < numIndicators) {
            activeIndicator = i;
            HighlightActiveIndicator();
            FireValueChangeEvent();
        }
    }

     
    public int GetActivePosition()
    {
        return activeIndicator;
    }

    public int IntValueChangeEventGetValue()
    {
        return activeIndicator;
    }

    public int IntValueChangeEventGetMax()
    {
        return numIndicators;
    }

    private void FireValueChangeEvent()
    {
        if (behaviors != null)
        {
            ZionEvent ev = new ZionEvent();
            ev.type = ZionEvent.OnValueChangeEvent;
            ev.source = this;
            behaviors.HandleEvent(ev);
        }
    }


    public void HighlightActiveIndicator()
    {
        for (int i = 0; i < dotIndicators.Count; i++)
        {
            GalleryScrollDot gsd = dotIndicators[i].GetComponent<GalleryScrollDot>();
            gsd.SetActive(i == activeIndicator);
            gsd.HighlightDot(i == activeIndicator || onHover);
            gsd.HighlightTitle(i == activeIndicator);
        }

        if (activeIndicator == 0)
        {
            prevButton.GetComponent<Collider>().enabled = false;
            prevButton.GetComponent<Renderer>().material.color = Color.grey;
        } else
        {
            prevButton.GetComponent<Collider>().enabled = true;
            prevButton.GetComponent<Renderer>().material.color = Color.white;
        }

        if (activeIndicator == numIndicators -1)
        {
            nextButton.GetComponent<Collider>().enabled = false;
            nextButton.GetComponent<Renderer>().material.color = Color.grey;
        }
        else
        {
            nextButton.GetComponent<Collider>().enabled = true;
            nextButton.GetComponent<Renderer>().material.color = Color.white;
        }
    }

    public void UpdateIndicators()
    {
        ClearIndicators();
        dotPrototype.SetActive(true);

        List<BoxCollider> dotColliders = new List<BoxCollider>();
        for (int i = 0; i < numIndicators; i++)
        {
            GameObject dotObject = GameObject.Instantiate(dotPrototype);
            dotObject.transform.SetParent(dotsArc.transform);
            dotObject.transform.localScale = dotPrototype.transform.localScale;

            GalleryScrollDot gsd = dotObject.GetComponent<GalleryScrollDot>();
            gsd.Init(this, i);
            dotColliders.Add(gsd.dotButton.GetComponent<BoxCollider>());

            dotIndicators.Add(dotObject);
        }
        dotPrototype.SetActive(false);

        dotsArc.steps = numIndicators;
        dotsArc.UpdateLayout();

        arrowsArc.spread = dotsArc.spread * numIndicators + 2;
        arrowsArc.UpdatePositions();
        
        ExpandCollider(GetComponent<BoxCollider>(), dotColliders);

        HighlightActiveIndicator();
    }

    private void ClearIndicators()
    {
        for (int i = dotIndicators.Count - 1; i >= 0; i--)
        {
            dotIndicators[i].transform.SetParent(ZionSingleton<ZionObjectPool>.Instance.transform);
            dotIndicators[i].transform.localPosition = Vector3.zero;
            if (dotIndicators[i].GetComponent<Renderer>() != null)
            {
                Material dotMat = dotIndicators[i].GetComponent<Renderer>().material;
                DOTween.Kill(dotMat);
            }
            Destroy(dotIndicators[i]);
        }
        dotIndicators.Clear();
    }

    public void AttachBehaviors(ZionBehaviors theBehaviors)
    {
        behaviors = theBehaviors;
        numIndicators = 3;
        activeIndicator = (int) Mathf.Floor(numIndicators / 2.0f);
    }

    public void ApplyHighlightColorsAndTitles()
    {
        if (targetGrid != null && targetGrid.GetComponent<ArcLayout>() != null)
        {
            ArcLayout gridLayout = targetGrid.GetComponent<ArcLayout>();
            ZionContainerMosaic[] containers = gridLayout.GetComponentsInChildren<ZionContainerMosaic>();
            for (int i = 0; i < numIndicators; i++)
            {
                GalleryScrollDot gsd = dotIndicators[i].GetComponent<GalleryScrollDot>();
                if (i < containers.Length)
                {
                    gsd.highlightColor = containers[i].streamMosaic.highlightColor;
                    gsd.title = containers[i].streamMosaic.headerText.text;
                }
                gsd.HighlightDot(true);
            }
            EnableDots(true, 0.0f);
        }
    }

    public void OnPointerEnter(PointerEventData data)
    {
        EnableDots(true, 0.0f);
        onHover = true;
    }

    public void OnPointerExit(PointerEventData data)
    {
        EnableDots(false, 0.0f);
        onHover = false;
    }

    private void EnableDots(bool enable, float delay, float delayIncrement = 0.05f)
    {
        foreach (GameObject dot in dotIndicators)
        {
            dot.GetComponent<GalleryScrollDot>().ShowTitle(enable, delay);
            dot.GetComponent<GalleryScrollDot>().HighlightDot(enable, delay);
            delay += delayIncrement;
        }
    }

    private void ExpandCollider(
        BoxCollider targetCollider,
        List<BoxCollider> colliders)
    {
        if (colliders.Count == 0) {
            return;
        }
        Bounds finalBounds = new Bounds(transform.position, Vector3.zero);
        
        // We want a collider super tall to catch eye gaze, but very flat to catch the title hovers
        foreach(BoxCollider coll in colliders)
        {
            Bounds boundsCopy = coll.bounds;
            boundsCopy.size = new Vector3(1.3f, 0.5f, 0.0f);     
            finalBounds.Encapsulate(boundsCopy);
        }

        Vector3 localSize = transform.InverseTransformVector(finalBounds.size);
        Vector3 localCenter = new Vector3(0,-1,0.5f);
        localSize.y = 4;
        
        targetCollider.size = localSize;
        targetCollider.center = localCenter;
    }

    public void SetupVRState(JSONTransform xform, bool showHome)
    {
        vrTransform = xform;
        vrShowHome = showHome;
        if (ZionSingleton<ZionController>.Instance.vrmode)
        {
            GetComponent<ConfigurableTransform>().JSONSetupV2(vrTransform);
            homeButton.gameObject.SetActive(vrShowHome);            
        }        
    }
    public void ResetVRState()
    {
        GetComponent<ConfigurableTransform>().ResetTransform();
        vrShowHome = false;
    }

    public void SetupMonoState(JSONTransform xform, bool showHome)
    {
        monoTransform = xform;
        monoShowHome = showHome;
        if (!ZionSingleton<ZionController>.Instance.vrmode)
        {
            GetComponent<ConfigurableTransform>().JSONSetupV2(monoTransform);
            homeButton.gameObject.SetActive(monoShowHome);
        }
    }
    public void ResetMonoState()
    {
        GetComponent<ConfigurableTransform>().ResetTransform();
        monoShowHome = false;
    }

    public void OnVRMode(string messageType, Dictionary<string,object> jsonDict)
    {
        bool isVR = (bool)jsonDict[ZionMessageFormat.VRMode];

        // Disable indicator highlights while this change happens.
        // These are tween-enabled and perform badly otherwise.
        EnableDots(false, 0.0f);        
        
        if (isVR)
        {
            GetComponent<ConfigurableTransform>().JSONSetupV2(vrTransform);
            homeButton.gameObject.SetActive(vrShowHome);
            ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().ResetClampRotationDegrees();           
            return;
        }
        else
        {
            GetComponent<ConfigurableTransform>().JSONSetupV2(monoTransform);
            homeButton.gameObject.SetActive(monoShowHome);
            ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().SetClampRotationDegrees(0);
            return;
        }
    }

    public void OnSwipe(SwipeDirection direction)
    {
        switch (direction)
        {
            case SwipeDirection.Left:
                PrevClicked(null);
                break;
            case SwipeDirection.Right:
                NextClicked(null);
                break;
        }
    }
}

}
}
