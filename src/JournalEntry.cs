/*
 * Journal entry data read from prefabs by JournalDatabase.getJournalEntry.
 */
using UnityEngine;

public class JournalEntry : MonoBehaviour {

    public string textureName;
    public bool noTitle;
    public bool hidden;

    //location
    public string locationName;

}
