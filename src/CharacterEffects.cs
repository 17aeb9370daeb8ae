/*
 * Keeps the list of effects active on a character and allows only one effect per type. Each
 * activate overload builds an InvItemEffect, deletes any existing effect of that type, then adds
 * and initializes a new CharacterEffect component. Removal goes through CharacterEffect.remove,
 * which undoes the change and destroys the component. SaveState records each effect's type,
 * duration, modifier, interval and timeElapsed, and replays them through activate so a restored
 * effect continues its countdown.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterEffects : MonoBehaviour
{

	public List<CharacterEffect> activeEffects;
	
	public void activate(InvItemEffect effect)
	{
		// Effects of the same type replace each other rather than stack. For example, a new speed
		// effect cancels the old one before its own modifier is set.
		this.deleteThisTypeOfEffect(effect);
		// Checks that this component still exists, since Unity treats destroyed components as
		// null.
		if (this != null)
		{
			CharacterEffect characterEffect = base.gameObject.AddComponent<CharacterEffect>();
			characterEffect.initialize(effect);
			this.activeEffects.Add(characterEffect);
		}
	}
	
	/// <summary>
	/// Only type, duration and modifier are carried over. Interval, timeElapsed and the cure flags
	/// start from InvItemEffect's defaults.
	/// </summary>
	public void activate(CharacterEffect _effect)
	{
		InvItemEffect invItemEffect = new InvItemEffect();
		invItemEffect.type = _effect.type;
		invItemEffect.duration = _effect.duration;
		invItemEffect.modifier = _effect.modifier;
		this.activate(invItemEffect);
	}

	public void activate(CharacterEffectType type, float duration, float modifier)
	{
		InvItemEffect invItemEffect = new InvItemEffect();
		invItemEffect.type = type;
		invItemEffect.duration = duration;
		invItemEffect.modifier = modifier;
		this.activate(invItemEffect);
	}

	/// <summary>
	/// Passing timeElapsed lets a restored effect resume its countdown instead of starting over. It
	/// also lets an immobilise effect keep its already-adjusted duration.
	/// </summary>
	public void activate(CharacterEffectType type, float duration, float modifier, float interval, float timeElapsed)
	{
		InvItemEffect invItemEffect = new InvItemEffect();
		invItemEffect.type = type;
		invItemEffect.timeElapsed = timeElapsed;
		invItemEffect.interval = interval;
		invItemEffect.duration = duration;
		invItemEffect.modifier = modifier;
		this.activate(invItemEffect);
	}

	/// <summary>
	/// Each remove call destroys its component but leaves activeEffects alone, so the list is
	/// cleared afterwards in one step.
	/// </summary>
	public void removeAllEffects()
	{
		for (int index = 0; index < this.activeEffects.Count; index++)
		{
			this.activeEffects[index].remove();
		}
		this.activeEffects.Clear();
	}

	public void deleteThisTypeOfEffect(InvItemEffect effect)
	{
		for (int index = 0; index < this.activeEffects.Count; index++)
		{
			if (this.activeEffects[index].type == effect.type)
			{
				CharacterEffect characterEffect = this.activeEffects[index];
				characterEffect.remove();
				this.activeEffects.Remove(characterEffect);
				Destroy(characterEffect);
			}
		}
	}

	public void deleteThisTypeOfEffect(CharacterEffectType type)
	{
		for (int index = 0; index < this.activeEffects.Count; index++)
		{
			if (this.activeEffects[index].type == type)
			{
				CharacterEffect characterEffect = this.activeEffects[index];
				characterEffect.remove();
				this.activeEffects.Remove(characterEffect);
				Destroy(characterEffect);
			}
		}
	}

	/// <summary>
	/// Scans the list and returns true as soon as any active effect has the given type.
	/// </summary>
	public bool hasEffectType(CharacterEffectType type)
	{
		for (int index = 0; index < this.activeEffects.Count; index++)
		{
			if (this.activeEffects[index].type == type)
			{
				return true;
			}
		}
		return false;
	}
	
	public class SaveState
	{
		
		public List<CharacterEffects.SaveState.SavedEffect> effects = new List<CharacterEffects.SaveState.SavedEffect>();

		public SaveState()
		{
		}

		public SaveState(CharacterEffects characterEffects)
		{
			for (int index = 0; index < characterEffects.activeEffects.Count; index++)
			{
				this.effects.Add(new CharacterEffects.SaveState.SavedEffect(characterEffects.activeEffects[index]));
			}
		}

		/// <summary>
		/// Saved effects are activated in order, so if a type appears twice, only the last saved
		/// one survives.
		/// </summary>
		public void loadValues(CharacterEffects characterEffects)
		{
			for (int index = 0; index < this.effects.Count; index++)
			{
				characterEffects.activate(this.effects[index].type, this.effects[index].duration, this.effects[index].modifier, this.effects[index].interval, this.effects[index].timeElapsed);
			}
		}
		
		public class SavedEffect
		{
			
			public CharacterEffectType type;
			
			public float duration;
			
			public float modifier;
			
			public float interval;
			
			public float timeElapsed;

			public SavedEffect()
			{
			}

			public SavedEffect(CharacterEffect characterEffect)
			{
				this.type = characterEffect.type;
				this.duration = characterEffect.duration;
				this.modifier = characterEffect.modifier;
				this.interval = characterEffect.interval;
				this.timeElapsed = characterEffect.timeElapsed;
			}
		}
	}
}
