/*
 * On pickup, adds a Journal.Key of this type to the journal's key dictionary, or logs instead if
 * the type is already there. It then shows an info popup named after a sibling Item or InvItem
 * component.
 */
using UnityEngine;
using System.Xml.Serialization;

public class KeyReference : MonoBehaviour {
	
	public string type;
	[HideInInspector] public string iconType;

    public void pickup(bool showImmediately = true, bool noPopup = false) {
        Journal.Key k = new Journal.Key();
        k.type = type;
        if (Core.dreams.dreaming)
            k.inDream = true;
        if (!Core.UI.journal.keysDict.ContainsKey(k.type))
            Core.UI.journal.keysDict.Add(k.type, k);
        else
            Debug.Log("Key " + k.type + " already exists in dictionary!");

        Core.InputScript.didInstantAction = true;

        //check if it came from an Item
        Item item = GetComponent<Item>();
        if (item != null) {
            // Destroy takes effect at the end of the frame, so item.name can still be read for the
            // popup below.
            Destroy(gameObject);

            if (!noPopup)
                Core.UI.journal.showJournalInfoPopup("Key", item.name);
        }

        //check if it came from an InvItem
        InvItem thisItem = GetComponent<InvItem>();
        if (thisItem != null) {
            iconType = thisItem.iconType;
            if (!noPopup)
                Core.UI.journal.showJournalInfoPopup("Key", thisItem.type);
        }
    }
}
