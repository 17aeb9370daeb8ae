using UnityEngine;
using System.Collections;


public class Cursor : MonoBehaviour
{
    // is it the mouse cursor (isn't set in inspector, but with unity code)
    public bool isCursor = false;

    public bool closing = false;
    tk2dUISpriteAnimator animator;
    tk2dBaseSprite sprite;
    Transform _transform;

    float actualDrawLayer;

    public float UIdrawLayer = 20; // this is the offset to the UI group in the x,y,z space (x,y) =y, (y,z) = y, and (x, z) = z

    string action;   // the action to be executed, idle, hit, cook, grow etc
    public string type; // type = burning, silverrock, mobs, needs, drop
    string currentAnim;

    // Item information
    public bool selected; // hovering over an item if isCursor is false
    public bool hasItemMenu;
    public bool hasCycle;

    public GameObject plus;
    public GameObject cycleIndicator;
    public tk2dUISpriteAnimator meleeIndicator;
    Vector3 plusInventoryPos = new Vector3(11, -11, 2);
    Vector3 plusNormalPos = new Vector3(21, -21, 2);

    // text for mouse action
    public tk2dTextMesh actionText; // this holds the action text (such as collect, eat, hit etc)

    float previousUpdate;
    float currentUpdate;

    // Use this for initialization
    void Start()
    {
		animator = GetComponent<tk2dUISpriteAnimator>();
		sprite = GetComponent<tk2dBaseSprite>();
	
        
		animator.AnimationCompleted += animationCompletedListener;
	
		if (isCursor == true)
		{
			action = "Idle";
			currentAnim = action;
		}
        
        _transform = transform;

        // Caches the draw depth once, so the cursor keeps the depth the UI root had at start even
        // if the UI moves later.
        actualDrawLayer = Core.UI.gameObject.transform.position.y + UIdrawLayer;

        if (actionText != null)
        {
            actionText.Commit();
        }
    }

    void OnEnable()
    {
        // Runs for as long as the object is enabled, and a new loop starts on each enable, every
        // 0.2 seconds rather than every frame.
        StartCoroutine(checkIfWantToClose());
    }

    // sometimes a mouse action is put in a closing state, this checks to see if the action is supposed to have closed (similar to itemMenu watchdog in Core.cs)
    IEnumerator checkIfWantToClose()
    {
        while (true)
        {
            yield return new WaitForSeconds(.2f);
            if (!Core.mainMenu && isCursor == true && Core.Player.selectedObject == null && !Core.Player.aiming && !Core.Player.dragging && !Core.Inventory.open)
            {
                doAction("Close");
                Core.Player.MouseText.SetActive(false);
            }
        }
    }

    public void forceClose()
    {
        doAction("Close");
        Core.Player.MouseText.SetActive(false);
    }

    public void doAction(string Action, string CursorType)
    {
        // While closing is set, every action request is dropped, so a close animation cannot be
        // interrupted.
        if (closing == true)
        {
            return;
        }
        
        if(isCursor == true && Action == "Open" && CursorType != "Crosshair")
        {
            actionText.Commit();
            activateActionText(true);
        }

        action = Action;
        type = CursorType;

        // The clip name is the type followed by the action, for example "burning" plus "Open"
        // gives "burningOpen", so the library needs a clip for every pair.
        currentAnim = type + action;
    }

    public void doAction(string Action)
    {
        if (closing == true)
        {
            return;
        }

		if (isCursor == true) 
		{
			if (Action == "Close" && Core.pickedUpItem == null)
			{
				activateActionText(false);
			}
            
			// The request is ignored when the library has no hit clip of the current type, so the
			// current animation keeps playing.
			if (Action == "Hit" && animator.Library.GetClipByName(type + "Hit") == null)
			{
				return;
			}
		}
	
		// A close with no type would play a bare "Close" clip, so it is skipped.
		if ((type == null || type == string.Empty) && Action == "Close")
        {
            return;
        }
		
        action = Action;
        currentAnim = type + action;
    }

