/*
 * Sets render queues on Awake: an Image, LocalizableText or Text receives the first queue value,
 * otherwise each renderer material receives the queue at its own index.
 */
using UnityEngine;
using Elbevan.Zion;
using UnityEngine.UI;

[AddComponentMenu("Rendering/SetRenderQueue")]
public class SetRenderQueue : MonoBehaviour
{
  [SerializeField]
  protected int[]		m_queues = new int[]{3000};

  protected void	Awake()
  {
    if (GetComponent<Image> () != null) {
      GetComponent<Image> ().material.renderQueue = m_queues [0];
    } else if (GetComponent<LocalizableText> () != null) {
      GetComponent<LocalizableText> ().alterMaterialRenderQueue (m_queues [0]);
    } else if (GetComponent<Text>() != null) {
      GetComponent<Text>().material.renderQueue = m_queues[0];
    } else {
      Material[] materials = GetComponent<Renderer>().materials;
      // Stops at the shorter array, leaving extra materials unchanged.
      for (int i = 0; i < materials.Length && i < m_queues.Length; ++i) {
        materials[i].renderQueue = m_queues[i];
      }
    }
  }
}
