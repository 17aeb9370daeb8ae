/*
 * Runs the dream sequence. A preset is chosen and its location prepared, and when that location
 * spawns, the player's real-world position, time, inventory and hotbar are snapshotted before the
 * preset's camera effects, music, health and time take over. Callers drive it in order:
 * prepareDream, then onLocationSpawned (which calls startDreaming), then initiateEndDreaming, and
 * finally endDreaming or, for a chained dream, wantToSwitchDream. The string field outcome picks
 * which outcome of the current preset applies, and the resolved outcomePreset is shared by the
 * ending methods. Random presets leave presetList once used, and SaveState persists that shrinking
 * list by name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
public class Dreams : MonoBehaviour
{
	/// <summary>
	/// Set by startDreaming and cleared only by endDreaming; wantToSwitchDream leaves it true.
	/// </summary>
	public bool dreaming;
	public bool wantToDream;
	public bool dreamPrepared;

	/// <summary>
	/// Gives startDreaming the player spawn and the music position; endDreaming and
	/// wantToSwitchDream destroy its object after 4 seconds.
	/// </summary>
	public Location dreamLocation;
	public DreamTransition startTransition;
	public DreamTransition currentTransition;
	/// <summary>
	/// Real-world position and time captured on entering a dream and restored by endDreaming.
	/// </summary>
	public Vector3 positionCopy;
	public float timeCopy;
    /// <summary>
    /// Inventory and hotbar snapshots; they stay empty on a first play, and endDreaming restores
    /// both only when the inventory snapshot is non-empty.
    /// </summary>
    public List<InvSlot> inventorySlotsCopy = new List<InvSlot>();
    public List<InvSlot> hotbarSlotsCopy = new List<InvSlot>();
    /// <summary>
    /// Name of the outcome to apply when the dream ends; getOutcome matches it against the preset's
    /// outcomes and falls back to one named default.
    /// </summary>
    public string outcome;

	public DreamPreset preset;
    /// <summary>
    /// Resolved by initiateEndDreaming and kept after the dream ends until onActivatedLocation
    /// clears it.
    /// </summary>
    DreamPreset.Outcome outcomePreset;
	public bool switchingDreams;
	public string dreamToSwitchTo;

	public bool hadDreamAtLvl3;
	public bool hadDreamAtLvl5;

	public List<DreamPreset> presetList = new List<DreamPreset>();
	/// <summary>
	/// Keyed by each preset's GameObject name, so Dictionary.Add throws if two presets share a
	/// name. It is filled once in Start, so presets later removed from presetList can still be
	/// found by name.
	/// </summary>
	Dictionary<string,DreamPreset> presetDict = new Dictionary<string,DreamPreset>();

	void Awake()
	{
	}

	void Start()
	{
		for (int i = 0; i < presetList.Count; i++) {
			if (presetList [i] == null || presetList [i].gameObject == null) {
				continue;
			}
			presetDict.Add (presetList [i].gameObject.name, presetList [i]);
		}

		// Entering play already dreaming, outside random generation, re-applies the preset's
		// camera effects and time directly, without the location spawn path.
		if (dreaming && !Core.randomGeneration) {
			preset = getPreset ();
			modifyCamEffects (true);
			Core.Controller.CurrentTime = preset.time;
			if (preset.music != string.Empty) {
				AudioController.Play (preset.music, preset.musicVolume);
			}
			AudioController.StopMusic ();
		}
	}

	/// <summary>
	/// A named preset comes from presetDict. With no name, one of the remaining presets marked
	/// isRandomDream is drawn uniformly and removed from presetList so it cannot be drawn again; at
	/// least one must remain or the index throws. In testing mode the preset is loaded from
	/// Resources by the name of the object tagged Location.
	/// </summary>
	DreamPreset getPreset(string presetName="")
	{
		if (presetName != string.Empty) {
			return presetDict [presetName];
		} else {
			if (!Core.testingDream) {
				List<DreamPreset> randomPresets = new List<DreamPreset> ();
				for (int i = 0; i < this.presetList.Count; i++) {
					if (this.presetList [i] != null && this.presetList [i].isRandomDream) {
						randomPresets.Add (this.presetList [i]);
					}
				}
				DreamPreset dreamPreset = randomPresets [Random.Range (0, randomPresets.Count)];
				this.presetList.Remove (dreamPreset);
				return dreamPreset;
			} else {
				//test specific dream location, change preset to the one going to
				return (Resources.Load ("DreamPresets/" + GameObject.FindGameObjectWithTag ("Location").gameObject.name) as GameObject).GetComponent<DreamPreset> ();
			}
		}
	}

	/// <summary>
	/// Picks the preset and sets dreamPrepared before asking outsideLocations to prepare the
	/// location named after it. Component.name is the GameObject name, so it matches presetDict
	/// keys. Dreaming starts only when onLocationSpawned later sees dreamPrepared.
	/// </summary>
	public IEnumerator prepareDream(string presetName="", int dreamId=0)
	{
		if (!Core.Player.firstPlay) {
			Core.Controller.fadeAudio (true, 0.5f, true);
		}
		preset = getPreset (presetName);

		dreamPrepared = true;
		Core.outsideLocations.prepareLocation (preset.name);
		yield return 0;
	}

	/// <summary>
	/// Starts a prepared dream first, then lets the current transition and outsideLocations react,
	/// in that order.
	/// </summary>
	public void onLocationSpawned()
	{
		if (dreamPrepared) {
			startDreaming ();
		}
		if (currentTransition != null) {
			currentTransition.onLoaded ();
		}
		Core.outsideLocations.onSpawnedLocation ();
	}

	/// <summary>
	/// When true, copies the preset's wiggle and color-grading settings onto the main camera,
	/// adding a PP_Wiggle if it is absent. When false, sets the blend to 0, restores the camera's
	/// default LUT and removes the wiggle component.
	/// </summary>
	void modifyCamEffects(bool active)
	{
		var ampCol = Core.CamMain.GetComponent<AmplifyColorEffect>();

		if (active) {
			//PP_Wiggle
			PP_Wiggle wiggle = preset.GetComponent<PP_Wiggle> ();
			if (wiggle != null) {
				PP_Wiggle pp_wiggle = Core.CamMain.GetComponent<PP_Wiggle> ();
				if (pp_wiggle == null) {
					pp_wiggle = Core.CamMain.gameObject.AddComponent<PP_Wiggle> ();
				}
				pp_wiggle.shader = wiggle.shader;
				pp_wiggle.speed = wiggle.speed;
				pp_wiggle.amplitude = wiggle.amplitude;
				pp_wiggle.enabled = true;
			}

			//amplify color effects
			AmplifyColorEffect ampColPreset = preset.GetComponent<AmplifyColorEffect> ();
			if (ampColPreset != null) {
				ampCol.BlendAmount = ampColPreset.BlendAmount;
				ampCol.LutTexture = ampColPreset.LutTexture;
				ampCol.LutBlendTexture = ampColPreset.LutBlendTexture;
				ampCol.MaskTexture = ampColPreset.MaskTexture;
			}
		} else {
			ampCol.BlendAmount = 0;
			ampCol.LutTexture = Core.CamMain.defaultAmplifyColorLutTexture;
			Destroy (Core.CamMain.GetComponent<PP_Wiggle> ());
		}
	}

	public void startDreaming()
	{
		// Skipped when switching dreams, so positionCopy and timeCopy keep the real-world values
		// from the first dream.
		if (!dreaming) {
			positionCopy = Core.Player._transform.position;
			timeCopy = Core.Controller.CurrentTime;
		}

		// A first play has no real inventory to keep, so nothing is snapshotted and endDreaming
		// skips restoring.
		if (!Core.Player.firstPlay && !dreaming) {
            inventorySlotsCopy = Core.Inventory.slotsCopy(); //copy player inventory
            hotbarSlotsCopy = Core.Hotbar.slotsCopy(); //copy player inventory
		}
		dreaming = true;
		Core.spawnCharactersAtNight = false;

		Core.rain.hide ();
		modifyCamEffects (true);
		AudioController.StopMusic ();
		if (!Core.Player.firstPlay) {
			Core.Controller.fadeAudio (false, 0.5f, true);
		}
		if (preset.music != string.Empty) {
			AudioController.Play (preset.music, dreamLocation.transform, 0.3f, 5);
		}
		// startingHealth is a fraction of maxHealth, and 0 keeps the current health: maxHealth 120
		// with startingHealth 0.5 gives 60.
		if (preset.startingHealth != 0) {
			Core.Player.health = Core.Player.maxHealth * preset.startingHealth;
		}
		if (preset.antagonistMode) {
			Core.Player.isAntagonist = true;
		} else {
			Core.Player.isAntagonist = false;
		}

		//Clear hotbar
		Core.Hotbar.clear();

        if (preset.isRandomDream)
        {
            Core.Hotbar.hide();
            Core.Hotbar.show();
        }

		//Clear inventory
		Core.Inventory.clear();
		Core.Inventory.hide();

        Core.Player.switchAniLibrary("PlayerNoneAnims");
		Core.Player.currentItem = Core.Player.fists;
		// Dreams start empty-handed: fists are equipped and only slot 0 ends up selected.
		for (int i = 0; i < Core.Hotbar.slots.Count; i++) {
			Core.Hotbar.slots [i].deselect ();
		}
		Core.Hotbar.selectSlot (0, true);

		Core.Controller.CurrentTime = preset.time;

		// On a first play the input lock is left as it is; otherwise control returns to the player
		// here.
		if (!Core.Player.firstPlay) {
			Core.forbidInputs = false;
		}
		Core.Player.teleportTo (dreamLocation.playerSpawn.transform.position);

		// Fades the top black screen to transparent over half a second, only if it is not already
		// fully clear.
		if (Core.UI.blackScreenTop.GetComponent<tk2dBaseSprite> ().color.a != 0) {
			Core.UI.tweenBlackScreenTop (new Color (0, 0, 0, 0), 0.5f);
		}
    }

	/// <summary>
	/// Locks input, resolves outcomePreset from outcome, then starts that outcome's transition. If
	/// no outcome matches and none is named default, nothing further happens here and input stays
	/// locked.
	/// </summary>
	public void initiateEndDreaming()
	{
		Core.Player.deselectObject (resetInteraction: true);
		Core.forbidInputs = true;
        outcomePreset = getOutcome();
        if (outcomePreset != null)
        {
            if (outcomePreset.transition != null)
            {
                outcomePreset.transition.transition();
            }
            else
            {
                Debug.LogError("No transition in dream outcome " + outcomePreset);
            }
        }
	}

	void stopAllSounds()
	{
	}

    /// <summary>
    /// Does nothing unless dreaming. Order matters: the inventory is cleared before the snapshots
    /// are moved back, the real-world time is restored before outcome effects and any custom end
    /// time apply, and the save comes after all of that.
    /// </summary>
    public void endDreaming()
    {
	    if (dreaming)
	    {
			Core.Player.deselectObject (resetInteraction: true);
			Core.dreams.dreamPrepared = false;
			// With endAfterTutorial set, the application quits here and no state is restored.
			if (Core.Controller.endAfterTutorial) {
				Application.Quit ();
				return;
			}
            Core.rain.unhide();
            if (Core.displayTestMessages)
            {
                Debug.Log("endDream " + outcome);
            }

            Core.UI.journal.clearDreamEntries();

            stopAllSounds();

            Core.spawnCharactersAtNight = true;

			wantToDream = false;
			dreaming = false;

			modifyCamEffects (false);

            if (Core.Player.openedItemInventory != null)
            {
                Core.Player.openedItemInventory.hide();
            }

            if (Core.Player.progressBar != null)
            {
                Core.Player.progressBar.stop();
            }

            if (Core.pickedUpItem != null)
            {
                Core.pickedUpItem = null;
            }

            Core.Hotbar.clear();
            //Clear inventory
            Core.Inventory.clear();

            if (inventorySlotsCopy.Count > 0)
            {
                Inventory.moveSlots(inventorySlotsCopy , Core.Inventory.slots); //copy player inventory copy back into inventory
                Inventory.moveSlots(hotbarSlotsCopy , Core.Hotbar.slots); //copy player hotbar copy back into inventory
                Core.Hotbar.hide();
                Core.Hotbar.show();
            }

            Vector3 returnPos = positionCopy;

			//if starter dream
			if (Core.Player.firstPlay) {
				returnPos = Core.WorldGenerator.playerBase.transform.Find("PlayerSpawn").position;
				Core.Player.firstPlay = false;
				timeCopy = 400;
			}

			Core.Player.teleportTo (returnPos);
			Core.WorldGrid.setGrid ("World");

			Core.Hotbar.selectSlot (0, true);

			// Removes every character effect and its skillbar icon so nothing from the dream
			// carries into the real world.
			Core.Player.effects.activeEffects.Clear();
			var effects = Core.Player.gameObject.GetComponentsInChildren<CharacterEffect>();
			for(int i=0; i<effects.Length; i++)
			{
				Destroy(effects[i]);
			}
			for(int i=0; i<Core.Skillbar.effectIcons.Count; i++) {
				Destroy(Core.Skillbar.effectIcons[i].gameObject);
			}
			Core.Skillbar.effectIcons.Clear();

			Core.Controller.CurrentTime = (int)timeCopy;

            //dream outcome affects real world
            if (outcomePreset != null)
            {
                // Each effect is applied by its type; effects whose required reference is unset
                // are skipped.
                for (int i = 0; i < outcomePreset.effects.Count; i++)
                {
                    var effect = outcomePreset.effects[i];
                    if (effect.type == DreamPreset.Outcome.Effect.Type.createInvItem)
                    {
                        if (effect.invItem != null)
                        {
                            InvItem item = (effect.invItem as GameObject).GetComponent<InvItem>();
                            Core.Inventory.addItemTypeToPlayer(item.type, effect.amount, true);
                        }
                    }
                    else if (effect.type == DreamPreset.Outcome.Effect.Type.transferToDream)
                    {
                        if (effect.destPrefab != null)
                        {
                            // Starts the next dream after dreaming has been cleared, so its
                            // startDreaming takes a fresh snapshot.
                            StartCoroutine(prepareDream(effect.destPrefab.name, 1));

							Core.Hotbar.clear();
							Core.Hotbar.refresh();
                        }
                    }
                    else if (effect.type == DreamPreset.Outcome.Effect.Type.fireGameEvent)
                    {
                        if (effect.destPrefab != null)
                        {
                            var gameEvents = (effect.destPrefab as GameObject).GetComponent<GameEvents>();
                            if (gameEvents != null)
                            {
                                // fired is reset first so the events run even if they fired
                                // before.
                                gameEvents.fired = false;
                                gameEvents.fire();
                            }
                        }
                    }
                    else if (effect.type == DreamPreset.Outcome.Effect.Type.addJournalItem)
                    {
                        if (effect.invItem != null)
                        {
                            InvItem item = (effect.invItem as GameObject).GetComponent<InvItem>();
                            if (item != null)
                            {
                                Core.Inventory.addJournalItem(item.type, false, true);
                            }
                            JournalEntry entry = (effect.invItem as GameObject).GetComponent<JournalEntry>();
                            if (entry != null)
                            {
                                Core.UI.journal.addJournalEntry(entry.name, true);
                            }
                        }
                    }
                    else if (effect.type == DreamPreset.Outcome.Effect.Type.fireWorldEvent)
                    {
                        Core.events.fireWorldEvent(effect.worldEventType);
                    }
                }
                // A custom end time overrides the restored timeCopy.
                if (outcomePreset.customEndTime)
                {
                    Core.Controller.CurrentTime = outcomePreset.endTime;
                }
            }

            if (dreamLocation != null && dreamLocation.gameObject != null)
            {
                // The object is destroyed after a 4 second delay.
                Destroy(dreamLocation.gameObject , 4);
            }

			Core.saveManager.Save(true, true, false);

			Core.Player.endDreaming(outcomePreset != null && outcomePreset.dontLieDown);
	    }
    }

	/// <summary>
	/// Takes the first transferToDream effect with a destination in the resolved outcome, ends the
	/// player's dream state, prepares the destination and returns true. Unlike endDreaming it
	/// leaves dreaming true and restores nothing, so the next startDreaming keeps the original
	/// snapshot. Returns false when there is no outcome or no such effect.
	/// </summary>
	public bool wantToSwitchDream()
	{
		if (outcomePreset != null) {
			for (int i = 0; i < outcomePreset.effects.Count; i++) {
				var effect = outcomePreset.effects [i];
				if (effect.type == DreamPreset.Outcome.Effect.Type.transferToDream) {
					if (effect.destPrefab != null) {
						Core.Player.endDreaming (outcomePreset.dontLieDown);
						StartCoroutine(prepareDream(effect.destPrefab.name, 1));
						Core.Hotbar.clear();
						Core.Hotbar.refresh();

                        if (dreamLocation != null && dreamLocation.gameObject != null)
                        {
                            Destroy(dreamLocation.gameObject , 4);
                        }

						return true;
					}
				}
			}
		}
		return false;
	}

    public void onTransitionFadeIn()
    {
    }

	/// <summary>
	/// Outside a dream, notifies a pending outcome's transition and clears outcomePreset, so later
	/// activations do nothing until the next dream ends.
	/// </summary>
	public void onActivatedLocation()
	{
		if (!dreaming) {
			if (outcomePreset != null) {
				outcomePreset.transition.onLoaded ();
				outcomePreset = null;
			}
		}
	}

    /// <summary>
    /// Works in two passes. An outcome whose name equals outcome wins; otherwise the first one
    /// named default is used, and null if neither exists. Example: with outcomes win and default,
    /// outcome "win" returns win, and "lose" returns default.
    /// </summary>
    DreamPreset.Outcome getOutcome()
    {
        for(int i=0; i<preset.outcomes.Count; i++)
        {
            var testedOutcome = preset.outcomes[i];
            if (testedOutcome != null && outcome == testedOutcome.name)
            {
                return testedOutcome;
            }
        }
        for(int i=0; i<preset.outcomes.Count; i++)
        {
            if (preset.outcomes[i].name == "default")
            {
                return preset.outcomes[i];
            }
        }
        return null;
    }

	/// <summary>
	/// Persists the remaining presets by GameObject name. loadValues replaces presetList by loading
	/// each name from Resources/DreamPresets, so presets drawn earlier stay excluded after loading.
	/// </summary>
	public class SaveState
	{
		public bool hadDreamAtLvl3;
		public bool hadDreamAtLvl5;
		public List<string> presetList = new List<string>();

		public SaveState() {}

		public SaveState(Dreams dreams)
		{
			for (int i = 0; i < dreams.presetList.Count; i++) {
				this.presetList.Add (dreams.presetList [i].gameObject.name);
			}
			this.hadDreamAtLvl3 = dreams.hadDreamAtLvl3;
			this.hadDreamAtLvl5 = dreams.hadDreamAtLvl5;
		}

		public void loadValues(Dreams dreams)
		{
			dreams.presetList.Clear ();
			for (int i = 0; i < presetList.Count; i++) {				
				dreams.presetList.Add ((Resources.Load ("DreamPresets/" + presetList [i]) as GameObject).GetComponent<DreamPreset> ());
			}
			dreams.hadDreamAtLvl3 = hadDreamAtLvl3;
			dreams.hadDreamAtLvl5 = hadDreamAtLvl5;
		}
	}
}
