using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Spawns nocturnal characters around the player every spawnInterval seconds during hard night and
/// tracks them for despawning and saving.
/// </summary>
public class CharacterSpawner : MonoBehaviour
{
	/// <summary>
	/// The interval in seconds to spawn a character.
	/// </summary>
	public float spawnInterval;
	
	/// <summary>
	/// The max amount of characters to spawn.
	/// </summary>
	public int spawnMax;
	
	/// <summary>
	/// The game objects that characters will be nested under in the hierarchy.
	/// </summary>
	public GameObject holder;
	
	public List<GameObject> spawnedCharacters = new List<GameObject>();
	public List<GameObject> nocturnalCharacters = new List<GameObject>();
	
	public bool spawnNocturnalCharacters = true;
	
	#region Cached variables
	
	private Character character;
	
	#endregion Cached variables
	
	void Start()
	{
		if(!Core.mainMenu)
			init();
	}
	
	public void onEndDream()
	{
	}
	
	public void init()
	{
		// On a loaded game the holder is restored by SaveState.loadValues, so a new one is made
		// only for a fresh game.
		if(!Core.loadingGame)
		{
			holder = new GameObject("Characters");
			Core.addToSaveable(holder, false, true);
		}
			
		StartCoroutine(waitToSpawnCharacter());
	}
	
	/// <summary>
	/// Spawn a character around the destGO
	/// </summary>
	/// <returns>The character around.</returns>
	/// <param name="offset">Offset.</param>
	/// <param name="distance">Distance.</param>
	/// <param name="type">Type.</param>
	/// <param name="nocturnal">If set to <c>true</c> nocturnal.</param>
	/// <param name="attackPlayer">If set to <c>true</c> attack player.</param>
	/// <param name="relentlessPursuit">If set to <c>true</c> relentless pursuit.</param>
	/// <param name="canSpawnInside">If set to <c>true</c> can spawn inside.</param>
	public Character spawnCharacterAround(GameObject destGO, Vector3 offset, float distance, string type, bool nocturnal, bool attackPlayer = false, bool relentlessPursuit = false, bool canSpawnInside = false)
	{
		Vector3 position = Vector3.zero;
		
		// A zero offset means a random free spot at the given distance; any other offset is scaled
		// by distance instead.
		if(offset == Vector3.zero)
		{
			position = getFreeSpotAround(destGO, distance, canSpawnInside);
			// Vector3.zero is the failure value of getFreeSpotAround, so a real spot at the world
			// origin is also treated as a failure.
			if(position == Vector3.zero)
			{
				Debug.LogError("Aborting character spawn "+type+" "+destGO.name, destGO);
				return null;
			}
			
		}
		else
			position = destGO.transform.position + offset * distance;
		
		// Create a new character using the passed in information by adding a prefab at the specified position and rotation.
		character = Core.AddPrefab("Characters/" + type, position, Quaternion.Euler(90, 0, 0), holder).GetComponent<Character>();
			
		// Makes the characters use the location waypoints instead of their own.
		if(Core.Player.whereAmI.bigLocation != null)
			character.setWaypoints(Core.Player.whereAmI.bigLocation.waypoints);
		
		// Should be true for characters that spawn from noise or other events that require them to attack the player in a demanding fashion!
		if(attackPlayer == true)
			character.attackPlayer();
		
		character.relentlessPursuit = relentlessPursuit;
		
		// Set the spawned character as either nocturnal (comes out at night) or not.
		character.nocturnal = nocturnal;
		if(nocturnal)
		{
			if(!nocturnalCharacters.Contains(character.gameObject))
				nocturnalCharacters.Add(character.gameObject);
		}
		
		// This is specially for characters that have been spawned from passing through a Door or Window, or from nocturnal spawns.
		character.temporarySpawned = true;

		// Characters spawned while dreaming are neither tracked nor saved.
		if(!Core.dreams.dreaming)
		{
			// Adds the character to the list of spawned characters and that it should be saved in the game.
			if(!spawnedCharacters.Contains(character.gameObject))
				spawnedCharacters.Add(character.gameObject);
			Core.addToSaveable(character.gameObject, true, false);
		}
		
		character.isActive = true;
		
		return character;
	}
	
