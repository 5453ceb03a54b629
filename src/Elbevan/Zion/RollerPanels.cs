using UnityEngine;

namespace Elbevan.Zion
{
	/// <summary>
	/// Parent of the lobby's roller panels: hovering one panel makes it the only active one.
	/// </summary>
	public class RollerPanels : MonoBehaviour
	{
		public void ActivatePanels(RollerPanel panel)
		{
			foreach (RollerPanel p in GetComponentsInChildren<RollerPanel>(true))
				p.ActivatePanel(p == panel);
		}

		public void ActivatePanels(bool active)
		{
			foreach (RollerPanel p in GetComponentsInChildren<RollerPanel>(true))
				p.ActivatePanel(active);
		}
	}
}
