/*
 * Holds a note type string on a GameObject and has no behaviour of its own.
 */
using UnityEngine;

public class JournalNoteTitle : MonoBehaviour {
	
	public string noteType;
	
}