	Vector3 getFreeSpotAround(GameObject destGO, float distance, bool canSpawnInside = false, int timesTried = 0)
	{
		
		// Gives up after 10 tries and returns Vector3.zero, which callers read as failure.
		if(timesTried >= 10)
		{
			Debug.LogError("Could not get free spot around "+destGO.name, destGO);
			return Vector3.zero;
		}
			
		
		
		Vector3 offset = Core.toVector3(Core.RandomOnUnitCircle2(distance));
		Vector3 position = destGO.transform.position + offset;
		RaycastHit hit;
		
		if(Core.randomGeneration && !Core.withinWorldBounds(position))
		{
			return getFreeSpotAround(destGO, distance, canSpawnInside, (timesTried+1));
		}
		
		
		if(!canSpawnInside)
		{
			// Casts down from 1000 units above the candidate spot to find what ground lies under
			// it.
			Ray ray = new Ray(position + new Vector3(0, 1000, 0), new Vector3(0, -1f, 0));
			if(Physics.Raycast(ray, out hit, 1500f, 49155))
			{
				if(hit.collider.GetComponent<Ground>())
				{
					// Ground marked inside is rejected so characters spawn only outdoors; a hit on
					// anything but Ground also retries.
					if(hit.collider.GetComponent<Ground>().isInside)
						return getFreeSpotAround(destGO, distance, canSpawnInside, (timesTried+1));
					else
						return position;
				}
				else
				{
					return getFreeSpotAround(destGO, distance, canSpawnInside, (timesTried+1));
				}
			}			
			else
			{
				// When the ray hits nothing, the spot is accepted as is.
				return destGO.transform.position + offset;
			}
		}
		else
		{
			return destGO.transform.position + offset;
		}
	}
	
	GameObject getNearestSpawnPoint()
	{
		return null;
	}
	
	IEnumerator waitToSpawnCharacter()
	{
		while(true)
		{
			yield return new WaitForSeconds(spawnInterval);
			
			// Checked every interval, so at most one character spawns per interval.
			if(Core.spawnCharactersAtNight && !Core.isDay() && Core.Controller.isHardNight)
			{
				spawnNightChar();
			}
		}
	}
	
	void spawnNightChar()
	{
		if(Core.outsideLocations.playerInOutsideLocation || !spawnNocturnalCharacters)
		{
			return;
		}
		
		// Inside a location, the current night scenario decides the spawns; outside, a pursuing
		// attacker is spawned instead.
		if(Core.Player.whereAmI.location != null)
		{
			if(Core.nightScenarios.currentScenario == null)
				Core.nightScenarios.setCurrentScenario();
			
			// Make sure that the night scenario has set all the values properly!!
			if(Core.nightScenarios.currentScenario != null)
			{
				for(int i = 0; i < Core.nightScenarios.currentScenario.characters.Count; i++)
				{
					// Spawns only the first entry still below its amount and then returns, so the
					// entries fill in list order.
					if(Core.nightScenarios.currentScenario.characters[i] != null 
						&& (!string.IsNullOrEmpty(Core.nightScenarios.currentScenario.characters[i].characterName)
						&& Core.nightScenarios.currentScenario.characters[i].amount > 0
						&& Core.nightScenarios.currentScenario.characters[i].spawned < Core.nightScenarios.currentScenario.characters[i].amount))
					{
						bool attackPlayer = false;
						bool relentlessPursuit = false;
						Character c = spawnCharacterAround(Core.Player.gameObject, Vector3.zero, 1500f, Core.nightScenarios.currentScenario.characters[i].characterName, true, attackPlayer, relentlessPursuit);
						if(c != null)
						{
							Core.nightScenarios.currentScenario.characters[i].spawned++;
						}
						// Returns even if the spawn failed, so a failed spot costs this interval
						// without trying later entries.
						return;
					}
				}
			}
		}
		else
		{
			bool attackPlayer = true;
			bool relentlessPursuit = true;
			Character c = spawnCharacterAround(Core.Player.gameObject, Vector3.zero, 2000f, "ChomperBlack_night", true, attackPlayer, relentlessPursuit);
			if(c != null)
			{
				c.noWaypoints = true;
			}
		}
	}
	
