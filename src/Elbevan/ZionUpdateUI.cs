using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Elbevan
{
namespace Zion
{

#if UNITY_LOAD_SCRIPTS
public class ZionUpdateUI : ZionSingleton<ZionUpdateUI>
#else
public class ZionUpdateUI : ZionSingleton<ZionUpdateUI>
#endif
{
   public void UpdatePixelsPerUnit(Transform root)
    {
        Dictionary<CanvasScaler, bool> canvasUsed = new Dictionary<CanvasScaler, bool>();

        Text[] textComps = root.GetComponentsInChildren<Text>(true);
        foreach (Text t in textComps)
        {
            CanvasScaler scaler = null;
            for (Transform p = t.gameObject.transform; p != null; p = p.parent)
            {
                scaler = p.GetComponent<CanvasScaler>();
                if (scaler != null)
                {
                    break;
                }
            }
            if (scaler != null && canvasUsed.ContainsKey(scaler) == false)
            {
                canvasUsed[scaler] = true;

                Transform xform = scaler.gameObject.transform;
                float distance = xform.position.magnitude;
                float ppu = ZionSingleton<ZionDeviceManager>.Instance.GetPixelsPerUnit(distance);
                for (Transform p = xform; p != null; p = p.parent)
                {
                    ppu *= p.localScale.x;
                }
                scaler.dynamicPixelsPerUnit = ppu;
            }
        }
    }
}

}
}
