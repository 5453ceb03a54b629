using UnityEngine;
using DG.Tweening;

namespace Elbevan
{
namespace Zion
{

#if UNITY_LOAD_SCRIPTS
public class GalleryScrollDot : MonoBehaviour
#else
public class GalleryScrollDot : MonoBehaviour
#endif
{
    private GalleryScroll   galleryScroll;
    private int             dotIndex;
    public ZionButton       dotButton;
    private bool            isActive = false;
    public TextMesh         titleMesh;
    private string          _title;
    private Color			defaultColor = Color.white;
	public Color			highlightColor = Color.red;

    public string title
    {
        get { return _title; }
        set {
            _title = value;
            titleMesh.text = _title;
        }
    }

    public void Init(GalleryScroll gs, int index)
    {
        galleryScroll = gs;
        dotIndex = index;

        dotButton.gazeTimeoutOverride = 1.0f;
        dotButton.onPointerEnterCallback = DotEnter;
        dotButton.onPointerExitCallback = DotExit;
        dotButton.onPointerClickCallback = DotClick;
    }

    public void SetActive(bool isActive)
    {
        dotButton.gameObject.GetComponent<Collider>().enabled = !isActive;
        dotButton.GetComponent<ZionGalleryIndicator>().IsCurrent(isActive);
        this.isActive = isActive;
    }

    public void ShowTitle(bool isVisible, float delay=0.0f)
    {
        Material titleMat = titleMesh.GetComponent<Renderer>().material;
        if (DOTween.IsTweening(titleMat))
        {
            DOTween.Kill(titleMat);
        }
        HighlightTitle(isActive, delay);
        if (isVisible && ZionSingleton<ZionController>.Instance.vrmode)
        {
            titleMesh.GetComponent<Renderer>().enabled = true;
            titleMat.DOFade(1, 0.5f).SetDelay(delay);
        }
        else
        {
            titleMat.DOFade(0, 0.5f).SetDelay(delay).OnComplete(() => {
                if (titleMesh != null)
                {
                    titleMesh.GetComponent<Renderer>().enabled = false;
                }
            });
        }
    }

    public void HighlightDot(bool highlight, float delay = 0.0f)
    {

        Color dotColor = highlightColor;

        if(ZionSingleton<ZionController>.Instance.vrmode == false ||
            (!highlight && !isActive)) {
			
            dotColor = defaultColor;
        }
        
        dotButton.gameObject.GetComponent<Renderer>().material.DOColor(dotColor, 0.5f).SetDelay(delay);
    }

    public void HighlightTitle(bool highlight, float delay = 0.0f)
    {
        Material titleMat = titleMesh.GetComponent<Renderer>().material;

        Color newColor = (highlight ? Color.white : Color.grey);
        titleMat.DOColor(newColor, 0.5f).SetDelay(delay);
    }

    private void DotEnter(ZionButton button) {
        HighlightTitle(true);
    }

    private void DotExit(ZionButton button)
    {
        HighlightTitle(isActive);
    }

    private void DotClick(ZionButton button)
    {
        if (galleryScroll != null)
        {
            galleryScroll.TargetIndexClicked(dotIndex);
        }
    }
}

}
}
