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
            CanvasScaler c = null;
            GameObject canvasGO = null;
            for (Transform p = t.gameObject.transform; p != null; p = p.parent)
            {
                c = p.GetComponent<CanvasScaler>();
                if (c != null)
                {
                    break;
                }
            }
            if (c != null && canvasUsed.ContainsKey(c) == false)
            {
                canvasUsed[c] = true;

                Transform xform = c.gameObject.transform;
                float distance = xform.position.magnitude;
                float ppu = ZionSingleton<ZionDeviceManager>.Instance.GetPixelsPerUnit(distance);
                for (Transform p = xform; p != null; p = p.parent)
                {
                    ppu *= p.localScale.x;
                }
                c.dynamicPixelsPerUnit = ppu;
            }
        }
    }
}

}
}
