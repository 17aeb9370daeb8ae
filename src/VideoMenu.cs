using UnityEngine;

/// <summary>
/// Video options page. The dest* values hold the player's picks until Apply writes them to
/// PlayerPrefs.
/// </summary>
public class VideoMenu : MonoBehaviour
{
	/// <summary>
	/// Stored in PlayerPrefs as its number.
	/// </summary>
	public enum PostFXQuality
	{
		Low = 0,
		High = 1,
	}

	public Button Button;
	public PostFXQuality postFXQuality;
	public tk2dTextMesh PostFXQualityText;
	public tk2dTextMesh LanguageText;
	public tk2dTextMesh VsyncText;
	public tk2dTextMesh FullscreenText;
	public int destVsync;
	public int destFulscreen;
	public string destLanguageCode = string.Empty;
	public GameObject resolutionsMenu;
	public GameObject currentResolutionText;

	/// <summary>
	/// Runs on the first opening, after MainMenu.Start has read postFXQuality. The resolution list
	/// gets one copy of the current-resolution button per screen resolution, 30 apart; its
	/// setResolution applies that resolution.
	/// </summary>
	void Start()
	{
		destVsync = PlayerPrefs.GetInt("Vsync");
		destFulscreen = PlayerPrefs.GetInt("Fullscreen");
		destLanguageCode = PlayerPrefs.GetString("LanguageCode");
		PostFXQualityText.text = Language.Get(postFXQuality.ToString(), "UI");
		LanguageText.text = Language.Get(destLanguageCode, "UI");
		refreshVsyncText();
		refreshFullscreenText();

		currentResolutionText.GetComponent<tk2dTextMesh>().text = Screen.width + "x" + Screen.height;
		Resolution[] resolutions = Screen.resolutions;
		for (int i = 0; i < resolutions.Length; i++)
		{
			GameObject entry = Instantiate(currentResolutionText);
			entry.transform.parent = resolutionsMenu.transform;
			entry.transform.localPosition = new Vector3(0, 0, -i * 30);
			entry.GetComponent<Button>().resolution = resolutions[i];
			entry.GetComponent<tk2dTextMesh>().text = resolutions[i].width + "x" + resolutions[i].height;
		}
		resolutionsMenu.SetActive(false);
	}

	public void refreshVsyncText()
	{
		VsyncText.text = Language.Get(destVsync == 1 ? "On" : "Off", "UI");
	}

	public void refreshFullscreenText()
	{
		FullscreenText.text = Language.Get(destFulscreen == 1 ? "On" : "Off", "UI");
	}

	public void setPostFXQuality()
	{
		QualitySettings.SetQualityLevel(postFXQuality.GetHashCode());
	}
}
