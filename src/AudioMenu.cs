using UnityEngine;

/// <summary>
/// Audio options page; Apply stores the sliders as MusicVolume and SoundVolume.
/// </summary>
public class AudioMenu : MonoBehaviour
{
	public OptionsSlider musicSlider;
	public OptionsSlider soundSlider;
}
