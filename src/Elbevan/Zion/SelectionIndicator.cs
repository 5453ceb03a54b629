using UnityEngine;
using UnityEngine.UI;

namespace Elbevan.Zion
{
    /// <summary>
    /// The pooled dwell indicator a ZionButton puts over itself while the gaze rests on it; the
    /// button fills its Image as the gaze timeout runs and scales it for the shape.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class SelectionIndicator : MonoBehaviour
    {
        public enum IndicatorShape { pill, circlefilled, circle, rectangle }

        public IndicatorShape indicatorShape;
    }
}
