using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Night scenarios: which characters spawn inside locations during a hard night (read by
/// CharacterSpawner) and which CustomEvents run. One scenario is chosen per night, preferring
/// scenarios not chosen on an earlier night.
/// </summary>
public class NightScenarios : MonoBehaviour
{
	public bool logEvents;
	public int scenarioId;
	public List<Scenario> scenarios = new List<Scenario>();
	public NightPresets nightPresets = new NightPresets();
	[System.NonSerialized]
	public Scenario currentScenario;

	void Start()
	{
		initialize();
	}

	/// <summary>
	/// Hooks the scenario checks to the clock; calling it again does not hook them twice.
	/// </summary>
	public void initialize()
	{
		Core.Controller.onUpdateTime -= checkScenario;
		Core.Controller.onUpdateTime += checkScenario;
	}

	void checkScenario()
	{
		if (Core.isDay() || !Core.Controller.isHardNight)
			return;
		if (currentScenario == null)
			setCurrentScenario();
		if (currentScenario != null)
			currentScenario.runEvents();
	}

	public void setCurrentScenario()
	{
		List<Scenario> candidates = scenarios.FindAll(s => !s.alreadyChosen);
		// Once every scenario has had its night, they may repeat.
		if (candidates.Count == 0)
			candidates = scenarios;
		if (candidates.Count == 0)
			return;

		currentScenario = candidates[Random.Range(0, candidates.Count)];
		currentScenario.setMe();
		if (logEvents)
			Debug.Log("Night scenario " + currentScenario.name + " (night " + scenarioId + ")");
	}

	[System.Serializable]
	public class Scenario
	{
		public string name;
		public List<NightCharacter> characters = new List<NightCharacter>();
		public List<CustomEvent> events = new List<CustomEvent>();
		public bool alreadyChosen;
		[System.NonSerialized]
		public CustomEvent currentEvent;

		/// <summary>
		/// Readies the scenario for tonight: nothing spawned yet and every event reset.
		/// </summary>
		public void setMe()
		{
			currentEvent = null;
			for (int i = 0; i < characters.Count; i++)
				characters[i].spawned = 0;
			for (int i = 0; i < events.Count; i++)
				events[i].setMe();
		}

		/// <summary>
		/// A running event goes on until its length has passed. Otherwise the events are offered
		/// highest priority first, each only as often as its frequency allows, and the first one
		/// whose requirements are met fires (and becomes currentEvent).
		/// </summary>
		public void runEvents()
		{
			if (currentEvent != null)
			{
				if (!currentEvent.shouldEnd())
					return;
				currentEvent = null;
			}
			List<CustomEvent> sorted = new List<CustomEvent>(events);
			sorted.Sort((a, b) => b.priority.CompareTo(a.priority));
			for (int i = 0; i < sorted.Count; i++)
			{
				if (sorted[i].frequencyMet())
				{
					sorted[i].lastTimeCheckedIfWantToFire = Core.Controller.CurrentTimeAndDay;
					if (sorted[i].requirementsMet())
					{
						sorted[i].fire();
						return;
					}
				}
			}
		}
	}

	[System.Serializable]
	public class NightCharacter
	{
		public string characterName;
		public int amount;
		public int spawned;
	}

	/// <summary>
	/// Scenarios that join the pool from a given day on.
	/// </summary>
	[System.Serializable]
	public class NightPresets
	{
		public List<Preset> presets = new List<Preset>();

		public void addPresetStuff()
		{
			for (int i = 0; i < presets.Count; i++)
			{
				if (!presets[i].added && presets[i].day <= Core.Controller.day)
				{
					Core.nightScenarios.scenarios.AddRange(presets[i].scenarios);
					presets[i].added = true;
				}
			}
		}

		[System.Serializable]
		public class Preset
		{
			public int day;
			public List<Scenario> scenarios = new List<Scenario>();
			[System.NonSerialized]
			public bool added;
		}
	}

	/// <summary>
	/// Saves happen by day, when no scenario runs, so only the night count and which scenarios
	/// have had their night are kept (by name).
	/// </summary>
	public class SaveState
	{
		public int scenarioId;
		public List<string> chosenScenarios = new List<string>();

		public SaveState() {}

		public SaveState(NightScenarios nightScenarios)
		{
			scenarioId = nightScenarios.scenarioId;
			for (int i = 0; i < nightScenarios.scenarios.Count; i++)
			{
				if (nightScenarios.scenarios[i].alreadyChosen)
					chosenScenarios.Add(nightScenarios.scenarios[i].name);
			}
		}

		/// <summary>
		/// The preset scenarios due by the loaded day join the pool first.
		/// </summary>
		public void loadValues(NightScenarios nightScenarios)
		{
			nightScenarios.scenarioId = scenarioId;
			if (nightScenarios.nightPresets != null)
				nightScenarios.nightPresets.addPresetStuff();
			for (int i = 0; i < nightScenarios.scenarios.Count; i++)
				nightScenarios.scenarios[i].alreadyChosen = chosenScenarios.Contains(nightScenarios.scenarios[i].name);
		}
	}
}
