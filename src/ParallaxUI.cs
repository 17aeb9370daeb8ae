using UnityEngine;

/// <summary>
/// Shifts a UI element a little against the mouse, around the place PositionMe gave it; a larger
/// ease means a smaller shift. UI space: screen (x, y) is (x, z).
/// </summary>
public class ParallaxUI : MonoBehaviour
{
	public float ease = 50f;
	Vector3 startPos;
	bool initialized;

	public void initialize()
	{
		startPos = transform.localPosition;
		initialized = true;
	}

	void Update()
	{
		if (!initialized || ease == 0)
			return;
		Vector3 mouse = Input.mousePosition - new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
		transform.localPosition = startPos - new Vector3(mouse.x, 0, mouse.y) / ease;
	}
}
