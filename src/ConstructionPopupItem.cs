using UnityEngine;

//UI elements associated to the construction popup and their behaviour.
public class ConstructionPopupItem : MonoBehaviour
{
	public tk2dTextMesh haveResources;//items that you have.
	public tk2dTextMesh needResources;//items that you need.
	public tk2dSprite itemIcon;//icon of the item you want to add or harvest, to give feedback to the player.

	private void Start()
	{
		// Child names must match exactly, or Find returns null and this throws.
		haveResources = transform.Find("HaveResources").gameObject.GetComponent<tk2dTextMesh>();
		needResources = transform.Find("NeedResources").gameObject.GetComponent<tk2dTextMesh>();
		itemIcon = transform.Find("ItemIcon").gameObject.GetComponent<tk2dSprite>();
	}

	public void initialize(string itemType, float needsResources, float needsDurability = 0f)
	{
		// Rounding happens before the comparison below, so the shortfall check and the displayed
		// number agree; e.g. 2.996 becomes 3, and holding 3 shows white.
		needsResources = (Mathf.Round(needsResources*100)/100); //round to two decimal places.
		InvItem tempItem = Core.itemDB.getItem(itemType,false);
		// Unknown item type leaves the entry as it was, with old icon and texts untouched.
		if(tempItem == null)
		{
			return;
		}
		itemIcon.SetSprite(tempItem.iconType);
		int haveResourcesAmount = Core.Inventory.haveItemAmountInPlayer(itemType);
		if(haveResourcesAmount >= needsResources)
		{
			haveResources.color = new Color(1f,1f,1f,1f);
		}
		else
		{
			haveResources.color = new Color(0.75f,0.22f,0.22f,1f);
		}

		haveResources.text = Language.Get("youHave","UI")+": "+haveResourcesAmount;
		haveResources.Commit();

		//Is item durability(needsDurability) or a material who is added by units(needsResources)? initialize the corresponding text.
		if(needsDurability > 0f)
		{
			needResources.text = Language.Get("needs","UI")+": " + needsDurability;
		}
		else
		{
			needResources.text = Language.Get("needs","UI")+": " + needsResources;
		}
		needResources.Commit();
	}

	public void initializeReclaim(string itemType, float needsResources, float needsDurability = 0f)
	{
		needsResources = (Mathf.Round(needsResources*100)/100); //round to two decimal places.
		InvItem tempItem = Core.itemDB.getItem(itemType,false);
		if(tempItem == null)
		{
			return;
		}
		itemIcon.SetSprite(tempItem.iconType);
		
		haveResources.text = Language.Get("youWillReclaim","UI")+": "+needsResources;
		haveResources.Commit();
		
		needResources.text = string.Empty;
		needResources.Commit();
	}
}
