/*
 * An IWidgetLayout whose setup, layout update and clear calls each do nothing.
 */
using UnityEngine;

namespace Elbevan.Zion {
  public class SingleLayout : MonoBehaviour, IWidgetLayout {
    public void Setup (params object[] data)
    {
    }

    public void UpdateLayout ()
    {
    }

    public void Clear ()
    {
    }
  }
}
