using UnityEngine;

/// <summary>
/// Spins the attached RectTransform clockwise at a fixed rate, independent of frame rate.
/// </summary>
public class DoormanSpinner : MonoBehaviour {
	private RectTransform _rectTransform;

	// Use this for initialization
	void Start () {
		_rectTransform = GetComponent<RectTransform>();
	}

	// Update is called once per frame
	void Update () {
		// 180 degrees per second, so one full turn every two seconds.
		float degreesPerSecond = 60 * 3;
		_rectTransform.Rotate(new Vector3(0,0,-degreesPerSecond * Time.deltaTime));
	}
}
