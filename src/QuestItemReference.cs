/*
 * Records a picked-up quest item in the journal by type, marking whether it was found while
 * dreaming, and optionally shows its journal popup.
 */
using UnityEngine;

public class QuestItemReference : MonoBehaviour {
    public string type;
    [HideInInspector]
    public string iconType;

    public void pickup(bool showImmediately = true, bool noPopup = false) {


        Journal.Item journalItem = new Journal.Item();
        journalItem.type = type;

        if (Core.dreams.dreaming == true) {
            journalItem.inDream = true;
        }

        // A type already in the journal is left as is, so repeat pickups add no second entry.
        if (Core.UI.journal.itemsDict.ContainsKey(journalItem.type) == false) {
            Core.UI.journal.itemsDict.Add(journalItem.type, journalItem);
        } else {
            if(Core.displayTestMessages) {
                Debug.LogError("itemsDict already has " + journalItem.type, gameObject);
            }
        }

        Core.InputScript.didInstantAction = true;

        // An object with an Item is destroyed; one with an InvItem instead has its iconType
        // copied, and both may apply.
        Item itemScript = GetComponent<Item>();
        if (itemScript != null) {
            Destroy(gameObject);
            if (noPopup == false) {
                Core.UI.journal.showJournalInfoPopup("QuestItem", itemScript.name + "_name");
            }
        }
        InvItem invItemScript = GetComponent<InvItem>();
        if (invItemScript != null) {
            iconType = invItemScript.iconType;
            if (noPopup == false) {
                Core.UI.journal.showJournalInfoPopup("QuestItem", invItemScript.type + "_name");
            }
        }
    }
}
