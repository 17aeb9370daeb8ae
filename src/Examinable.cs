using UnityEngine;

/// <summary>
/// An object the player can look at: examining it shows its description over the player, as often
/// as asked. examined is saved with the Item.
/// </summary>
public class Examinable : MonoBehaviour
{
	public string text;
	public bool examined;

	public void examine ()
	{
		examined = true;
		Core.Player.displayMessage (Language.Get (text, "Objects"));
	}
}
