using UnityEngine;

public class CustomCursorAction : MonoBehaviour {
    public string cursorType;
    public string actionText;

	// Use this for initialization
	public void Start () 
    {
        // Replaces the key with its "UI" translation, so Start must run only once.
        actionText = Language.Get(actionText, "UI");
	}
	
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
            // Removes only this component, not the game object.
            Destroy(this);
        }
    }

    public void activate()
    {
        Core.sendTriggerInfo(gameObject, EventTrigger.Type.onActivate, false);
    }
}
