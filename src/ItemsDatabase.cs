/*
 * Maps item and recipe type names to Resources paths and loads the prefabs on demand. populateDict
 * copies inspector-filled key and value lists into the dictionaries and must run before any
 * lookup; initializeItems then calls initialize on each item prefab without instantiating it.
 * getItem and getRecipes either instantiate a copy or return the component on the loaded prefab
 * itself.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class ItemsDatabase : MonoBehaviour {
	public Dictionary<string, string> itemsDict = new Dictionary<string, string>();
	public Dictionary<string, string> recipesDict = new Dictionary<string, string>();

	//temporary, these are only used to initialize the dictionaries at start (dictionaries apparently can't be serialized)
	public List<string> itemsKeys;
	/// <summary>
	/// Each value list is read at the same index as its key list, so it must be at least as long.
	/// </summary>
	public List<string> itemsValues;
	public List<string> recipesKeys;
	public List<string> recipesValues;
	
    public void populateDict () {
			itemsDict.Clear();
			recipesDict.Clear();
			for(int a = 0; a < itemsKeys.Count; a++){
				if(!itemsDict.ContainsKey(itemsKeys[a])){
					itemsDict.Add(itemsKeys[a], itemsValues[a]);
				}else{
					// A duplicate item key is logged and the first entry is kept.
					Debug.LogError("itemsDict already contains "+itemsKeys[a]+" "+itemsValues[a]);
				}
			}
			for(int a = 0; a < recipesKeys.Count; a++){
				recipesDict.Add(recipesKeys[a], recipesValues[a]);
			}
			// The lists are emptied after copying, so calling populateDict a second time leaves
			// both dictionaries empty.
			itemsKeys.Clear();
			itemsValues.Clear();
			recipesKeys.Clear();
			recipesValues.Clear();
    }

	public void initializeItems(){
		for(int a = 0; a < itemsDict.Count; a++){
			InvItem item = getItem(itemsDict.Keys.ElementAt(a), false);
			if(item != null){
				item.initialize();
			}
		}
	}
	
	public bool hasItem (string type) {
		if(itemsDict.ContainsKey(type)){
			return true;
		}
		return false;
	}

	public bool hasRecipe (string type) {
		if(recipesDict.ContainsKey(type)){
			return true;
		}
		return false;
	}
	
	public InvItem getItem (string type, bool instantiate = true) {
		if(itemsDict.ContainsKey(type)){
			Object item = Resources.Load(itemsDict[type]);
			if(instantiate){
				if(item != null){
					return ((GameObject)Instantiate(item)).GetComponent<InvItem>();
				}else{
					Debug.LogError("No item type "+type);
					return null;
				}
			}else if(item != null){
				// Without instantiate the component belongs to the loaded prefab, not to a scene
				// copy.
				return ((GameObject)item).GetComponent<InvItem>();
			}else{
				Debug.LogError("No item type "+type);
				return null;
			}
		}else{
			Debug.LogError("No item type "+type);
			return null;
		}
	}

	public CraftingRecipes getRecipes (string type, bool instantiate = true) {
		if(recipesDict.ContainsKey(type)){
			if(instantiate){
				return ((GameObject)Instantiate(Resources.Load(recipesDict[type]))).GetComponent<CraftingRecipes>();
			}else{
				return ((GameObject)Resources.Load(recipesDict[type])).GetComponent<CraftingRecipes>();
			}
		}else{
			// Unknown recipe types return null without logging, unlike getItem.
			return null;
		}
	}
}
