/*
 * For an active profile, shows the localized profile label with its id on this text mesh and
 * reveals the day counter text.
 */
using UnityEngine;
using Pathfinding;

public class GameProfileBtn : MonoBehaviour
{

	public GameProfile profile;
	public tk2dTextMesh dayText;

	private void Start()
	{
		if (profile.Active)
		{
			GetComponent<tk2dTextMesh>().text = Language.Get("Profile", "UI") + " " + profile.id;
			dayText.gameObject.SetActive(true);
			dayText.text = Language.Get("Day", "UI") + ": " + profile.day;
		}
	}
}
