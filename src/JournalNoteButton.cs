using UnityEngine;

/// <summary>
/// Carries one button's layout data from a note.
/// </summary>
public class JournalNoteButton : MonoBehaviour {

	public JournalNote.Button button;

	// Use this for initialization
	void Start () {
		
	}
}
