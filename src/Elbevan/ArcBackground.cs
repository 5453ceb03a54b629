using UnityEngine;
using System;

namespace Elbevan 
{
namespace Zion 
{

[RequireComponent(typeof(ArcLayout))]
public class ArcBackground : MonoBehaviour
{
    public GameObject backgroundPanel;
    public GameObject highlightBar;

    // Default
    private float aspectRatio = 1;

    public void SetSize(string size)
    {
        // Expects exactly two space-separated numbers, width then height. Any other count leaves
        // the transforms and aspect ratio unchanged; an unparsable number throws.
        var dims = size.Split(' ');
        if(dims.Length == 2)
        {
            var w   = Convert.ToSingle(dims[0], System.Globalization.CultureInfo.InvariantCulture);
            var h   = Convert.ToSingle(dims[1], System.Globalization.CultureInfo.InvariantCulture);

            // Setup transform	
            backgroundPanel.transform.localScale = new Vector3(h, h, backgroundPanel.transform.localScale.z);
            highlightBar.transform.localScale = new Vector3(h, highlightBar.transform.localScale.y, highlightBar.transform.localScale.z);
            // Note that in mono mode, the highlight bar doesn't match with the background panel.
            // This code moves the highlight bar down to fit with the bottom of the panel.
            float offset = -h / 2 - highlightBar.transform.localScale.y / 2;
            // Offset is -h/2 minus half the bar's height, so the bar's top edge meets the panel's
            // bottom edge. Example: h = 2, bar height 0.2 gives y = -1.1.
            highlightBar.transform.localPosition = new Vector3(highlightBar.transform.localPosition.x, offset, highlightBar.transform.localPosition.z);

            // Set aspect ratio to scale image properly
            aspectRatio = w / h;
        }
    }

    public void SetHighlightColour(Color colour)
    {
        // Both renderers take the same colour.
        backgroundPanel.GetComponent<Renderer>().material.color = colour;
        highlightBar.GetComponent<Renderer>().material.color = colour;
    }

    /// <summary>
    /// Uses the aspect ratio from the last successful SetSize, or 1 if none, so call SetSize first.
    /// </summary>
    public void SetParams(float radius)
    {
        backgroundPanel.GetComponent<ArcPanel>().UpdateParams(radius, aspectRatio);
        highlightBar.GetComponent<ArcPanel>().UpdateParams(radius, aspectRatio);
    }
}

}
}
