/*
 * Button that shows a named dialogue when pressed, unless the current dialogue board is still
 * unfinished.
 */
using UnityEngine;

public class DialogueButton : MonoBehaviour
{
    public enum Type
    {
        displayDialogue,
        /// <summary>
        /// Gossip presses do nothing in onPress.
        /// </summary>
        decision = 100,
        gossip = 200,
    }
    public Type type;

    public string destDialogueName;

    void Start()
    {
    }

    public void onPress()
    {
        if (Core.UI.dialogueWindow.displayingDialogue && Core.UI.dialogueWindow.boardFinished == false)
        {
            return;
        }

        if (type == Type.displayDialogue || type == Type.decision)
        {
            // Marks the dialogue being left as already shown before switching.
            if(Core.UI.dialogueWindow.currentDialogue != null)
                Core.UI.dialogueWindow.currentDialogue.alreadyShown = true;
            Core.UI.dialogueWindow.displayDialogue(destDialogueName);
        }
    }
}
