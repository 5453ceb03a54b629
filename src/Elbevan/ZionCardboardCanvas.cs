/*
 * Enables the attached Canvas at startup only when the current device reports it should show 2D
 * buttons.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Elbevan
{
	namespace Zion
	{
		public class ZionCardboardCanvas : MonoBehaviour
		{
			void Start()
			{
				if (ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().Show2DButtons()) {
					GetComponent<Canvas>().enabled = true;
				} else {
					GetComponent<Canvas>().enabled = false;
				}
			}
		}
	}
}
