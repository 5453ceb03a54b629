/*
 * Makes clicking the assigned info button open the lobby manager's info dialog, hooking the
 * callback in Start.
 */
using UnityEngine;

namespace Elbevan
{
	namespace Zion
	{
		public class ZionInfoButton : MonoBehaviour
		{
			public ZionButton infoButton;

			// Use this for initialization
			void Start ()
			{
				infoButton.onPointerClickCallback = InfoButtonClick;
			}

			void InfoButtonClick (ZionButton button)
			{
				ZionSingleton<ZionLobbyManager>.Instance.InfoDialog();
			}
		}
	}
}
