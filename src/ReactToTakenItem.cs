/*
 * Holds references to a character, an inventory and an item type.
 */
using UnityEngine;

public class ReactToTakenItem : MonoBehaviour {
    public Character character;
    public Inventory inventory;
    public string itemType;

    void Start() {
    }
}
