/*
 * Picks up the note named by noteName: it looks the note up through Core.journalDB and can show it
 * at once. Unless dontPutInJournal is set, it stamps the pickup time and adds the note to the
 * journal, flagged inDream while dreaming.
 */
using UnityEngine;
using System.Xml.Serialization;

public class JournalNoteReference : MonoBehaviour {
	
	public string noteName;
	
	public bool dontDestroy;
	public bool dontPutInJournal;

    public void pickup(bool showImmediately = true, bool noPopup = false) {
        JournalNote.Note note = Core.journalDB.getNote(noteName);
        // An unknown name returns before any input or UI side effect, and getNote has already
        // logged the error.
        if (note == null)
            return;

        Core.InputScript.didInstantAction = true;

        //pop up the note
        if (showImmediately)
            Core.UI.journal.showNote(note);

        //put into journal
        if (!dontPutInJournal) {

            if (!noPopup)
                Core.UI.journal.showJournalInfoPopup("Note", note.type);

            note.timePickedUp = Core.Controller.CurrentTime;
            note.timePickedUpString = Core.Controller.toNormalTime(note.timePickedUp);


            Journal.Note journalNote = new Journal.Note(note);
            if (Core.dreams.dreaming)
                journalNote.inDream = true;

            Core.UI.journal.addNote(journalNote);

        }
    }
}
