/*
 * Runs the in-game journal: opening it pauses the game and shows one tab page (skills, dated
 * journal entries, notes, keys, items or locations) that is rebuilt each time by spawning prefabs
 * under that page's transform and torn down by destroying them. The data behind the tabs lives in
 * dictionaries keyed by type string, filled by addNote and addJournalEntry, pruned by
 * clearDreamEntries and copied to and from the nested SaveState. Update raycasts left clicks
 * against layer 17 and dispatches on the hit collider's name to switch tabs, turn journal spreads
 * or open a single note overlay (showNote/hideNote). Info popups go through a busy flag and a
 * first-in-first-out queue, so that each is shown, faded out and only then followed by the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class Journal : MonoBehaviour {
	public tk2dSprite bookmarks;
	public tk2dSprite pages;
	/// <summary>
	/// Root of the skills tab; open falls back to it when no tab has been viewed yet.
	/// </summary>
	public Transform me;
	public Transform journalEntries;
	public Transform notes;
	public Transform keys;
	public Transform items;
	public Transform locations;

	/// <summary>
	/// Overlay for a single opened note; while it is active, Update ignores tab and page buttons.
	/// </summary>
	public GameObject note;

	/// <summary>
	/// The tab root now drawn, or null after hideCurrentPage; gotoPage returns early when asked for
	/// this same page.
	/// </summary>
	public Transform currentPage;
	public bool opened;
	public bool draggingNote;
	public Vector2 initialNotePos;
	public Vector2 dragNoteStartPos;
	public Dictionary<string, Note> notesDict = new Dictionary<string, Note>();
	public Dictionary<string, Key> keysDict = new Dictionary<string, Key>();
	public Dictionary<string, Item> itemsDict = new Dictionary<string, Item>();
	public Dictionary<string, JournalEntry> journalEntriesDict = new Dictionary<string, JournalEntry>();
	/// <summary>
	/// Values equal their keys, since loadValues adds each location as (type, type).
	/// </summary>
	public Dictionary<string, string> locationsDict = new Dictionary<string, string>();
	/// <summary>
	/// Left page number of the shown spread; it starts at 1 and only moves by 2, so it stays odd
	/// and the right page is always one higher.
	/// </summary>
	public int journalEntriesPage = 1; //dokąd numerujemy strony na lewo

	/// <summary>
	/// Set while a popup is on screen or fading; new popups are queued instead of shown.
	/// </summary>
	private bool showingPopup;
	private List<QueuedPopup> queuedPopups = new List<QueuedPopup>();
	/// <summary>
	/// Day headers created since the last visible entry; they are destroyed if the entries after
	/// them fall outside the shown spread.
	/// </summary>
	public List<GameObject> entryObjectsToDestroy = new List<GameObject>();
	// Use this for initialization
	void Start() {

	}

	/// <summary>
	/// Toggles the journal according to the opened flag.
	/// </summary>
	public void openClose() {
		if(opened) close();
		else open();
	}

	/// <summary>
	/// Pauses the game and swaps the player UI for the journal before drawing any page.
	/// </summary>
	public void open() {
		Core.Player.deselectObject();
		Core.UI.hidePlayerUI();
		Core.inventoryController.itemPopup.hide();
		Core.pause();
		opened = true;
		Core.UI.journal.gameObject.SetActive(true);

		// Reopening returns to the last viewed tab, drawn afresh; on the first open it starts on the
		// skills tab.
		Transform page = currentPage != null ? currentPage : me;
		// Nulling currentPage here is what forces the redraw, because gotoPage does nothing when
		// the target equals currentPage; the local page keeps the old value first.
		hideCurrentPage();
		gotoPage(page);
	}

	/// <summary>
	/// Undoes open only if the journal is open, so a second call does nothing.
	/// </summary>
	public void close() {
		if(opened) {
			Core.UI.showPlayerUI();
			opened = false;
			Core.UI.journal.gameObject.SetActive(false);
			Core.unpause();
			Core.Player.selectCurrentInteractedWithObject();
		}
	}

	/// <summary>
	/// The first note of a type is kept; a duplicate is only logged and never replaces it.
	/// </summary>
	public void addNote(Note note) {
		if(!notesDict.ContainsKey(note.type)) notesDict.Add(note.type, note);
		else Debug.Log("Istnieje już taka sama nazwa journalnote!! " + note.type);
	}

	/// <summary>
	/// Destroys the spawned content of whichever tab is current but leaves the tab's own GameObject
	/// active; deactivateAllPages does that.
	/// </summary>
	void hideCurrentPage() {
		if(currentPage == notes) {
			hideNotes();
		} else if(currentPage == journalEntries) {
			hideJournalEntries();
		} else if(currentPage == keys) {
			hideKeys();
		} else if(currentPage == items) {
			hideItems();
		} else if(currentPage == me) {
			hideMe();
		} else if(currentPage == locations) {
			hideLocations();
		}
		currentPage = null;
	}

	/// <summary>
	/// Sprite names join a tab number and the stored language code, e.g. a stored code of "en" on
	/// the journal tab loads "journal_02_bookmars_02_en".
	/// </summary>
	void gotoPage(Transform destPage) {
		if(currentPage == destPage) return;

		hideCurrentPage();
		deactivateAllPages();
		// Each tab switch picks a new random paper background.
		setRandomPagesSprite();
		destPage.gameObject.SetActive(true);

		currentPage = destPage;
		AudioController.Play("UI_selectItem");

		if(currentPage == me) {
			bookmarks.SetSprite("journal_02_bookmars_01_" + PlayerPrefs.GetString("LanguageCode"));
			showMe();
		} else if(currentPage == journalEntries) {
			bookmarks.SetSprite("journal_02_bookmars_02_" + PlayerPrefs.GetString("LanguageCode"));
			// Returns to the spread last viewed, not to page 1.
			showJournalEntries(journalEntriesPage);
		} else if(currentPage == notes) {
			bookmarks.SetSprite("journal_02_bookmars_03_" + PlayerPrefs.GetString("LanguageCode"));
			showNotes();
		} else if(currentPage == keys) {
			bookmarks.SetSprite("journal_02_bookmars_07_" + PlayerPrefs.GetString("LanguageCode"));
			showKeys();
		} else if(currentPage == items) {
			bookmarks.SetSprite("journal_02_bookmars_08_" + PlayerPrefs.GetString("LanguageCode"));
			showItems();
		} else if(currentPage == locations) {
			bookmarks.SetSprite("journal_02_bookmars_08_" + PlayerPrefs.GetString("LanguageCode"));
			showLocations();
		}
	}

	// Update is called once per frame
	void Update() {
		// Only a left-button press counts; the ray from the UI camera reaches 2000 units and the
		// mask 1 << 17 hits layer 17 alone.
		if(Input.GetMouseButtonDown(0)) {
			var ray = Core.CamUI.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			if(Physics.Raycast(ray, out hit, 2000f, 1 << 17)) {
				if(!note.activeInHierarchy) {
					if(hit.collider.name == "MeBtn") {
						gotoPage(me);
						return;
					} else if(hit.collider.name == "JournalBtn") {
						gotoPage(journalEntries);
						return;
					} else if(hit.collider.name == "NotesBtn") {
						gotoPage(notes);
						return;
					} else if(hit.collider.name == "KeysBtn") {
						gotoPage(keys);
						return;
					} else if(hit.collider.name == "ItemsBtn") {
						gotoPage(items);
						return;
					} else if(hit.collider.name == "JournalNoteTitle") {
						// Resolves the clicked title through the noteType stored on it by
						// showNotes; a noteType missing from notesDict makes the indexer throw
						// KeyNotFoundException.
						JournalNote.Note n = Core.journalDB.getNote(notesDict[hit.collider.GetComponent<JournalNoteTitle>().noteType].type);
						showNote(n);
					} else if(hit.collider.name == "PreviousPageBtn" && currentPage == journalEntries && journalEntriesPage > 1) {
						journalEntriesPage -= 2;
						showJournalEntries(journalEntriesPage);
					} else if(hit.collider.name == "NextPageBtn" && currentPage == journalEntries) {
						journalEntriesPage += 2;
						showJournalEntries(journalEntriesPage);
					}
				}
				// Tab buttons return earlier, so only the other layer-17 hits reach this flag.
				Core.InputScript.didInstantAction = true;
			}
		}
	}

	/// <summary>
	/// Hides the five tab roots it names so that gotoPage can activate just the destination.
	/// </summary>
	void deactivateAllPages() {
		me.gameObject.SetActive(false);
		notes.gameObject.SetActive(false);
		keys.gameObject.SetActive(false);
		items.gameObject.SetActive(false);
		journalEntries.gameObject.SetActive(false);
	}

	/// <summary>
	/// Lays skills out in two columns of 6, 100 units apart; from index 6 the column moves right
	/// and npYOffset 600 lifts it back, e.g. index 6 gets -600 + 600 = 0, the same height as index
	/// 0.
	/// </summary>
	void showMe() {
		var p = new Vector3(-400, 270, -30);
		float npYOffset = 0;
		for(int i = 0; i < Core.Player.skills.skills.Count; i++) {
			if(i == 6) {
				p = new Vector3(90, 270, -30);
				npYOffset = 600;
			}
			tk2dSprite icon = Core.AddPrefab("UI/Journal/JournalSkillIcon", p + new Vector3(16, -i*100 - 16 + npYOffset, 0), Quaternion.Euler(90, 0, 0), me.gameObject).GetComponent<tk2dSprite>();
			icon.SetSprite("skill_" + Core.Player.skills.skills[i].gameObject.name + "_J");
			tk2dTextMesh keyText = Core.AddPrefab("UI/Journal/JournalKeyTitle", p + new Vector3(80, -i*100 + npYOffset, 0), Quaternion.Euler(90, 0, 0), me.gameObject).GetComponent<tk2dTextMesh>();
			keyText.text = Language.Get(Core.Player.skills.skills[i].gameObject.name + "_name", "Skills"); 
			keyText.Commit();
		}
	}

	/// <summary>
	/// Removes only children named JournalSkillIcon or JournalKeyTitle; since Destroy runs at the
	/// end of the frame, childCount and indices stay stable during the loop.
	/// </summary>
	void hideMe() {
		for(int i = 0; i < me.childCount; i++) {
			if(me.GetChild(i).gameObject.name == "JournalSkillIcon" || me.GetChild(i).gameObject.name == "JournalKeyTitle") Destroy(me.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// One line per location, 50 units apart, in the dictionary's value order, with text from the
	/// "Notes" table.
	/// </summary>
	void showLocations() {
		var p = new Vector3(-400, 270, -30);
		for(int i = 0; i < locationsDict.Count; i++) {
			tk2dTextMesh keyText = Core.AddPrefab("UI/Journal/JournalKeyTitle", p + new Vector3(0, -i*50, 0), Quaternion.Euler(90, 0, 0), locations.gameObject).GetComponent<tk2dTextMesh>();
			keyText.text = Language.Get(locationsDict.Values.ElementAt(i), "Notes");
			keyText.Commit();
		}
	}

	void hideLocations() {
		for(int i = 0; i < locations.childCount; i++) {
			if(locations.GetChild(i).gameObject.name == "JournalKeyTitle") Destroy(locations.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// The integer Random.Range excludes its maximum, so the sprite is one of "journal_04_pages_01"
	/// to "_03".
	/// </summary>
	void setRandomPagesSprite() {
		int randomPage = Random.Range(1, 4);
		pages.SetSprite("journal_04_pages_0" + randomPage);
	}

	/// <summary>
	/// Lays out every entry from page 1 onward, simulating the flow of pages, and keeps only the
	/// objects that land on countedPage equal to journalEntriesPage or journalEntriesPage + 1; the
	/// rest are created and destroyed right away. sidePage 1 is the left page and 2 the right, 480
	/// units over, and an entry whose bottom reaches -660 is moved to the top of the next page.
	/// </summary>
	void showJournalEntries(int destPage) {
		// Clears the previous spread, page numbers included, so that redrawing doesn't stack
		// objects.
		hideJournalEntries();

		var p = new Vector3(-430, 330, -30);
		int day = 0;
		float yOffset = 0;
		int countedPage = 1;
		int sidePage = 1;
		float sideOffset = 480;

		//strona 0
		if(destPage == 1) {
			// The first spread uses a fixed background and gets no left page number.
			pages.SetSprite("journal_04_pages_00");
		}
		//każda inna niż 0, losuj jak zwiykle
		else {
			setRandomPagesSprite();
			tk2dTextMesh entryHeaderText2 = Core.AddPrefab("UI/Journal/JournalEntryText", new Vector3(-414, -314, -30), Quaternion.Euler(90, 0, 0), journalEntries.gameObject).GetComponent<tk2dTextMesh>();
			// sidePage is still 1 here, so this prints journalEntriesPage itself, e.g. 3 on spread
			// 3.
			entryHeaderText2.text = (journalEntriesPage + sidePage - 1).ToString();
			entryHeaderText2.Commit();
		}
		//wstaw numer strony
		tk2dTextMesh entryHeaderText = Core.AddPrefab("UI/Journal/JournalEntryTitle", new Vector3(450, -314, -30), Quaternion.Euler(90, 0, 0), journalEntries.gameObject).GetComponent<tk2dTextMesh>();
		// Right page number, e.g. 4 on spread 3.
		entryHeaderText.text = (journalEntriesPage + sidePage).ToString();
		entryHeaderText.Commit();

		for(int i = 0; i < journalEntriesDict.Count; i++) {
			JournalEntry entry = journalEntriesDict.Values.ElementAt(i);
			global::JournalEntry cEntry = Core.journalDB.getJournalEntry(entry.type);

			// 0 on the left page, 480 on the right.
			float sideMultiplier = (sidePage - 1) * sideOffset;

			tk2dTextMesh titleText = null;
			//if this thing and my predecessor have the same DAY - do nothing
			if(day != entry.day && i >= 1 && journalEntriesDict.Values.ElementAt(i - 1).day != entry.day) {
				day = entry.day;
				titleText = Core.AddPrefab("UI/Journal/JournalEntryTitle", p + new Vector3(sideMultiplier + 160, yOffset, 0), Quaternion.Euler(90, 0, 0), journalEntries.gameObject).GetComponent<tk2dTextMesh>();
				titleText.text = Language.Get("Day", "UI") + " " + day;
				titleText.Commit();
				entryObjectsToDestroy.Add(titleText.gameObject);

				// A header takes 40 units of height.
				yOffset -= 40;
				if(cEntry.hidden) Destroy(titleText);
			}

			float titleOffset = 0;
			string entryName = cEntry.name + "_name";
			tk2dTextMesh entryTitleText = null;
			// Entries flagged noTitle skip the title, and titleOffset stays 0 so the description
			// starts at the title's place.
			if(!cEntry.noTitle) {
				entryTitleText = Core.AddPrefab("UI/Journal/JournalEntryTitle", p + new Vector3(sideMultiplier, yOffset, 0), Quaternion.Euler(90, 0, 0), journalEntries.gameObject).GetComponent<tk2dTextMesh>();
				entryTitleText.text = Language.Get(entryName, "JournalEntries");
				entryTitleText.Commit();

				titleOffset = 34; //wielkość fontu 240
			}

			//jako że jest to omen (koszmar!), wystarczy wpisanie w entry.xml o tej nazwie {1} i {0} by program zastąpił teksty odpowiednimi informacjami!
			//w przypadku zła nie trzeba póki co używać {0}
			string descName = cEntry.name + "_desc";
			tk2dTextMesh descText = Core.AddPrefab("UI/Journal/JournalEntryText", p + new Vector3(sideMultiplier, yOffset - titleOffset, 0), Quaternion.Euler(90, 0, 0), journalEntries.gameObject).GetComponent<tk2dTextMesh>();
			descText.text = Language.Get(descName, "JournalEntries");

			// Placeholders are filled only when the named location exists in a present world
			// generator: {1} becomes the localized "_od" text of the biome at the location, and
			// {0} becomes direction[1] for the location seen from the centroid of that biome's
			// chunks; otherwise they stay in the text.
			if(cEntry.locationName != string.Empty && cEntry.locationName != null) {
				global::Location l = null;
				if(Core.WorldGenerator != null) l = Core.WorldGenerator.getLocation(cEntry.locationName);
				if(l != null) {
					Biome.Type bType = Biome.getBiomeAtPos(l.transform.position).type;
					List<WorldChunk> chunks = Core.WorldGenerator.getChunksOfBiome(bType);
					Vector3 centr = Helpers.getCentroid(chunks);
					string[] direction = Core.WorldGenerator.getLocationDirectionTexts(centr, l);
					descText.text = descText.text.Replace("{1}", Language.Get(bType.ToString() + "_od", "UI")).Replace("{0}", direction[1]);
				}
			}

			descText.Commit();

			float titleSize = 0;
			float descSize = 0;
			// extents is half the bounds size, so doubling gives the full depth along z, which is
			// what is used as the text's height.
			if(entryTitleText != null) titleSize = entryTitleText.GetComponent<Renderer>().bounds.extents.z * 2;

			if(descText != null) descSize = descText.GetComponent<Renderer>().bounds.extents.z * 2;

			yOffset -= descSize + titleSize;

			// An entry that overflows is moved to the top of the next page; countedPage rises
			// every time while sidePage wraps from 2 to 1, e.g. overflowing the right page 2 gives
			// countedPage 3 on sidePage 1.
			if(yOffset <= -660) { 
				countedPage++;
				sidePage++;
				if(sidePage >= 3) {
					sidePage = 1;
				}

				sideMultiplier = (sidePage - 1) * sideOffset;

				if(entryTitleText != null)
					entryTitleText.transform.localPosition = p + new Vector3(sideMultiplier, 0, 0);
				if(descText != null)
					descText.transform.localPosition = p + new Vector3(sideMultiplier, -titleOffset, 0);
				yOffset = 0;
				// Measures from the top of the new page, so yOffset becomes minus the entry's
				// height.
				yOffset -= titleSize + descText.GetComponent<Renderer>().bounds.extents.z * 2;
			}

			// Visible only on the two pages of the spread, e.g. spread 3 keeps entries on counted
			// pages 3 and 4.
			if(countedPage >= journalEntriesPage && countedPage <= journalEntriesPage + 1) {
				// Headers of a shown entry stay.
				entryObjectsToDestroy.Clear();
			} else {
				//This journal entry wasn't shown, remove it!
				if(entryTitleText != null) {
					Destroy(entryTitleText.gameObject);
				}
				if(descText != null)
					Destroy(descText.gameObject);

				// Removes the headers queued since the last visible entry, together with the entry
				// they head.
				for(int t = entryObjectsToDestroy.Count - 1; t >= 0; t--) {
					if(entryObjectsToDestroy[t] != null) Destroy(entryObjectsToDestroy[t]);
				}

				entryObjectsToDestroy.Clear();
			}

			// countedPage never decreases, so once it passes the right page no later entry can
			// show.
			if(journalEntriesPage + 1 < countedPage) {
				break;
				//ten wpis będzie na nastepnej stronie, nie rysuj tego
			}

			sideMultiplier = (sidePage - 1) * sideOffset;

			// Entries with a picture add it under the text, at a fifth of its pixel size, and move
			// down by twice its pixel height.
			if(cEntry.textureName != string.Empty) {
				GameObject texture = Core.AddPrefab("UI/Journal/JournalEntryTexture", p + new Vector3(sideMultiplier, yOffset - 10, 0), Quaternion.Euler(0, 180, 0), journalEntries.gameObject);
				// new Material copies the prefab's material, so the texture assigned next stays on
				// this instance.
				Material textureMaterial = new Material(texture.GetComponent<Renderer>().material);
				textureMaterial.mainTexture = Resources.Load("Journal/JournalEntries/Textures/" + cEntry.textureName) as Texture;
				texture.transform.localScale = new Vector3(textureMaterial.mainTexture.width, 1, textureMaterial.mainTexture.height) / 5f;
				texture.transform.position += new Vector3(textureMaterial.mainTexture.width, textureMaterial.mainTexture.height, -textureMaterial.mainTexture.height);

				texture.GetComponent<Renderer>().material = textureMaterial;

				yOffset -= textureMaterial.mainTexture.height * 2;

				// Same overflow rule as for the text: the picture moves to the top of the next
				// page.
				if(yOffset <= -660) {
					countedPage++;
					sidePage++;
					if(sidePage >= 3) sidePage = 1;

					sideMultiplier = (sidePage - 1) * sideOffset;

					yOffset = 0;
					yOffset -= textureMaterial.mainTexture.height * 2;
					texture.transform.localPosition = p + new Vector3(sideMultiplier, 0, 0) + new Vector3(textureMaterial.mainTexture.width, -textureMaterial.mainTexture.height, 0);
				}
				//if its not actually shown, destroy it

				if(journalEntriesPage > countedPage || countedPage > journalEntriesPage + 1)
					Destroy(texture.gameObject);
			}

			// Hidden entries still use up layout space and advance page counts, but their title
			// and text are removed.
			if(cEntry.hidden) {
				if(entryTitleText != null) Destroy(entryTitleText.gameObject);
				if(descText != null) Destroy(descText.gameObject);
			}

			// A 34-unit gap after each entry.
			yOffset -= 34;
		}
	}

	void hideJournalEntries() {
		Helpers.DestroyChildren(journalEntries);
	}

	/// <summary>
	/// Known types are ignored, so each entry is added and announced once; the new record stores
	/// the current day, dream state and location.
	/// </summary>
	public void addJournalEntry(string type, bool noPopup = false) {
		if(!journalEntriesDict.ContainsKey(type)) {
			global::JournalEntry e = Core.journalDB.getJournalEntry(type);
			if(!noPopup) showJournalInfoPopup("JournalEntry", type);

			JournalEntry newEntry = new JournalEntry(e);
			journalEntriesDict.Add(type, newEntry);
		}
	}

	/// <summary>
	/// Titles are 50 units apart; from index 13 the column moves 500 right and 650 up, e.g. index
	/// 13 gets -650 + 650 = 0, the top of the second column.
	/// </summary>
	void showNotes() {
		for(int ii = 0; ii < notesDict.Count; ii++) {
			var p = new Vector3(-430, 330, -30);
			JournalNote.Note n = Core.journalDB.getNote(notesDict.Values.ElementAt(ii).type);
			string entryName = n.type + "_name";

			if(ii > 12) p += new Vector3(500, 650, 0);

			tk2dTextMesh entryText = Core.AddPrefab("UI/Journal/JournalNoteTitle", p + new Vector3(0, -ii*50, 0), Quaternion.Euler(90, 0, 0), notes.gameObject).GetComponent<tk2dTextMesh>();
			// Stored on the title for Update's click lookup.
			entryText.GetComponent<JournalNoteTitle>().noteType = n.type;
			entryText.text = Language.Get(entryName, "Notes");

			entryText.Commit();
		}
	}

	void hideNotes() {
		Helpers.DestroyChildren(notes);
	}

	/// <summary>
	/// Icon sits at +16/-16 and name at +80 in each 50-unit row.
	/// </summary>
	void showKeys() {
		var p = new Vector3(-430, 330, -30);
		for(int i = 0; i < keysDict.Count; i++) {
			JournalKey.Key key = Core.journalDB.getKey(keysDict.Values.ElementAt(i).type);

			// Keys missing from the database are skipped, but i still advances, so they leave an
			// empty row.
			if(key == null) continue;

			string entryName = key.type + "_name";

			tk2dSprite keyIcon = Core.AddPrefab("UI/Journal/JournalKeyIcon", p + new Vector3(16, -i*50 - 16, 0), Quaternion.Euler(90, 0, 0), keys.gameObject).GetComponent<tk2dSprite>();
			keyIcon.SetSprite(key.iconType);

			tk2dTextMesh keyText = Core.AddPrefab("UI/Journal/JournalKeyTitle", p + new Vector3(80, -i*50, 0), Quaternion.Euler(90, 0, 0), keys.gameObject).GetComponent<tk2dTextMesh>();
			keyText.text = Language.Get(entryName, "Items");
			keyText.Commit();
		}
	}

	void hideKeys() {
		Helpers.DestroyChildren(keys);
	}

	/// <summary>
	/// Same row layout as keys, with names from the "Notes" table.
	/// </summary>
	void showItems() {
		var p = new Vector3(-430, 330, -30);
		for(int i = 0; i < itemsDict.Count; i++) {
			QuestItem.Item item = Core.journalDB.getItem(itemsDict.Values.ElementAt(i).type);
			string entryName = item.type + "_name";

			tk2dSprite keyIcon = Core.AddPrefab("UI/Journal/JournalKeyIcon", p + new Vector3(16, -i*50 - 16, 0), Quaternion.Euler(90, 0, 0), items.gameObject).GetComponent<tk2dSprite>();
			keyIcon.SetSprite(item.iconType);

			tk2dTextMesh keyText = Core.AddPrefab("UI/Journal/JournalKeyTitle", p + new Vector3(80, -i*50, 0), Quaternion.Euler(90, 0, 0), items.gameObject).GetComponent<tk2dTextMesh>();
			keyText.text = Language.Get(entryName, "Notes");
			keyText.Commit();
		}
	}

	void hideItems() {
		Helpers.DestroyChildren(items);
	}

	/// <summary>
	/// Drops every note, key, item and entry flagged inDream, walking from the end and removing by
	/// type; locations are left as they are.
	/// </summary>
	public void clearDreamEntries() {
		for(int i = itemsDict.Count - 1; i >= 0; i--) {
			Item item = itemsDict.Values.ElementAt(i);
			if(item.inDream) itemsDict.Remove(item.type);
		}

		for(int i = notesDict.Count - 1; i >= 0; i--) {
			Note note = notesDict.Values.ElementAt(i);
			if(note.inDream) notesDict.Remove(note.type);
		}

		for(int i = keysDict.Count - 1; i >= 0; i--) {
			Key key = keysDict.Values.ElementAt(i);
			if(key.inDream) keysDict.Remove(key.type);
		}

		for(int i = journalEntriesDict.Count - 1; i >= 0; i--) {
			JournalEntry entry = journalEntriesDict.Values.ElementAt(i);
			if(entry.inDream) journalEntriesDict.Remove(entry.type);
		}
	}

	/// <summary>
	/// With Core.HideUI set the popup is dropped, not queued.
	/// </summary>
	public void showJournalInfoPopup(string _type, string _desc) {
		if(Core.HideUI) return;

		if(showingPopup) {
			// A popup already showing puts this one in the queue; displayQueuedPopup shows it
			// later.
			queuedPopups.Add(new QueuedPopup(_type, _desc));
			return;
		}

		showingPopup = true;


		Core.UI.JournalInfoPopup.gameObject.SetActive(true);

		// Icon is the default; InvIcon is shown only for inventory items.
		GameObject icon = Core.UI.JournalInfoPopup.Find("Icon").gameObject;
		icon.SetActive(true);
		GameObject invIcon = Core.UI.JournalInfoPopup.Find("InvIcon").gameObject;
		invIcon.SetActive(false);

		if(_type == "Note") {
			Core.UI.JournalInfoPopup.Find("Title").GetComponent<tk2dTextMesh>().text = Language.Get("JournalPopup_foundNote", "UI");
			icon.GetComponent<tk2dSprite>().SetSprite("info_popup_journal");
			AudioController.Play("popup_journal");
			Core.UI.JournalInfoPopup.Find("Desc").GetComponent<tk2dTextMesh>().text = Language.Get(_desc + "_name", "Notes");
		} else if(_type == "Key") {
			Core.UI.JournalInfoPopup.Find("Title").GetComponent<tk2dTextMesh>().text = Language.Get("JournalPopup_foundKey", "UI");
			icon.GetComponent<tk2dSprite>().SetSprite("info_popup_key");
			AudioController.Play("popup_keys");
			Core.UI.JournalInfoPopup.Find("Desc").GetComponent<tk2dTextMesh>().text = Language.Get(_desc + "_name", "Items");
		} else if(_type == "Location") {
			Core.UI.JournalInfoPopup.Find("Title").GetComponent<tk2dTextMesh>().text = Language.Get("JournalPopup_foundLocation", "UI");
			icon.GetComponent<tk2dSprite>().SetSprite("info_popup_journal");
			Core.UI.JournalInfoPopup.Find("Desc").GetComponent<tk2dTextMesh>().text = Language.Get(_desc, "UI"); 
			AudioController.Play("popup_journal");
		} else if(_type == "JournalEntry") {
			Core.UI.JournalInfoPopup.Find("Title").GetComponent<tk2dTextMesh>().text = Language.Get("JournalPopup_journalNoteAdded", "UI");
			icon.GetComponent<tk2dSprite>().SetSprite("info_popup_journal");
			Core.UI.JournalInfoPopup.Find("Desc").GetComponent<tk2dTextMesh>().text = Language.Get(_desc + "_name", "JournalEntries");
			AudioController.Play("popup_journal");
		} else if(_type == "InvItem") {
			InvItem item = Core.itemDB.getItem(_desc, false);
			// An unknown inventory item shows nothing and frees the popup for the next one.
			if(item == null) { showingPopup = false; return; }
			Core.UI.JournalInfoPopup.Find("Title").GetComponent<tk2dTextMesh>().text = Language.Get("JournalPopup_itemReceived", "UI");
			invIcon.GetComponent<tk2dSprite>().SetSprite(item.iconType);
			Core.UI.JournalInfoPopup.Find("Desc").GetComponent<tk2dTextMesh>().text = Language.Get(_desc + "_name", "Items");
			icon.SetActive(false);
			invIcon.SetActive(true);
			AudioController.Play("popup_journal");
		}

		// Fades in over 1 second, then hideJournalInfoPopup is invoked 4 seconds after this call.
		Core.tweenColorInChildren(Core.UI.JournalInfoPopup.gameObject, new Color(1, 1, 1, 1), 1f);
		Core.Controller.Invoke(hideJournalInfoPopup, 4f);
	}

	void hideJournalInfoPopup() {
		Core.tweenColorInChildren(Core.UI.JournalInfoPopup.gameObject, new Color(1, 1, 1, 0), 1f);
		// The flag is released 1.1 seconds after the 1-second fade-out begins, so the next popup
		// starts only once this one has faded.
		Core.Controller.Invoke(() => { showingPopup = false; displayQueuedPopup(); }, 1.1f);
	}

	/// <summary>
	/// Shows the oldest queued popup; showingPopup is already false, so the call displays it rather
	/// than queueing it again.
	/// </summary>
	void displayQueuedPopup() {
		if(queuedPopups.Count > 0) {
			showJournalInfoPopup(queuedPopups[0].type, queuedPopups[0].desc);
			queuedPopups.RemoveAt(0);
		}
	}

	/// <summary>
	/// Opens a note over the UI with the game paused; the close button is placed under the UI root
	/// because hideNote finds it there by the name "CloseBtn".
	/// </summary>
	public void showNote(JournalNote.Note _note) {
		Core.UI.hidePlayerUI();
		Core.inventoryController.itemPopup.hide();
		Core.pause();
		Core.AddPrefab("UI/CloseBtn", new Vector3(0, 200, 0), Quaternion.Euler(90, 0, 0), Core.UI.gameObject);

		note.SetActive(true);

		if(_note.texture != null) {
			Transform noteBackground = note.transform.Find("Background");
			// The collider is replaced so that Unity fits the new BoxCollider to the background
			// mesh.
			Destroy(noteBackground.GetComponent<BoxCollider>());
			noteBackground.gameObject.AddComponent<BoxCollider>();
			noteBackground.GetComponent<Renderer>().material.mainTexture = _note.texture;
			// Scale is pixel size / 10 * 2, e.g. a 1000-pixel-wide texture gives 200.
			noteBackground.localScale = new Vector3(_note.texture.width / 10f * 2, 1, _note.texture.height / 10f * 2);

			UIJournalNote journalNote = note.GetComponent<UIJournalNote>();
			journalNote.initialPos = new Vector2(note.transform.localPosition.x, note.transform.localPosition.z);
			journalNote.destPos = note.transform.localPosition;

			if(_note.texture.width > 1200) //jeśli jesteśmy w 16:9 trybie, przesuń notkę z texturami na bok
				journalNote.destPos = new Vector2(4500, journalNote.destPos.y);

			journalNote.textureBounds = new Vector2(_note.texture.width, _note.texture.height);
		}

		//pokazuj jego teksty
		for(int i = 0; i < _note.texts.Count; i++) {
			// Each text sits at height 5 above the note; randomNumber texts show the generated
			// number stored under t.text, others the localized string.
			JournalNote.Text t = _note.texts[i];
			tk2dTextMesh noteText;
			if(t.textMeshOverride != null) noteText = Core.AddPrefab(t.textMeshOverride, new Vector3(t.position.x, 5, t.position.y), Quaternion.Euler(90, t.rotation, 0), note.transform.Find("Texts").gameObject).GetComponent<tk2dTextMesh>();
			else noteText = Core.AddPrefab("UI/NoteTextMeshes/NoteText", new Vector3(t.position.x, 5, t.position.y), Quaternion.Euler(90, t.rotation, 0), note.transform.Find("Texts").gameObject).GetComponent<tk2dTextMesh>();
			
			if(t.randomNumber) noteText.text = Core.randomNumberGenerator.numbersDict[t.text].number.ToString();
			else noteText.text = Language.Get(t.text, "Notes");

			if(t.wordWrap > 0) noteText.wordWrapWidth = t.wordWrap;

			noteText.Commit();
		}

		for(int i = 0; i < _note.buttons.Count; i++) {
			JournalNote.Button t = _note.buttons[i];
			JournalNoteButton noteButton = Core.AddPrefab("UI/Journal/JournalNoteButton", new Vector3(t.position.x, 5, t.position.y), Quaternion.Euler(90, t.rotation, 0), note.transform.Find("Texts").gameObject).GetComponent<JournalNoteButton>();
			// The click area of each button comes from its size in the note data.
			noteButton.GetComponent<BoxCollider>().size = new Vector3(t.size.x, t.size.y, 1);
			noteButton.button = t;
		}

		if(_note.description != string.Empty) {
			// Set to ignore time scale because the game is paused while a note is open.
			CharacterMessage mymessage = Core.Player.displayMessage(Language.Get(_note.description));
			mymessage.timeScaleIndependent = true;
		}
	}

	/// <summary>
	/// Does nothing unless the overlay is active; the game is unpaused only if the journal itself
	/// is closed, so a note opened from the journal returns to the paused journal.
	/// </summary>
	public void hideNote() {
		if(note.gameObject.activeInHierarchy) {
			Transform noteBackground = note.transform.Find("Background");
			
			Destroy(Core.UI.transform.Find("CloseBtn").gameObject);

			note.SetActive(false);

			if(Core.UI.dialogueWindow.opened) {
				Core.UI.dialogueWindow.hideJournalItem();
			}

			if(!opened) {
				Core.UI.showPlayerUI();
				Core.unpause();
			}

			Transform noteTexts = note.transform.Find("Texts");

			// Removes the texts and buttons showNote spawned, so the next note starts empty.
			Helpers.DestroyChildren(noteTexts);
		}
	}

	/// <summary>
	/// Snapshot of the journal's contents as plain lists: keys, notes, items and locations are
	/// copied through their constructors (so only the fields those set are kept), while journal
	/// entries are added as the same objects.
	/// </summary>
	public class SaveState {
		public List<Key> keysList = new List<Key>();
		public List<Note> notesList = new List<Note>();
		public List<Item> itemsList = new List<Item>();
		public List<Location> locationsList = new List<Location>();
		public List<JournalEntry> entriesList = new List<JournalEntry>();

		public SaveState() {

		}

		public SaveState(Journal journal) {
			for(int i = 0; i < journal.keysDict.Count; i++) {
				Key k = journal.keysDict.Values.ElementAt(i);
				keysList.Add(new Key(k));
			}
			for(int i = 0; i < journal.notesDict.Count; i++) {
				Note n = journal.notesDict.Values.ElementAt(i);
				notesList.Add(new Note(n));
			}
			for(int i = 0; i < journal.itemsDict.Count; i++) {
				Item it = journal.itemsDict.Values.ElementAt(i);
				itemsList.Add(new Item(it));
			}
			for(int i = 0; i < journal.locationsDict.Count; i++) {
				string s = journal.locationsDict.Values.ElementAt(i);
				locationsList.Add(new Location(s));
			}
			for(int i = 0; i < journal.journalEntriesDict.Count; i++) {
				JournalEntry e = journal.journalEntriesDict.Values.ElementAt(i);

				entriesList.Add(e);
			}
		}

		/// <summary>
		/// Replaces all five dictionaries with the saved lists; a type that appears twice in a list
		/// makes Dictionary.Add throw ArgumentException.
		/// </summary>
		public void loadValues(Journal journal) {
			journal.keysDict.Clear();
			journal.notesDict.Clear();
			journal.itemsDict.Clear();
			journal.locationsDict.Clear();
			journal.journalEntriesDict.Clear();

			for(int i = 0; i < keysList.Count; i++) {
				Key k = keysList[i];
				journal.keysDict.Add(k.type, k);
			}
			for(int i = 0; i < notesList.Count; i++) {
				Note n = notesList[i];
				journal.notesDict.Add(n.type, n);
			}
			for(int i = 0; i < itemsList.Count; i++) {
				Item it = itemsList[i];
				journal.itemsDict.Add(it.type, it);
			}
			for(int i = 0; i < locationsList.Count; i++) {
				Location s = locationsList[i];
				journal.locationsDict.Add(s.type, s.type);
			}
			for(int i = 0; i < entriesList.Count; i++) {
				journal.journalEntriesDict.Add(entriesList[i].type, entriesList[i]);
			}
		}
	}

	/// <summary>
	/// Record of a found note: its type and the pickup time copied from its source.
	/// </summary>
	public class Note {
		public string type;
		public int timePickedUp;
		public bool inDream;

		public Note() {
		}

		public Note(Note note) {
			this.type = note.type;
			this.timePickedUp = note.timePickedUp;
		}

		public Note(JournalNote.Note note) {
			this.type = note.type;
			this.timePickedUp = note.timePickedUp;
		}
	}

	public class Key {
		public string type;
		public bool inDream;

		public Key() {
		}

		public Key(Key key) {
			this.type = key.type;
		}
	}

	public class Item {
		public string type;
		public bool inDream;

		public Item() {
		}

		public Item(Item item) {
			this.type = item.type;
		}
	}

	/// <summary>
	/// Snapshot taken when an entry is added: the day, whether it was added while dreaming, and the
	/// player's big location.
	/// </summary>
	public class JournalEntry {
		public string type;
		public bool inDream;
		public int day;
		public string location;

		public JournalEntry() {
		}

		public JournalEntry(global::JournalEntry journalEntry) {
			// A null source leaves every field at its default.
			if(journalEntry == null) return;
			this.type = journalEntry.name;

			//if its the first prologue, save it as day 0, may everything prior
			if(this.type == "act1_dummyEntry" || this.type == "act1_entry1" || this.type == "act1_entry2" || this.type == "act1_entry2a") this.day = 0;
			else this.day = Core.Controller.day;

			inDream = Core.dreams.dreaming;
			// Without a big location, location stays null.
			if(Core.Player.whereAmI.bigLocation != null) this.location = Core.getTrueLocationName(Core.Player.whereAmI.bigLocation.name);
		}
	}

	/// <summary>
	/// Wraps a location name for saving; the journal itself keeps only strings.
	/// </summary>
	public class Location {
		public string type;
		public bool inDream;

		public Location() {
		}

		public Location(string _type) {
			this.type = _type;
		}
	}

	/// <summary>
	/// Arguments of a popup held until showJournalInfoPopup can show it.
	/// </summary>
	[System.Serializable]
	public class QueuedPopup {
		public string type;
		public string desc;

		public QueuedPopup(string _type, string _desc) {
			type = _type;
			desc = _desc;
		}
	}
}
