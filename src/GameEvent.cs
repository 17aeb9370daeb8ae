/*
 * Serializable settings for a single scripted scene action, chosen by type. The fire coroutine
 * waits delay seconds, builds a list of target GameObjects, and then runs the branch for type
 * against those targets. Targets come from CharBase holders under targetParents, from
 * targetGameObjects, from named unique objects, and from Location lookups made relative to the
 * firing object; a Location lookup can also overwrite targetTransform. Many fields mean different
 * things for different types, activeModifier and floatValue among them. runFunction and
 * logToConsole are helpers for fire, and the nested SaveState converts the object references to
 * IDs for saving and back again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using OX.Copyable;

[System.Serializable]
public class GameEvent : Copyable
{
	/// <summary>
	/// Direct targets; fire skips null entries, so a destroyed or unassigned slot is harmless.
	/// </summary>
	public List<GameObject> targetGameObjects = new List<GameObject>();
	/// <summary>
	/// Keys passed to Core.uniqueObjects.getObject at fire time; a key that resolves to null is
	/// skipped.
	/// </summary>
	public List<string> targetUniqueObjects = new List<string>();
	public string customName;
	/// <summary>
	/// Only read when getTargetGameObjectsFromParent is set; see getTargetGOsFromParent for which
	/// descendants count.
	/// </summary>
	public List<Transform> targetParents = new List<Transform>();
	/// <summary>
	/// Chooses which branch of fire runs. Every branch tests type with its own if, and only one can
	/// match.
	/// </summary>
	public Type type;
	/// <summary>
	/// fire checks this after the delay, so disabling an event while it waits still cancels it.
	/// SaveState saves and restores it.
	/// </summary>
	public bool disabled;
	/// <summary>
	/// Seconds that fire waits before doing anything, including before the disabled check.
	/// </summary>
	public float delay;
	/// <summary>
	/// With getTargetFromLocation set, fire resolves this against the firing object's Location and
	/// writes the result into targetTransform, except for the types excluded in fire.
	/// </summary>
	public Location.GetObject targetLocationObject;
	public bool getTargetFromLocation;
	/// <summary>
	/// Each entry appends its matches to the target list through returnObjects.
	/// </summary>
	public List<Location.GetObject> locationObjects = new List<Location.GetObject>();
	/// <summary>
	/// Appended to a character's activities by modifyCharacter with the activity mode, or after
	/// spawnCharacter with ActionAfterSpawn.addActivity.
	/// </summary>
	public List<Character.Activity> characterActivities = new List<Character.Activity>();
	/// <summary>
	/// Used by spawnCharacter with ActionAfterSpawn.runAway as the point to flee from, so it must
	/// be set for that action.
	/// </summary>
	public Transform sourceTransform;
	/// <summary>
	/// Type-dependent: a prefab for gameObject spawn, a replacement character, an attack target, a
	/// teleport destination or an NPC for openDialogue.
	/// </summary>
	public Transform targetTransform;
	/// <summary>
	/// Read as GameObjects by addRecipes, addOrRemoveItem and addJournalItem; a non-null entry that
	/// is not a GameObject throws at the `as` cast.
	/// </summary>
	public List<UnityEngine.Object> prefabList = new List<UnityEngine.Object>();
	/// <summary>
	/// Characters spawned per target for spawnCharacter, item count for addOrRemoveItem, and
	/// timeToStart for modifyEvent.
	/// </summary>
	public int amount;
	public CharacterType spawnCharacterType;
	public float spawnRangeMin;
	public float spawnRangeMax;
	/// <summary>
	/// Type-dependent: flicker, move speed or playStop argument for item, fade length for
	/// DarknessFade, tween time for tweenColor, an extra Play argument for sound, and a SendMessage
	/// argument in runFunction.
	/// </summary>
	public float floatValue;
	public float duration;
	public float magnitude;
	/// <summary>
	/// C# reads leading zeros as decimal, so 010 here is ten; the values of this file's enums are
	/// only compared, never used as numbers.
	/// </summary>
	public enum SoundModify
	{
		play = 000,
		stop = 010,
	}

	public SoundModify soundModifyType;
	/// <summary>
	/// For item moveMe, x and y become the x and z of the move direction; for gameObject spawn they
	/// become the Euler x and y angles. The default gives a 90-degree x rotation.
	/// </summary>
	public Vector2 vector = new Vector2(90, 0);
	public Direction direction;
	/// <summary>
	/// Turned into an offset by Core.getDirectionOffset and scaled by 10 to give the point passed
	/// to Door.open.
	/// </summary>
	public DirectionDescription directionAbsolute;
	/// <summary>
	/// texts[0] is the key that displayMessage localizes, and displayMessage indexes it without
	/// first checking for an empty list in its help and player branches.
	/// </summary>
	public List <string> texts = new List<string> ();
	/// <summary>
	/// Type-dependent string: world event, animation, component, sprite, sound, dream, location or
	/// flag name, a grid passed to setWorldGrid, or the method name for runFunction.
	/// </summary>
	public string Value;
	/// <summary>
	/// Name of the public field that modifyComponent sets on the component named by Value.
	/// </summary>
	public string Value2;
	public string stringValue;
	public int intValue;
	public List<CharacterType> characterTypes = new List <CharacterType> ();
	public bool isHelpMessage;
	/// <summary>
	/// General switch whose meaning depends on type: show or hide, on or off, add or remove,
	/// relative rotation, world event versus targets, and so on.
	/// </summary>
	public bool activeModifier;
	public bool activeModifier2;
	/// <summary>
	/// Besides setting Character.relentlessPursuit, modifyComponent uses it to choose writing
	/// activeModifier2 as a bool.
	/// </summary>
	public bool relentlessPursuit;
	/// <summary>
	/// attack also reads this: when set, targets attack the player instead of targetTransform.
	/// </summary>
	public bool attackAfterSpawn;
	public bool needsToBeAlive;
	/// <summary>
	/// Enables collection from targetParents at the start of fire.
	/// </summary>
	public bool getTargetGameObjectsFromParent;
	public Color destColor;
	public bool showMe;
	public enum ItemModify
	{
		item = 000,
		light = 010,
		moveMe = 020,
		stopSounds = 025,
	}
	public ItemModify itemModifyType;

	public enum LightModify
	{
		flicker_mini = 002,
		flicker_short = 005,
		flicker_medium = 010,
	}
	public LightModify lightModify;
	
	public enum DoorModify
	{
		open = 000,
		close = 010,
		unlockINACTIVE = 020,
	}
	public DoorModify doorModifyType;
	
	public enum GameObjectModify
	{
		renderer = 000,
		spawn = 010,
		getHit =  020,
	}
	public GameObjectModify gameObjectModifyType;
	
	public enum CharacterModify
	{
		aggressiveness = 000,
		behaviour = 100,
		activity = 200,
	}
	public CharacterModify characterModifyType;
	public Aggressiveness destAggressiveness;
	public Character.Behaviour destCharacterBehaviour;

	public enum ModifyEventType
	{
		addEvent  = 000,
	}

	public ModifyEventType modifyEventType;
	public RandomEvent.Type eventType;
	
	public enum ActionAfterSpawn
	{
		none = 000,
		addActivity = 005,
		runAway = 100,
		runFunction = 200,
	}
	public ActionAfterSpawn actionAfterSpawn;
	public CameraEffectType cameraEffectType;
	public enum MainScriptModify
	{
		characterSpawner = 000,
		setWorldGrid = 010,
	}
	public MainScriptModify mainScriptModify;
	
	public enum CharacterSpawnerModify
	{
		spawnNocturnalCharacters = 000,
	}
	public CharacterSpawnerModify characterSpawnerModify;
	
	public enum Type
	{
		spawnCharacter=1,
		
		replaceCharacter=3,
		modifyCharacter=4,

		attack                                  =51,

		displayMessage                          =100,
		debug                                   =101,
		playAnim									=102,
		removeComponent						=103,
		runFunction								=104,
		activateGameObject					=105,
		removeGameObject						=106,
		setSprite								=107,

		gameObject                              =110,
		item                                    =115,

		teleportObjects                         =130,

		modifyMainScript                        =140,
		modifyComponent                         =150,
		tweenColor                              =170,

		closeDoor								=201,
		unlockDoor								=205,
		modifyDoor                              =210,

		timeScale                               =300,

		cameraEffect                            =400,
		sound                                   =450,
		changeIdleSound							=500,
		playSound								=501,

		openDialogue                            =550,

		startDream                              =590,
		endDream                                =600,

		switchItemOnOff                         =700,
		
		worldFlag                               =800,
		fireEvent                               =850,
		fireTrigger                             =870,

		addRecipes                              =900,
		addOrRemoveItem                         =950,
		addJournalItem                          =970,

		tweenTime                               =1000,

		returnToWorld                           =1100,
		transportToOutsideLocation              =1150,
		transportPlayerToObject                 = 1170,
		
		endGame                                 =1200,
		
		addWorldEvent                           =1300,
		modifyEvent                             =1400,
	}

	/// <summary>
	/// Calls the Copyable base constructor; every field takes its initializer value.
	/// </summary>
	public GameEvent() : base() {

	}
	 
	/// <summary>
	/// Adds the characters under targetParents to this fire's targets. Only transforms with a
	/// CharBase component are collected, and that includes the parent itself.
	/// </summary>
	void getTargetGOsFromParent (List<GameObject> targets) {
		// Parents run in list order and each result is appended, so a character reachable through
		// two parents is added twice.
		for (int i = 0; i < targetParents.Count; i++) {
			if (targetParents[i] != null) {
				// Without includeInactive, GetComponentsInChildren returns only active objects,
				// and the array starts with the parent's own transform.
				Transform[] ts = targetParents[i].GetComponentsInChildren<Transform>();
				for (int j = 0; j < ts.Length; j++) {
					if (ts[j] != null) {
						CharBase cB =  ts[j].GetComponent<CharBase>();
						if (cB) {
							targets.Add(ts[j].gameObject);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Coroutine, so it must be started with StartCoroutine; thisGO is the firing object and
	/// anchors Location lookups. trueTargets is built fresh on each call, while targetTransform and
	/// texts[0] may change and keep their new values.
	/// </summary>
	public IEnumerator fire(GameObject thisGO) {
		// Runs even for a zero delay, so the action always happens at least one frame later than
		// the call.
		yield return new WaitForSeconds (delay);
		if (disabled) {
			yield break;
		}
		List<GameObject> trueTargets = new List<GameObject>();
		// modifyMainScript acts on global state only, so target collection is skipped for it.
		if (type != Type.modifyMainScript) {
			if (getTargetGameObjectsFromParent) {
				getTargetGOsFromParent (trueTargets);
			}
			// Order of the list is parents' characters, then direct targets, then unique objects,
			// then location matches. Nothing removes duplicates, so an object reached twice is
			// acted on twice.
			for (int i = 0; i < targetGameObjects.Count; i++) {
				if (targetGameObjects[i] != null) {
					trueTargets.Add(targetGameObjects[i]);
				}
			}

			for (int i = 0; i < targetUniqueObjects.Count; i++)
			{
					var GO = Core.uniqueObjects.getObject(targetUniqueObjects[i]);
					if (GO != null) trueTargets.Add(GO);
			}

			if (thisGO != null) {
				// Location work needs a firing object; with a null thisGO only the direct and
				// parent targets are used.
				if (locationObjects.Count > 0 || getTargetFromLocation) {
					Location _location = Helpers.GetLocation (thisGO.transform);
					// If the firing object is in no Location, the player's current bigLocation is
					// tried instead.
					if (_location == null && Core.Player.whereAmI.bigLocation != null) {
						_location = Core.Player.whereAmI.bigLocation;
					}
					if (_location != null) {
						if (getTargetFromLocation) {
							if (type != Type.modifyCharacter || characterModifyType != CharacterModify.activity) { // don't return a transform for character activities
								if (type != Type.spawnCharacter && type != Type.gameObject) { // don't return a transform for spawning characters or objects
									// This writes the shared field, so the resolved transform
									// stays in targetTransform after this fire and is included in
									// SaveState.
									targetTransform = targetLocationObject.returnTransform(_location, thisGO);
								}
							}
						}
						for (int i = 0; i < locationObjects.Count; i++) {
							if (locationObjects[i] != null) {
								locationObjects[i].returnObjects (trueTargets, _location, thisGO);
							}
						}
					} else if(locationObjects.Count >0) {
						// Logged only when location objects were requested; a failed
						// getTargetFromLocation lookup alone is silent.
						Debug.LogError("Location not found for gevent "+thisGO.name,thisGO);
					}
				}
			}
		}
		if (type == Type.modifyMainScript) {
			if (mainScriptModify == MainScriptModify.characterSpawner && characterSpawnerModify == CharacterSpawnerModify.spawnNocturnalCharacters) {
				Core.CharacterSpawner.spawnNocturnalCharacters = activeModifier;
			}
			if (mainScriptModify == MainScriptModify.setWorldGrid) {
				Core.WorldGrid.setGrid(Value);
			}
		}
		// The three ItemModify modes are tested separately on each target; a target without the
		// needed component is skipped.
		if (type == Type.item) {
			for (int i = 0; i < trueTargets.Count; i++) {
				if (trueTargets[i] != null) {
					if (itemModifyType == ItemModify.light) {
						ItemLight _itemLight = trueTargets[i].GetComponent<ItemLight> ();
						if (_itemLight != null) {
							if (lightModify == LightModify.flicker_mini) {
								_itemLight.miniFlicker (floatValue);
							}
							if (lightModify == LightModify.flicker_short) {
								_itemLight.flicker_short (floatValue);
							}
							if (lightModify == LightModify.flicker_medium) {
								_itemLight.flicker_medium (floatValue);
							}
						}
					}
					if (itemModifyType == ItemModify.moveMe) {
						// A new MoveMe is added on each fire, so firing twice leaves two on the
						// object.
						MoveMe moveMe = trueTargets[i].AddComponent<MoveMe>();
						if (moveMe != null) {
							// Example: vector (90, 0) gives the direction (90, 0, 0) in the x-z
							// plane.
							moveMe.moveDirection = new Vector3(vector.x,0,vector.y);
							moveMe.wiggle = activeModifier;
							moveMe.ignoreMass = activeModifier2;
							moveMe.speed = floatValue;
							moveMe.length = duration;
						}
					}
					if (itemModifyType == ItemModify.stopSounds) {
						ItemSounds _itemSounds = trueTargets[i].GetComponent<ItemSounds>();
						if (_itemSounds != null) {
							_itemSounds.playStop(floatValue);
						}
					}
				}
			}
		}

		if (type == Type.spawnCharacter) {
			for (int i = 0; i < trueTargets.Count; i++) {
				if (trueTargets [i] != null) {
					// amount of zero or less spawns nothing for a target.
					for (int j = 0; j < amount; j++) {
						Vector3 offset = new Vector3 (0, 0, 0);
						if (direction == Direction.front) {
							// Only Direction.front changes the offset, using the target's up axis;
							// every other direction spawns with a zero offset.
							offset = trueTargets [i].transform.up;
						}
						bool nocturnal = activeModifier;
						// The spawn distance is drawn fresh for each character between
						// spawnRangeMin and spawnRangeMax.
						Character spawnedCharacter = Core.CharacterSpawner.spawnCharacterAround (trueTargets [i], offset, Random.Range (spawnRangeMin, spawnRangeMax), spawnCharacterType.ToString (), nocturnal, false, false, true);
						if (spawnedCharacter != null) {
							// Keeps the 90-degree x tilt and copies only the target's yaw, so the
							// spawned character faces the same way as the target.
							spawnedCharacter.transform.eulerAngles = new Vector3 (90, trueTargets [i].transform.rotation.eulerAngles.y, 0);
							if (attackAfterSpawn) {
								spawnedCharacter.attackPlayer ();
							}
							if (relentlessPursuit) {
								spawnedCharacter.relentlessPursuit = true;
							}
							spawnedCharacter.isActive = true;
							if (actionAfterSpawn == ActionAfterSpawn.runAway) {
								// hidingPlace is cleared before runAway, and the character flees
								// from sourceTransform's position.
								spawnedCharacter.hidingPlace = null;
								spawnedCharacter.runAway (sourceTransform.position);
							}
							if (actionAfterSpawn == ActionAfterSpawn.runFunction) {
								runFunction (spawnedCharacter.gameObject);
							}
							if (actionAfterSpawn == ActionAfterSpawn.addActivity) {
								spawnedCharacter.activities.AddRange(characterActivities);
							}
						}
					}
				}
			}
		}

		if (type == Type.modifyCharacter) {
			for (int i=0;i<trueTargets.Count;i++) {
				if (trueTargets[i] != null) {
					Character character = trueTargets [i].GetComponent<Character> ();
					if (character != null) {
						// Dead characters are left as they are for all three modes.
						if(!character.alive) { continue; }
						if (characterModifyType == CharacterModify.aggressiveness) {
							character.aggressiveness = destAggressiveness;
						}
						if (characterModifyType == CharacterModify.behaviour) {
							character.setBehaviour (destCharacterBehaviour);
						}
						if (characterModifyType == CharacterModify.activity) {
							character.activities.AddRange(characterActivities);
						}
					}
				}
			}
		}
		
		
		if (type == Type.fireEvent) {
			// activeModifier picks a world event named by Value; otherwise the GameEvents
			// component on each target fires.
			if (activeModifier) {
				Core.events.fireWorldEvent(Value);
			} else {
				for (int i=0;i<trueTargets.Count;i++) {
					if (trueTargets[i] != null) {
						GameEvents gameEvents = trueTargets [i].GetComponent<GameEvents> ();
						if (gameEvents != null) {
							gameEvents.fire ();
						}
					}
				}
			}
		}

		if (type == Type.fireTrigger) {
			for (int i=0;i<trueTargets.Count;i++) {
				if (trueTargets[i] != null) {
					EventTriggers _triggers = trueTargets [i].GetComponent<EventTriggers> ();
					if (_triggers != null) {
						// Each target fires its area triggers, with an empty string and true as
						// the extra arguments.
						_triggers.fireEventTrigger (EventTrigger.Type.area, string.Empty, true);
					}
				}
			}
		}
		
		if (type == Type.replaceCharacter) {
			for (int i=0;i<trueTargets.Count;i++) {
				if (trueTargets[i] != null) {
					// The alive check only happens when needsToBeAlive is set and the target has a
					// Character; other targets are replaced whatever their state.
					if(needsToBeAlive) {
						Character character = trueTargets[i].GetComponent<Character>();
						if (character != null) {
							if(!character.alive) { continue;}
						}
					}
					// Position and parent are read before Destroy; the target must have a parent
					// or this line throws.
					Vector3 position = trueTargets [i].transform.position;
					GameObject parent = trueTargets [i].transform.parent.gameObject;
					// Unity's Object.Destroy takes effect at the end of the frame, so the old
					// object still exists while the replacement is set up.
					Object.Destroy (trueTargets [i]);
					Character spawnedCharacter = null;
					// An existing character in targetTransform is reused and activated; it must
					// carry a Character component, because the result is used without a null
					// check.
					if (targetTransform != null) {
						spawnedCharacter = targetTransform.GetComponent<Character> ();
						spawnedCharacter.gameObject.SetActive(true);
					} else if (spawnCharacterType.ToString () != string.Empty && spawnCharacterType.ToString () != "0") {
						// Loads the prefab whose path is "Characters/" plus the enum name, placed
						// at the old position under the old parent with a 90-degree x tilt.
						spawnedCharacter = Core.AddPrefab ("Characters/" + spawnCharacterType.ToString (), position, Quaternion.Euler (90, 0, 0), parent, true).GetComponent<Character>();
					}
					if (spawnedCharacter != null) {
						if (attackAfterSpawn) {
							spawnedCharacter.attackPlayer ();
						}
						if (relentlessPursuit) {
							spawnedCharacter.relentlessPursuit = true;
						}
						spawnedCharacter.enableComponents(true);
					}
				}
			}
		}

		if (type == Type.attack) {
			for (int i=0;i<trueTargets.Count;i++) {
				if (trueTargets [i] != null) {
					Character character = trueTargets [i].GetComponent<Character> ();
					if (character) {
						// attackAfterSpawn makes targets attack the player; otherwise they attack
						// targetTransform if it is set, and do nothing if it is not.
						if (attackAfterSpawn) {
							character.attackPlayer();
						} else if(targetTransform != null) {
							character.attack(targetTransform.gameObject);
						}
						if (relentlessPursuit) {
							character.relentlessPursuit = true;
						}
					}
				}
			}
		}

		if (type == Type.displayMessage) {
			// Help message branch: the key in texts[0] decides which input binding fills the {0}
			// and {1} placeholders and what hides the message.
			if (isHelpMessage) {
				string destText = string.Empty;

				string inputKeyToHide = string.Empty;
				string inputKeyToHide2 = string.Empty;
				bool pressKeyToHide = true;
				HelpMessage.ActionToDisable actionToDisable = HelpMessage.ActionToDisable.none;

				// Each known key sets the input to show, whether pressing it hides the message,
				// and an action that hides it. Unknown keys are only localized and stay on screen
				// for a fixed time.
				if (texts [0] == "Helpmsg_tutorial_accessInventory" || texts [0] == "Helpmsg_tutorial_inventory") {
					inputKeyToHide = "Inventory";
					actionToDisable = HelpMessage.ActionToDisable.accessInventory;
				} else if (texts [0] == "Helpmsg_tutorial_jump") {
					inputKeyToHide = "Jump";
					actionToDisable = HelpMessage.ActionToDisable.jump;
				} else if (texts [0] == "Helpmsg_firstDrainReloadableItem") {
					inputKeyToHide = "Reload";
					pressKeyToHide = false;
				} else if (texts [0] == "Helpmsg_tutorial_aimWeapon") {
					inputKeyToHide = "PrimaryAction";
					inputKeyToHide2 = "Aim";
					actionToDisable = HelpMessage.ActionToDisable.attack;
				} else if (texts [0] == "Helpmsg_tutorial_holdLMB") {
					inputKeyToHide = "PrimaryAction";
					pressKeyToHide = false;
					actionToDisable = HelpMessage.ActionToDisable.openContextMenu;
				} else if (texts [0] == "Helpmsg_tutorial_run") {
					inputKeyToHide = "Run";
					actionToDisable = HelpMessage.ActionToDisable.run;
				} else if (texts [0] == "Helpmsg_tutorial_generator") {
					inputKeyToHide = "PrimaryAction";
					inputKeyToHide2 = "Aim";
					actionToDisable = HelpMessage.ActionToDisable.refillGenerator;
				} else if (texts [0] == "Helpmsg_tutorial_transferItems") {
					inputKeyToHide = "Dodge";
					inputKeyToHide2 = "Run";
					actionToDisable = HelpMessage.ActionToDisable.transferItem;
				} else if (texts [0] == "Helpmsg_journal") {
					inputKeyToHide = "Journal";
					pressKeyToHide = true;
				} else if (texts [0] == "Helpmsg_map") {
					inputKeyToHide = "Map";
					pressKeyToHide = true;
				} else {
					destText = Language.Get(texts[0],"UI");
					pressKeyToHide = false;
				}

				if (inputKeyToHide != string.Empty) {
					// Index 1 is the first binding of the named input, and that one fills the
					// placeholder.
					string key1_1 = cInput.GetText(inputKeyToHide,1);
					string key1_2 = cInput.GetText(inputKeyToHide,2);
					// A binding of "None" becomes empty text; otherwise its name is localized and
					// wrapped in double quotes.
					if (key1_1 == "None") {
						key1_1 = string.Empty;
					} else {
						key1_1 = '"'+Language.Get(key1_1,"UI")+'"';
					}
					if (key1_2 == "None") {
						key1_2 = string.Empty;
					} else {
						key1_2 = '"'+Language.Get(key1_2,"UI")+'"';
					}

					string trueText = key1_1;
					

					// Example: for Helpmsg_tutorial_jump, {0} in the localized text becomes the
					// quoted name of the first Jump binding.
					destText = Language.Get(texts[0],"UI").Replace("{0}", trueText);
					if (inputKeyToHide2 != string.Empty) {
						string key2_1 = cInput.GetText(inputKeyToHide2,1);
						string key2_2 = cInput.GetText(inputKeyToHide2,2);
						if (key2_1 == "None") {
							key2_1 = string.Empty;
						} else {
							key2_1 = '"'+Language.Get(key2_1,"UI")+'"';
						}
						if (key2_2 == "None") {
							key2_2 = string.Empty;
						} else {
							key2_2 = '"'+Language.Get(key2_2,"UI")+'"';
						}

						string trueText2 = key2_1;
						destText = destText.Replace("{1}", trueText2);
					}
				}

				// Hiding rule in order of priority: a set action hides it, then a key to press,
				// and otherwise it lasts for a longevity of 10.
				HelpMessage helpMessage = Core.displayHelpMessage(destText);
				if (actionToDisable != HelpMessage.ActionToDisable.none) {
					helpMessage.actionToDisable = actionToDisable;
				} else if (inputKeyToHide != string.Empty && pressKeyToHide) {
					helpMessage.keyToHide = inputKeyToHide;
				} else {
					helpMessage.longevity = 10;
				}
			}
			// Player speech: texts[0] is looked up in the UI sheet if present there, otherwise in
			// the Dialogue sheet, and the full texts list is attached to the message.
			if (activeModifier) {
				string sheet = string.Empty;
				if (Language.Contains(texts[0],"UI")) {
					sheet = "UI";
				} else {
					sheet = "Dialogue";
				}
				CharacterMessage charMessage  = Core.Player.displayMessage(Language.Get(texts[0],sheet));
				charMessage.texts = texts;
			}
			// Every target shows the same line from the Dialogue sheet, at the target's transform.
			for (int i = 0; i < trueTargets.Count; i++) {
				if (trueTargets[i] != null) {
					if (texts.Count > 0) {
						// "RANDOMNUMBER_name" is replaced by the stored number for that name, for
						// example "RANDOMNUMBER_safe" looks up "safe". This overwrites texts[0] in
						// place, so later fires show the number directly.
						if (texts[0].Length > 13 && texts[0].Substring(0,13) == "RANDOMNUMBER_" ) {
							texts[0] = Core.randomNumberGenerator.numbersDict[texts[0].Substring(13,texts[0].Length-13)].number.ToString();
						}
						CharacterMessage charMessage = Core.displayMessage (Language.Get(texts[0],"Dialogue"), trueTargets [i].transform, 1);
						charMessage.texts = texts;
					} else {
						Debug.Log ("no texts in gameevent "+type, trueTargets[i]);
					}
				}
			}
		}

		if (type == Type.debug) {
			Debug.Log (Value);
		}

		if (type == Type.playAnim) {
			for (int i=0;i<trueTargets.Count;i++) {
				if (trueTargets[i] != null) {
					// The search includes the target itself, then its children; targets without an
					// animator are skipped.
					tk2dSpriteAnimator _animator = trueTargets[i].GetComponentInChildren<tk2dSpriteAnimator>();
					if (_animator != null) _animator.Play(Value);
				}
			}
		}

		if (type == Type.removeComponent) {
			for (int i=0;i<trueTargets.Count;i++) {
				if (trueTargets[i] != null) {
					// Value is the component type name; Destroy runs on whatever GetComponent
					// returns for that name.
					Object.Destroy(trueTargets[i].GetComponent(Value));
				}
			}
		}

		if (type == Type.runFunction) {
			for (int i=0;i<trueTargets.Count;i++) {
				// Inactive targets are skipped here, unlike the runFunction action after a spawn.
				if (trueTargets[i] != null && trueTargets[i].activeInHierarchy) {
					runFunction(trueTargets[i]);
				}
			}
		}

		if (type == Type.activateGameObject) {
			for (int i=0;i<trueTargets.Count;i++) {
				if (trueTargets[i] != null) {
					// Activation, Location membership, SaveableObject.Active and
					// Character.isActive are all set from the same flag, so the target stays
					// consistent across them.
					trueTargets[i].SetActive(activeModifier);
					Location loc = Helpers.GetLocation(trueTargets[i].transform);
					if(loc != null) {
						if(activeModifier) {
							loc.objects.Add(trueTargets[i]);
						} else {
							loc.objects.Remove(trueTargets[i]);
						}
					}
					SaveableObject sObj = trueTargets[i].GetComponent<SaveableObject>();
					if (sObj != null) {
						sObj.Active = activeModifier;
					}
					Character character = trueTargets[i].GetComponent<Character>();
					if (character != null) {
						character.isActive = activeModifier;
					}
				}
			}
		}

		if (type == Type.removeGameObject) {
			for (int i=0;i<trueTargets.Count;i++) {
				if (trueTargets[i] != null) {
					// Each target's transform is handed to Core.RemovePooledPrefab rather than
					// destroyed directly.
					Core.RemovePooledPrefab(trueTargets[i].transform);
				}
			}
		}

		if (type == Type.gameObject) {
			for (int i=0;i<trueTargets.Count;i++) {
				if (trueTargets[i] != null) {
					// The modes are tested separately, so a target only ever receives the mode
					// that gameObjectModifyType names.
					if (gameObjectModifyType == GameObjectModify.renderer && trueTargets[i].GetComponent<Renderer>() != null) {
						trueTargets[i].GetComponent<Renderer>().enabled = activeModifier;
					}
					if (gameObjectModifyType == GameObjectModify.spawn && targetTransform != null) {
						GameObject _parent = trueTargets[i];
						// The prefab goes under the target's parent unless activeModifier2 is set
						// or the target has no parent, in which case it goes under the target
						// itself.
						if (!activeModifier2 && trueTargets[i].transform.parent != null) {
							_parent = trueTargets[i].transform.parent.gameObject;
						}
						Quaternion destRotation = Quaternion.Euler( new Vector3 (vector.x, vector.y, 0));
						// activeModifier makes the rotation relative: with a target yawed 45
						// degrees and vector (90, 0), the target's rotation is multiplied by a
						// 90-degree x turn.
						if (activeModifier) {
							destRotation = trueTargets[i].transform.rotation * destRotation;
						}
						Core.AddPrefab(targetTransform.gameObject,trueTargets[i].transform.position, destRotation, _parent,true);
					}
					if (gameObjectModifyType == GameObjectModify.getHit) {
						// intValue and activeModifier are passed through to Helpers.getHit.
						Helpers.getHit(trueTargets[i], intValue,activeModifier);
					}
				}
			}
		}

		if (type == Type.setSprite) {
			for (int i=0;i<trueTargets.Count;i++) {
				if (trueTargets[i] != null) {
					// Value is the sprite name; each target needs a tk2dBaseSprite component on
					// itself.
					trueTargets[i].GetComponent<tk2dBaseSprite>().SetSprite(Value);
				}
			}
		}

		if (type == Type.modifyDoor) {
			for (int i=0;i<trueTargets.Count;i++)  {
				if (trueTargets[i] != null) {
					if (doorModifyType == DoorModify.open) {
						Door door = trueTargets[i].GetComponent<Door> ();
						if (door != null) {
							// The point passed to open lies 10 units from the door along
							// directionAbsolute.
							door.open (trueTargets[i].transform.position + Core.getDirectionOffset (directionAbsolute)*10, null);
						}
					}
					if (doorModifyType == DoorModify.close) {
						Door door = trueTargets[i].GetComponent<Door> ();
						if (door != null) {
							door.close (null);
						}
					}
				}
			}
		}

		if (type == Type.closeDoor) {
			for (int i=0;i<trueTargets.Count;i++)  {
				if (trueTargets[i] != null) {
					// Unlike modifyDoor, closeDoor and unlockDoor also search child objects for
					// the component.
					Door door = trueTargets[i].GetComponentInChildren<Door> ();
					if (door != null) {
						door.close (null);
					}
				}
			}
		}

		if (type == Type.unlockDoor) {
			for (int i=0;i<trueTargets.Count;i++)  {
				if (trueTargets[i] != null) {
					Locked locked = trueTargets[i].GetComponentInChildren<Locked>();
					if (locked != null) {
						locked.unlock();
					}
				}
			}
		}

		if (type == Type.timeScale) {
			Debug.Log ("timeScale");
			// The coroutine runs on Core.Controller, so it keeps going after this fire ends;
			// duration and magnitude are passed as they are.
			Core.Controller.StartCoroutine (Core.Controller.alterTimeScale (duration,magnitude));
		}

		if (type == Type.cameraEffect) {
			if (cameraEffectType == CameraEffectType.contrastStretch) {
				Core.CamMain.GetComponent<ContrastStretchEffect>().enabled = true;
			}
			if (cameraEffectType == CameraEffectType.DarknessFade) {
				// Inputs are blocked for floatValue seconds while the screen fades to black over
				// floatValue seconds; with floatValue as the Invoke delay, a value of 2 fades in
				// for 2 seconds and then starts a 2-second fade back.
				Core.forbidInputsFor(floatValue);
				Core.UI.tweenBlackScreen(new Color (0.0f, 0.0f, 0.0f, 1f) , floatValue);
				
				Core.Controller.Invoke (() => {
					Core.UI.tweenBlackScreen(new Color (0.0f, 0.0f, 0.0f, 0.0f) , floatValue);
				}, floatValue);
			}
		}

		if (type == Type.changeIdleSound) {
			for (int i=0;i<trueTargets.Count;i++) {
				if (trueTargets[i] != null) {
					CharacterSounds sounds = trueTargets[i].GetComponentInChildren<CharacterSounds>();
					if (sounds != null) {
						// The name is stored before the loop restarts, so playIdleLoop receives
						// the new sound.
						sounds.idle = Value;
						sounds.playIdleLoop(sounds.idleLoop);
					}
				}
			}
		}

		if (type == Type.playSound) {
			for (int i=0;i<trueTargets.Count;i++) {
				if (trueTargets[i] != null) {
					// With activeModifier, each started sound gets an OnTimeOfDay set to destroy
					// with TimeOfDay(Daytime.day, 0).
					AudioObject _audioObject = AudioController.Play (Value, trueTargets[i].transform);
					if (_audioObject != null && activeModifier) {
						OnTimeOfDay onTimeOfDay = _audioObject.gameObject.AddComponent<OnTimeOfDay> ();
						if (onTimeOfDay != null) {
							onTimeOfDay.destroy = true;
							onTimeOfDay.timeOfDay = new TimeOfDay(Daytime.day,0);
						}
					}
				}
			}
			// With no targets, the sound plays once without a transform.
			if (trueTargets.Count == 0) {
				AudioObject _audioObject = AudioController.Play(Value);
				if (_audioObject != null && activeModifier) {
					OnTimeOfDay onTimeOfDay = _audioObject.gameObject.AddComponent<OnTimeOfDay> ();
					if (onTimeOfDay != null) {
						onTimeOfDay.destroy = true;
						onTimeOfDay.timeOfDay = new TimeOfDay(Daytime.day,0);
					}
				}
			}
		}

		if (type == Type.sound) {
			if (soundModifyType == SoundModify.play) {
				for (int i = 0; i<trueTargets.Count; i++) {
					if (trueTargets [i] != null) {
						// Same as playSound but passes floatValue and two zeros to Play; it only
						// acts when soundModifyType is play.
						AudioObject _audioObject = AudioController.Play (Value, trueTargets [i].transform, floatValue, 0, 0);
						if (_audioObject != null && activeModifier) {
							OnTimeOfDay onTimeOfDay = _audioObject.gameObject.AddComponent<OnTimeOfDay> ();
							if (onTimeOfDay != null) {
								onTimeOfDay.destroy = true;
								onTimeOfDay.timeOfDay = new TimeOfDay (Daytime.day, 0);
							}
						}
					}
				}
				if (trueTargets.Count == 0) {
					AudioObject _audioObject = AudioController.Play (Value, floatValue, 0, 0);
					if (_audioObject != null && activeModifier) {
						OnTimeOfDay onTimeOfDay = _audioObject.gameObject.AddComponent<OnTimeOfDay> ();
						if (onTimeOfDay != null) {
							onTimeOfDay.destroy = true;
							onTimeOfDay.timeOfDay = new TimeOfDay (Daytime.day, 0);
						}
					}
				}
			}
		}

		if (type == Type.openDialogue) {
			if (targetTransform != null) {
				Core.UI.dialogueWindow.initiateDialogue(targetTransform.GetComponent<NPC>());
			}
		}

		if (type == Type.startDream) {
			// The dreaming guards make startDream do nothing during a dream and endDream do
			// nothing outside one.
			if (!Core.dreams.dreaming) {
				Core.dreams.wantToDream = true;
				Core.dreams.StartCoroutine(Core.dreams.prepareDream(Value));
			}
		}

		if (type == Type.endDream) {
			if (Core.dreams.dreaming) {
				Core.dreams.outcome = Value;
				Core.dreams.initiateEndDreaming();
			}
		}
		
		if (type == Type.returnToWorld) {
			Core.outsideLocations.returnToWorld();
		}
		if (type == Type.transportToOutsideLocation) {
			Core.outsideLocations.prepareLocation(Value);
		}
		if (type == Type.teleportObjects) {
			if (targetTransform != null) {
				for (int i = 0; i < trueTargets.Count; i++) {
					if (trueTargets [i] != null) {
						// Every target is moved to the same position; nothing happens if
						// targetTransform is null.
						trueTargets [i].transform.position = targetTransform.position;
					}
				}
			}
		}
		if (type == Type.transportPlayerToObject) {
			// Three steps 0.5 seconds apart: fade to black, then leave an outside location if
			// needed and teleport, then fade back and release input.
			Core.forbidInputs = true;
			Core.UI.tweenBlackScreen(Color.black,0.5f);
			
			Core.Controller.Invoke (() => {
				if (Core.outsideLocations.playerInOutsideLocation) {
					Core.outsideLocations.returnToWorld(false,false);
				}
				// Set again after returnToWorld, so inputs remain blocked until the last step
				// clears them.
				Core.forbidInputs = true;
				// Only the first target is used as the destination; with none, the player stays
				// where it is.
				if (trueTargets.Count > 0 && trueTargets[0] != null) {
					Core.Player.teleportTo(trueTargets[0].transform.position);
				}
				Core.Controller.Invoke(()=>{
					Core.UI.tweenBlackScreen(new Color (0.0f, 0.0f, 0.0f, 0f) , 0.5f);
					Core.forbidInputs = false;
				},0.5f, false);
			}, 0.5f, false);
		}

		if (type == Type.endGame) {
			Core.UI.showEndGame();
		}

		if (type == Type.modifyEvent) {
			if (modifyEventType == ModifyEventType.addEvent) {
				RandomEvent _event = new RandomEvent();
				_event.type = eventType;
				// Only fireWorldEvent events receive settings here: Value as the event, amount as
				// timeToStart, and removal once fired. Other types are added with only their type
				// set.
				if (eventType == RandomEvent.Type.fireWorldEvent)
				{
					_event.Value = Value;
					_event.timeToStart = amount;
					_event.wantToStartToday = true;
					_event.removeOnFire = true;
				}
				Core.events.events.Add(_event);
			}
		}

		if (type == Type.tweenColor) {
			for (int i =0; i < trueTargets.Count; i++) {
				if (trueTargets [i] != null) {
					Core.tweenColor (trueTargets [i], destColor, floatValue);
				}
			}
		}

		if (type == Type.switchItemOnOff) {
			for (int i =0; i < trueTargets.Count; i++) {
				if (trueTargets [i] != null) {
					Item item = trueTargets [i].GetComponentInChildren<Item> ();
					if (item != null) {
						if (activeModifier) {
							item.turnOn ();
						} else {
							item.turnOff ();
						}
					} else {
						Debug.Log ("Found GO, but not item when trying to switch it on/off through Event "+trueTargets [i]);
					}
				}
			}
		}

		if (type == Type.modifyComponent) {
			for (int i=0;i<trueTargets.Count;i++) {
				if (trueTargets[i] != null) {
					// Value names the component and Value2 one of its public fields. Errors go to
					// logToConsole with the target as context.
					Component component = trueTargets[i].GetComponent(Value);
					if (component != null) {
						System.Reflection.FieldInfo fieldInfo = component.GetType().GetField(Value2);
						if (fieldInfo != null) {
							// Priority: a non-empty stringValue is written as is; otherwise
							// activeModifier adds intValue, relentlessPursuit writes
							// activeModifier2 as a bool, and anything else writes intValue.
							if (string.IsNullOrEmpty(stringValue)) {
								if (activeModifier) {
									// Example: a float field holding 1.5 with intValue 2 becomes
									// 3.5. A field that is neither float nor int throws at the
									// (int) unboxing.
									if (fieldInfo.GetValue(component) is float) {
										fieldInfo.SetValue(component,(float) fieldInfo.GetValue(component) + intValue);
									} else {
										fieldInfo.SetValue(component, (int) fieldInfo.GetValue(component) + intValue);
									}
								} else if (relentlessPursuit) {
									fieldInfo.SetValue(component, activeModifier2);
								} else {
									fieldInfo.SetValue(component, intValue);
								}
							} else {
								fieldInfo.SetValue(component, stringValue);
							}
						} else {
							logToConsole("FieldInfo "+Value2 + " not found!", trueTargets[i]);
						}
					} else {
						logToConsole("Component "+Value + " not found!", trueTargets[i]);
					}
				}
			}
		}

		if (type == Type.worldFlag) {
			// Value names the world flag and activeModifier is its new state.
			Core.flags.setFlag(Value, activeModifier);
		}

		
		if (type == Type.addRecipes) {
			for (int i=0; i < prefabList.Count; i++) {
				if (prefabList[i] != null) {
					CraftingRecipes recipes = (prefabList[i] as GameObject).GetComponent<CraftingRecipes>();
					// A recipe is added only when the player has none for the InvItem type on the
					// same prefab, so the prefab needs both components.
					if (recipes != null && !Core.Player.hasRecipe(recipes.GetComponent<InvItem>().type) ) {
						Core.Player.recipes.Add(recipes);
					}
				}
			}
		}

		if (type == Type.addOrRemoveItem) {
			for (int i=0; i < prefabList.Count; i++) {
				// Empty slots are skipped; other entries must be GameObjects, because another
				// asset type throws here.
				if (prefabList[i] == null) continue;
				InvItem invItem = (prefabList[i] as GameObject).GetComponent<InvItem>();
				if (invItem != null) {
					// activeModifier sends the change to the player's inventory, otherwise to each
					// target's Inventory; activeModifier2 removes amount instead of adding it.
					if (activeModifier) {
						if (activeModifier2) {
							Core.Inventory.removeItemAmountFromPlayer(invItem.type, amount);
						} else {
							Core.Inventory.addItemTypeToPlayer(invItem.type, amount);
						}
					} else {
						for (int j=0; j < trueTargets.Count;j++) {
							if (trueTargets[j] != null) {
								Inventory targetInv = trueTargets[j].GetComponent<Inventory>();
								if (targetInv != null) {
									if (activeModifier2) {
										targetInv.removeItemAmount(invItem.type, amount);
									} else {
										targetInv.addItemType(invItem.type, amount);
									}
								}
							}
						}
					}	
				}
			}
		}
		
		if (type == Type.addJournalItem) {
			for (int i=0; i < prefabList.Count; i++) {
				if (prefabList[i] != null) {
					InvItem invItem = (prefabList[i] as GameObject).GetComponent<InvItem>();
					if (invItem != null) {
						// InvItem and JournalEntry are checked independently, so a prefab carrying
						// both adds both kinds of entry.
						Core.Inventory.addJournalItem(invItem.type, activeModifier, activeModifier2);
					}
					JournalEntry jEntry = (prefabList[i] as GameObject).GetComponent<JournalEntry>();
					if (jEntry != null) {
						Core.UI.journal.addJournalEntry(jEntry.name,activeModifier2);
					}
				}
			}
		}
		
		
		if (type == Type.tweenTime) {
			// DOTween animates Core.Controller.CurrentTime to magnitude over duration seconds. The
			// (int) cast drops the fraction, so 7.9 targets 7.
			DG.Tweening.DOTween.To (()=> Core.Controller.CurrentTime, x=> Core.Controller.CurrentTime = x, (int) magnitude, duration);
		}

	}

	/// <summary>
	/// With activeModifier2, one argument is sent: stringValue if non-empty, else floatValue if
	/// non-zero, else intValue. Example: an empty stringValue and floatValue 0 send intValue. Any
	/// exception is logged, not rethrown, so fire carries on.
	/// </summary>
	void runFunction(GameObject destGO) {
		try{
			if (activeModifier2) { 
				if (!string.IsNullOrEmpty(stringValue)) {
					destGO.SendMessage(Value, stringValue);
				} else if (floatValue != 0) {
					destGO.SendMessage(Value, floatValue);
				} else {
					destGO.SendMessage(Value, intValue);
				}
			} else {
				destGO.SendMessage (Value);
			}
		} catch(System.Exception ex) {
			Debug.LogError(ex);
		}
	}

	/// <summary>
	/// Logs as an error naming the event type, with _obj as the context object in the console.
	/// </summary>
	public void logToConsole(string msg, GameObject _obj) {
		UnityEngine.Debug.LogError ("Error when firing "+type+" gameEvent. "+msg, _obj);
	}

	/// <summary>
	/// Only the debug type reacts, by logging; every other type does nothing.
	/// </summary>
	public void fireExit () {
		if (type == Type.debug) {
			Debug.Log("fireExit");
		}
	}




	/// <summary>
	/// Saved form of a GameEvent: the object references become IDs through Core, and the other
	/// fields are left out.
	/// </summary>
	public class SaveState
	{
		public bool disabled;
		public List<int> targetGameObjectsIDs = new List<int>();
		public List<int> targetParentsIDs = new List<int>();
		public int sourceTransformID;
		public int targetTransformID;
		
		public SaveState() {}
		
		public SaveState(GameEvent gameEvent) {
			disabled = gameEvent.disabled;
			targetGameObjectsIDs = Core.getIDsFrom(gameEvent.targetGameObjects);
			targetParentsIDs = Core.getIDsFrom(gameEvent.targetParents);
			sourceTransformID = Core.getIDFrom(gameEvent.sourceTransform);
			targetTransformID = Core.getIDFrom(gameEvent.targetTransform);

		}
		
		/// <summary>
		/// Target lists are always replaced from IDs, but sourceTransform and targetTransform are
		/// restored only when they are currently null, so a reference already set on the event is
		/// kept.
		/// </summary>
		public void loadValues(GameEvent gameEvent){
			gameEvent.disabled = disabled;
			gameEvent.targetGameObjects = Core.getGOsFromID (targetGameObjectsIDs);
			gameEvent.targetParents = Core.getTransformsFromID (targetParentsIDs);
			if (gameEvent.sourceTransform == null){
				gameEvent.sourceTransform = Core.getTransformFromID (sourceTransformID);
			}
			if (gameEvent.targetTransform == null){
				gameEvent.targetTransform = Core.getTransformFromID (targetTransformID);
			}
		}
	}




}
