/*
 * Tracks whether a door or item is locked and unlocks it with a lockpick from the player's
 * inventory or with a key recorded in the journal under keyType. Each attempt plays a sound and
 * shows a localized message on success, and shows a different message on failure. SaveState copies
 * the three fields out and writes them back on load.
 */
using UnityEngine;

public class Locked : MonoBehaviour
{
    public string keyType;
    public string tryToOpenMessage;

    public bool locked = true;

    #region SaveState
    public class SaveState
    {
        public bool locked;
        public string keyType;
        public string tryToOpenMessage;

        public SaveState() { }
        public SaveState(Locked _locked)
        {
            locked = _locked.locked;
            keyType = _locked.keyType;
            tryToOpenMessage = _locked.tryToOpenMessage;
        }

        public void loadValues(Locked _locked)
        {
            _locked.locked = locked;
            _locked.keyType = keyType;
            _locked.tryToOpenMessage = tryToOpenMessage;
        }
    }
    #endregion

    // Use this for initialization
    void Start()
    {

    }

    /// <summary>
    /// Acts only when this object also has a Door or Item component; on success one lockpick is
    /// removed from the inventory.
    /// </summary>
    public void tryToLockpick()
    {
        var invItem = Core.Inventory.getItemInPlayer("lockpick", 0f);

        var thisDoor = GetComponent<Door>();
        var thisItem = GetComponent<Item>();
        if (thisDoor != null || thisItem != null)
        {
            if (invItem != null)
            {
                unlock();
                invItem.removeAmount(1);
                AudioController.Play("door_lockpick", transform);
                Core.Player.displayMessage(Language.Get("Playermsg_unlockedObject", "UI"));
            }
            else
            {
                Core.Player.displayMessage(Language.Get("Playermsg_noLockpick", "UI"));
            }
        }
    }

    public void tryToOpenWithKey()
    {
        // The key is looked up by keyType in the journal and, unlike a lockpick, is not used up.
        if (Core.UI.journal.keysDict.ContainsKey(keyType))
        {
            unlock();
            AudioController.Play("door_lockpick", transform);

            Core.Player.displayMessage(Language.Get("Playermsg_unlockedObject", "UI"));
        }
        else
        {
            Core.Player.displayMessage(Language.Get("Playermsg_noKey", "UI"));
        }
    }

    public void unlock()
    {
        locked = false;
    }
}
