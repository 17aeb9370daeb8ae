using UnityEngine;

/// <summary>
/// Area on layer 12 that gives the characters standing in it an endless effect. CharBase.checkGround
/// finds it and activates type with this modifier and interval, and removes it on leaving.
/// </summary>
public class AreaEffect : MonoBehaviour
{
	public CharacterEffectType type;
	public float modifier;
	public float interval;
}
