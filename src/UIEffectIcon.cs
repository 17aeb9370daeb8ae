/*
 * Shows a character effect's icon as "eff_<type>_1" and gives the time indicator the same sprite
 * name with its last character replaced by "0".
 */
using UnityEngine;

public class UIEffectIcon : MonoBehaviour
{
	public tk2dSprite sprite;

	public tk2dClippedSprite timeIndicator;

	public CharacterEffect characterEffect;

	public void initialize(CharacterEffect effect)
	{
		characterEffect = effect;
		sprite.SetSprite("eff_" + effect.type + "_1");
		timeIndicator.SetSprite(sprite.CurrentSprite.name.Substring(0, sprite.CurrentSprite.name.Length - 1) + "0");
	}
}
