/*
 * Holds a serializable type and icon type for a quest item.
 */
using UnityEngine;

public class QuestItem : MonoBehaviour {

    public Item item;

    [System.Serializable]
    public class Item {
        public string type;
        public string iconType;

    }
}