	/// <summary>
	/// Frees a scenario slot by matching the scenario's characterName to the object's name, so that
	/// slot can spawn again.
	/// </summary>
	public void removeFromNightChars(Character _character)
	{
		if(_character == null)
		{
			return;
		}
		
		if(Core.nightScenarios.currentScenario == null)
				Core.nightScenarios.setCurrentScenario();
		
		if(Core.nightScenarios.currentScenario != null)
		{
			for(int i = 0; i < Core.nightScenarios.currentScenario.characters.Count; i++)
			{
				if(Core.nightScenarios.currentScenario.characters[i] != null 
					&& (!string.IsNullOrEmpty(Core.nightScenarios.currentScenario.characters[i].characterName)
					&& Core.nightScenarios.currentScenario.characters[i].characterName == _character.name))
				{
					Core.nightScenarios.currentScenario.characters[i].spawned--;
					// Clamped to 0..100 so extra removals never push the count below zero.
					Core.nightScenarios.currentScenario.characters[i].spawned = Mathf.Clamp(Core.nightScenarios.currentScenario.characters[i].spawned, 0, 100);
					return;
				}
			}
		}
	}
	
	public IEnumerator spawnForestSpirit()
	{
		// Random direction flattened to the ground plane, so the distance is at most 300 units.
		Vector3 offset = Random.onUnitSphere*300;
		offset.y = 0;
		Vector3 destPosition = Core.Player._transform.position + offset;
		Core.AddPooledPrefab("FX", "ForestSpirit_fastSpawnEff", destPosition, Quaternion.identity);
		yield return new WaitForSeconds(Random.Range(7.0f, 9.0f));
		Core.AddPrefab("Characters/ForestSpirit2", destPosition, Quaternion.Euler(90, 0, 0), null);
	}
	
	public void despawnCharacters()
	{
		for(int i = 0; i < spawnedCharacters.Count; i++)
		{
			if(spawnedCharacters[i] != null)
				Destroy(spawnedCharacters[i]);
		}
		spawnedCharacters.Clear();
	}
	
	public void stopForestSpirit()
	{
	}
	
	public void despawnNocturnalCharacters()
	{
		if(nocturnalCharacters.Count > 0)
		{
			// Iterates backwards and also drops each object from spawnedCharacters so no destroyed
			// object stays in that list.
			for(int i = nocturnalCharacters.Count-1; i >= 0; i--)
			{
				if(nocturnalCharacters[i] != null)
				{
					if(spawnedCharacters.Contains(nocturnalCharacters[i]))
						spawnedCharacters.Remove(nocturnalCharacters[i]);
					Destroy(nocturnalCharacters[i]);
				}
			}
		}
		nocturnalCharacters.Clear();
	}
	
	public bool spawnedShadows;
	public bool shadowsPaused;
	public bool shadowsRemove;
	public int spawnedShadowsAmount;
	
	public class SaveState
	{
		public int holderID;
		public List<int> spawnedCharacterIDs = new List<int>();
		public List<int> nocturnalCharsIDs = new List<int>();
		
		public SaveState(){}
		
		public SaveState(CharacterSpawner characterSpawner)
		{
			// Only characters carrying a SaveableObject keep their ID; the others are lost on
			// save.
			for(int i = 0; i < characterSpawner.spawnedCharacters.Count; i++)
			{
				if(characterSpawner.spawnedCharacters[i] != null)
				{
					SaveableObject so = characterSpawner.spawnedCharacters[i].GetComponent<SaveableObject>();
					if(so != null)
					{
						spawnedCharacterIDs.Add(so.uniqueId);
					}
				}
			}
			nocturnalCharsIDs = Core.getIDsFrom(characterSpawner.nocturnalCharacters);
			holderID = Core.getIDFrom(characterSpawner.holder);
		}
		
		public void loadValues(CharacterSpawner characterSpawner)
		{
			for(int i = 0; i < spawnedCharacterIDs.Count; i++)
			{
				// Skips IDs that no longer resolve so loading never adds null entries.
				if(Core.saveManager.uniqueIdDict.ContainsKey(spawnedCharacterIDs[i]))
				{
					Transform t = Core.saveManager.uniqueIdDict[spawnedCharacterIDs[i]];
					if(t != null)
						characterSpawner.spawnedCharacters.Add(t.gameObject);
				}
			}
			characterSpawner.nocturnalCharacters = Core.getGOsFromID(nocturnalCharsIDs);
			characterSpawner.holder = Core.getGOFromID(holderID);
		}
	}
}
