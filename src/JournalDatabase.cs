/*
 * Keeps parallel key and value string lists for notes, keys, quest items and journal entries, and
 * populateDict copies them into lookup dictionaries and then empties the lists. Each getter looks
 * up a type string and loads the mapped path with Resources.Load as a GameObject. It returns the
 * matching component from that prefab, or the component's nested data, and an unknown type logs an
 * error and returns null. populateDict must run before any getter, and a second call finds the
 * lists already empty, so it leaves the dictionaries empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class JournalDatabase : MonoBehaviour {

	public Dictionary<string,string> notesDict = new Dictionary<string,string>();
	public List<string> notesKeys;
	public List<string> notesValues;
	
	public Dictionary<string,string> keysDict = new Dictionary<string,string>();
	public List<string> keysKeys;
	public List<string> keysValues;
	
	public Dictionary<string,string> itemsDict = new Dictionary<string,string>();
	public List<string> itemsKeys;
	public List<string> itemsValues;

    public Dictionary<string, string> journalEntriesDict = new Dictionary<string, string>();
    public List<string> journalEntriesKeys;
    public List<string> journalEntriesValues;

	/// <summary>
	/// Entries are paired by index, so each Values list must be at least as long as its Keys list.
	/// A duplicate key is logged, then Dictionary.Add throws ArgumentException, and clearLists is
	/// never reached. The notes loop has no duplicate check, so a duplicate there throws with no
	/// log.
	/// </summary>
	public void populateDict() {
		notesDict.Clear();
		keysDict.Clear();
		itemsDict.Clear();
        journalEntriesDict.Clear();

		for(int i = 0; i < notesKeys.Count; i ++) {
			notesDict.Add(notesKeys[ i ], notesValues[ i ]);
		}
		
		for(int i = 0; i < keysKeys.Count; i ++) {
			if(keysDict.ContainsKey(keysKeys[ i ]))	
				Debug.LogError("key " + keysKeys[ i ]);
			keysDict.Add(keysKeys[ i ], keysValues[ i ]);
		}
		
		for(int i = 0; i < itemsKeys.Count; i ++) {
			if(itemsDict.ContainsKey(itemsKeys[ i ])) 
				Debug.LogError("item " + itemsKeys[ i ]);
			itemsDict.Add(itemsKeys[ i ], itemsValues[ i ]);
		}

        for (int i = 0; i < journalEntriesKeys.Count; i++) {
            if (journalEntriesDict.ContainsKey(journalEntriesKeys[i]))
                Debug.LogError("journalEntry " + journalEntriesKeys[i]);
            journalEntriesDict.Add(journalEntriesKeys[i], journalEntriesValues[i]);
        }
		
		// From here on the dictionaries are the only copy of the data.
		clearLists();
	}
	
	void clearLists() {
		notesKeys.Clear();
		notesValues.Clear();
		keysKeys.Clear();
		keysValues.Clear();
		itemsKeys.Clear();
		itemsValues.Clear();
        journalEntriesKeys.Clear();
        journalEntriesValues.Clear();
	}

	public JournalNote.Note getNote(string type) {
		if(notesDict.ContainsKey(type)) {
			// The resource is loaded on every call. If the path does not resolve to a GameObject,
			// the as-cast gives null and GetComponent throws NullReferenceException.
			JournalNote myNote = (Resources.Load(notesDict[ type ]) as GameObject).GetComponent<JournalNote>();
			return myNote.note;
		} else {
			Debug.LogError("No journal note of type " + type);
			return null;
		}
	}
	
	public JournalKey.Key getKey(string type) {
		if(keysDict.ContainsKey(type)) {
			JournalKey myKey = (Resources.Load(keysDict[ type ]) as GameObject).GetComponent<JournalKey>();
			return myKey.key;
		} else {
			Debug.LogError("No journal key of type " + type);
			return null;
		}
	}
	
	public QuestItem.Item getItem(string type) {
		if(itemsDict.ContainsKey(type)) {
			QuestItem myItem = (Resources.Load(itemsDict[ type ]) as GameObject).GetComponent<QuestItem>();
			return myItem.item;
		} else {
			Debug.LogError("No journal questitem of type " + type);
			return null;
		}
	}

    public JournalEntry getJournalEntry(string type) {
        if (journalEntriesDict.ContainsKey(type)) {
            // This getter returns the component itself, not a nested data object.
            JournalEntry myEntry = (Resources.Load(journalEntriesDict[type]) as GameObject).GetComponent<JournalEntry>();
            return myEntry;
        } else {
            Debug.LogError("No journalEntry of type " + type);
            return null;
        }
    }
}