    public void checkIfWantToShowPlus(InvSlot _slot)
    {
		if (!InvItemClass.isNull(_slot.invItem)) 
		{
			// The plus hint needs an item with a menu use, in a hotbar, item inventory or player
			// inventory slot, with nothing picked up and no shop or leveling menu open.
			if ((_slot.invItem.baseClass.useable == true || _slot.invItem.baseClass.examinable == true || _slot.invItem.baseClass.repairable == true || _slot.invItem.isRecipe == true)
			    && (_slot.inventory.invType == Inventory.InvType.hotbar || _slot.inventory.invType == Inventory.InvType.itemInv || _slot.inventory.invType == Inventory.InvType.playerInv) && Core.pickedUpItem == null && Core.Player.inShop == false && Core.Player.inLevelingMenu == false) 
			{
				hasItemMenu = true;
			}
			else
			{
				hasItemMenu = false;
			}
		}
		else
		{
			hasItemMenu = false;
		}
    }

    // Update is called once per frame
    void Update()
    {
		if (isCursor == true) 
		{
			_transform.position = Core.mousePosition (actualDrawLayer);
			if(Core.mainMenu == false)
			{
				// Full brightness inside reach or while a menu, the inventory or aiming is active;
				// grey otherwise.
				if(Core.Player.inMenu() == true || Core.Inventory.open == true || Core.Player.aiming == true || Vector2.Distance(Core.toVector2(Core.mouseWorldPosition()), Core.toVector2(Core.Player._transform.position)) < Core.Player.reach)
				{
					sprite.color = new Color(1, 1, 1, 1);
				}
				else
				{
					sprite.color = new Color(.5f, .5f, .5f, 1);
				}
				
				if(Core.Inventory.open == true)
				{
					plus.transform.localPosition = plusInventoryPos;
				}
				else
				{
					plus.transform.localPosition = plusNormalPos;
				}

				// The plus is hidden while the left button is held.
				if (hasItemMenu == true && Core.InputScript.lmbDown == false)
				{
					if(plus.activeInHierarchy == false)
					{
						plus.SetActive(true);
					}
				}
				else
				{
					if(plus.activeInHierarchy == true)
					{
						plus.SetActive(false);
					}
				}

                if(hasCycle == true)
                {
                    if(cycleIndicator.activeInHierarchy == false)
                    {
                        cycleIndicator.SetActive(true);
                    }
                }
                else
                {
                    if(cycleIndicator.activeInHierarchy == true)
                    {
                        cycleIndicator.SetActive(false);
                    }
                }
			}
		}
        // Called every frame, which relies on the animator treating a replay of the current clip
        // as a no-op.
        animator.Play (currentAnim);        

    }

    void animationCompletedListener(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        onAniFinish();
    }

    /// <summary>
    /// Several checks can match in one call, because each one compares against the clip name after
    /// any earlier doAction.
    /// </summary>
    void onAniFinish()
    {
        if (animator.CurrentClip.name == this.type + "Open")
        {
            this.doAction("Idle", type);
        }
	
		if (animator.CurrentClip.name == this.type + "Close") 
		{            
            if (isCursor == true)
            {
                // A null type makes the clip name just "Idle".
                doAction("Idle", null);
            }
            else
            {
                Core.ItemMenu.closing = false;
                Core.ItemMenu.icons.Clear();
                // A non-cursor instance belongs to the item menu and destroys itself after its
                // close animation, after clearing the menu's closing flag and icons.
                Object.Destroy(this.gameObject);
            }
		}

        if (animator.CurrentClip.name == this.type + "Hit")
        {
            if (Core.Player.selectedObject != null)
            {
                this.doAction("Idle", type);
            }
            else
            {
                this.doAction("Close", type);
            }
        }

        if (animator.CurrentClip.name == this.type + "Rollon")
        {
            this.doAction("Idleinv", type);
        }
        if (animator.CurrentClip.name == this.type + "Rollout")
        {
            this.doAction("Idle", type);
        }
    }  

    // Activates the action text that's above the cursor (if there is one)
    public void activateActionText(bool dest)
    {
        if (actionText.gameObject.activeInHierarchy != dest)
        {
						actionText.gameObject.SetActive(dest);
        }
    }

    public void deselect()
    {
        doAction("Rollout");

        // deselect turns off action text, so that it doesn't hang around when not hovering over an item
        if (Core.pickedUpItem == null)
        {
            // Text stays up while an item is picked up.
            this.actionText.gameObject.SetActive(false);
        }
        selected = false;
    }
}
