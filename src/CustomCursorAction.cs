/*
 * Holds a cursor type and text; activation sends Core an onActivate trigger for this object.
 */
using UnityEngine;

public class CustomCursorAction : MonoBehaviour {
    public string cursorType;
    public string actionText;

    public void show()
    {
        if (cursorType == "holdLMB")
        {
        }
    }

    public void checkIfWantToDestroy()
    {
        if (cursorType == "holdLMB")
        {
            // Removes only this component, not its game object.
            Destroy(this);
        }
    }

    public void activate()
    {
        Core.sendTriggerInfo(gameObject, EventTrigger.Type.onActivate, false);
    }
}
