/*
 * Holds a dream's settings: time, music and volume, starting health, mode flags and a list of
 * outcomes, each with a transition, an optional end time and a list of effects. Every Effect
 * carries fields for all kinds of effect, and its Type says which kind it is.
 */
using UnityEngine;
using System.Collections.Generic;

public class DreamPreset : MonoBehaviour {

	public int time;
	public bool isRandomDream;
	public string music;
	public float startingHealth;

	public List<Outcome> outcomes = new List<Outcome>();
	public float musicVolume=1f;
	public bool antagonistMode;

	[System.Serializable]
	public class Outcome {

		public string name;
		public DreamTransition transition;
		public bool customEndTime;
		public int endTime;
		public bool dontLieDown;
		public List<Effect> effects = new List<Effect>();

		[System.Serializable]
		public class Effect {

			public Type type;
			public Object invItem;
			public int amount;
			public CharacterEffectType characterEffect;
			public float duration;
			public float modifier;
			public Object destPrefab;
			public string worldEventType;
		


			public enum Type{
				createInvItem = 0,
				addJournalItem = 10,
				addCharacterEffect = 100,
				transferToDream = 200,
				fireGameEvent = 300,
				fireWorldEvent = 400
			}
		}
	}

}
