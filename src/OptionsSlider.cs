using UnityEngine;

/// <summary>
/// Horizontal options slider: holding the left button over its collider moves the knob and sets
/// Magnitude between 0 (left end) and 1 (right end). With playerPrefsKey set (the gamma box) the
/// value is stored at once; the volume sliders wait for Apply, but set their mixer volume (mixerVolume)
/// as they move and when reverted.
/// </summary>
public class OptionsSlider : MonoBehaviour
{
	public Transform button;
	public string playerPrefsKey;
	public string mixerVolume;

	float magnitude;

	public float Magnitude
	{
		get { return magnitude; }
		set
		{
			magnitude = Mathf.Clamp01(value);
			float width = GetComponent<Collider>().bounds.size.x;
			button.localPosition = new Vector3((magnitude - 0.5f) * width, button.localPosition.y, button.localPosition.z);
			if (!string.IsNullOrEmpty(mixerVolume))
				Core.Controller.masterMixer.SetFloat(mixerVolume, magnitude);
		}
	}

	// Magnitude may be set while the slider is hidden, so the knob is placed again when shown.
	void OnEnable()
	{
		Magnitude = magnitude;
	}

	void Update()
	{
		RaycastHit hit;
		if (Input.GetMouseButton(0) && GetComponent<Collider>().Raycast(Core.CamUI.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition), out hit, 2000))
		{
			Bounds bounds = GetComponent<Collider>().bounds;
			Magnitude = (hit.point.x - bounds.min.x) / bounds.size.x;
			if (!string.IsNullOrEmpty(playerPrefsKey))
				PlayerPrefs.SetFloat(playerPrefsKey, Magnitude);
			Core.UI.mainMenu.checkForChangedSettings();
		}
	}
}
