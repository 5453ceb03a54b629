using UnityEngine;

namespace Elbevan.Zion
{
	/// <summary>
	/// Camera effect against the black smear of some OLED displays (ZionDeviceInterface adds it to
	/// each camera). It only changes how the camera renders, and nothing is set on it.
	/// </summary>
	public class BlackSmearCorrectionEffect : MonoBehaviour
	{
	}
}
