/*
 * A serializable timed effect an item applies, listed per item in InvItem.effects.
 */
using System;

[Serializable]
public class InvItemEffect
{
	public CharacterEffectType type;
	public float startDelay;
	public float timeElapsed;
	public float duration;
	public float modifier;
	public float interval;
	public bool stopsBleeding;
	public bool stopsPoison;
}
