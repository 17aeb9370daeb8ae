/*
 * Shows a row of construction icons at the mouse when a world object is clicked. The icons are
 * chosen from the object's Door, Window and Constructible components. While the menu is open,
 * Update raycasts from the UI camera to track the hovered icon and shows its popup. A click either
 * starts construction for the hovered icon, if its requirements are met, or closes the menu when
 * nothing is hovered. Both initialize and close set didInstantAction, and onInstantClick ignores
 * clicks while it is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConstructionMenu : MonoBehaviour
{
	public bool open;
	
	public List<ConstructionIcon> icons;
	private RaycastHit hit;
	public ConstructionIcon selectedIcon;
    public ConstructionIcon currentConstruction;
    public Transform selectedObject;
	
	private int iconWidth = 60;
	
	void Start()
	{
		Core.InputScript.onInstantClick += new clickDelegate(onInstantClick);
	}
	
	public void initialize(Transform SelectedObject)
	{
		Core.InputScript.didInstantAction = true;
		selectedObject = SelectedObject;
		Core.Player.deselectObject(false);
		Core.Player.inItemMenu = false;
		Core.Player.running = false;
		
		open = true;
        transform.position = Core.mousePosition(Core.UI.transform.position.y);
		
		// check to see what types of icons need to be presented to the player in the menu (based on the object they have clicked on in the world)
		Door doorScript = Door.getDoorScript(selectedObject);
		// An intact barricaded door offers dismantle, and an intact open door offers wood. A
		// destroyed door offers the door rebuild.
		if(doorScript)
        {
            if (!doorScript.destroyed)
            {
                if (doorScript.barricaded)
                    addIcon("dismantle");
                else
                    addIcon("wood");
            }
            else
            {
                addIcon("door");
            }
        }
			
		Window WindowScript = selectedObject.GetComponent<Window>();
		if(WindowScript != null)
		{
			// A window barricaded other than by the player gets no icon.
			if(!WindowScript.barricaded) addIcon("wood");
			else if(WindowScript.playerBarricade) addIcon("dismantle");
		}

        // Option icons are added after any door or window icons, one per option in list order.
        Constructible constructionScript = selectedObject.GetComponent<Constructible>();
        if(constructionScript)
        {
            for(int i = 0; i < constructionScript.options.Count; i++)
            {
                addCustomIcon(constructionScript.options[i]);
            }
        }
			
		positionIcons();
	}
	
	public void close()
	{
		if(open)
		{
			Core.InputScript.didInstantAction = true;
			open = false;
			Core.Player.deselectObject(false);
			Core.ConstructionPopup.close();
			
			// Icons are destroyed and the list cleared so the next initialize starts from an empty
			// row.
			for(int i = 0; i < icons.Count; i++)
				Destroy(icons[i].gameObject);
			icons.Clear();
		}
		
	}
	
	void addIcon(string type)
	{
		ConstructionIcon ico = Core.AddPrefab("UI/ConstructionIcon", Vector3.zero, Quaternion.Euler(90, 0, 0), gameObject).GetComponent<ConstructionIcon>();
		ico.initialize(type);
		ico.GetComponent<tk2dSprite>().SetSprite("barricade_" + type);
		icons.Add(ico);
	}

    /// <summary>
    /// Unlike addIcon, this sets no sprite, so the prefab's default sprite is shown.
    /// </summary>
    void addCustomIcon(Constructible.Option option)
    {
        ConstructionIcon ico = Core.AddPrefab("UI/ConstructionIcon", Vector3.zero, Quaternion.Euler(90, 0, 0), gameObject).GetComponent<ConstructionIcon>();
        ico.initialize(option);
        icons.Add(ico);
    }
	
	void positionIcons()
	{
		// With 3 icons, width is 180 and the menu shifts left by 90, leaving icons at local x 0,
		// 60 and 120.
		int width = icons.Count*iconWidth;
		
		transform.position = new Vector3(transform.position.x - width/2, transform.position.y, transform.position.z);
		
		for(int i = 0; i < icons.Count; i++)
		{
			icons[i].transform.localPosition = new Vector3(iconWidth*i, 0, 0);
			// The id equals the list index, which is the value Constructible uses to pick an
			// option.
			icons[i].id = i;
		}
	}
	
	public bool requirementsMet()
	{
		// Expects selectedIcon to be set; onInstantClick checks this first.
		for(int i = 0; i < selectedIcon.requirements.Count; i++)
		{
			// met was fixed when each requirement was created and is not rechecked against the
			// inventory here.
			if(!selectedIcon.requirements[i].met)
				return false;
		}
		
		return true;
	}
	
	public void onInstantClick()
	{
		if(open && !Core.InputScript.didInstantAction)
		{
			if(selectedIcon != null)
			{
				if(requirementsMet())
				{
					// Runs before close, which destroys every icon, including selectedIcon.
					ObjectCopier.GetCopyOf(currentConstruction, selectedIcon);
					Core.Player.initiateConstruction();
					close();
				}
				else
				{
					Core.Player.displayMessage(Language.Get("Playermsg_noResources", "UI"));
				}
			}
			else
			{
				// A click with no icon hovered simply closes the menu.
				close();
			}
		}
	}
	
	void Update()
	{
		if(open)
		{
			// Casts from the UI camera; the popup is closed and rebuilt only when the hovered icon
			// changes, so hovering does not make a new popup every frame.
			if(Physics.Raycast(Core.CamUI.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition), out hit, 2000))
			{
				ConstructionIcon ico = hit.transform.GetComponent<ConstructionIcon>();
				
				if(ico != null)
				{
					if(selectedIcon == null || selectedIcon != ico)
					{
						Core.ConstructionPopup.close();
						selectedIcon = ico;
						
						Core.ConstructionPopup.initialize(selectedIcon.type);
					}
				}
			}
			else
			{
				// A ray that hits a collider without a ConstructionIcon keeps the previous
				// selection; only a ray that hits nothing clears it.
				if(selectedIcon != null)
				{
					selectedIcon = null;
					Core.ConstructionPopup.close();
				}
			}
		}
	}
}
