/*
 * Shows a tooltip panel for inventory items, crafting recipes, character effects, skills or a
 * plain label. Each show overload fills nameText and descriptionText from Language lookups, then
 * positionStuff clips lowerBar to fit the description and moves bottom and valueText below it.
 * Start must run first, since it caches those child references. Extra rows such as modifier lines,
 * spacers, backgrounds and recipe requirements are stacked below bottom and recorded in
 * pooledItems or items, so removeUIItems can return or destroy them before the next inventory or
 * crafting show and on hide. currentSlot keeps the last inventory slot shown so refresh can
 * rebuild it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemPopup : MonoBehaviour
{
    /// <summary>
    /// Set by each show overload to record which kind of content is displayed; none marks a plain
    /// label.
    /// </summary>
    public enum Type
    {
        none = 0,
        inventory = 10,
        skill = 20,
        effect = 30
    }

    public ItemPopup.Type type;
    public string itemName;
    public string itemDescription;
    public string itemValue;
    private tk2dClippedSprite lowerBar;
    private Transform bottom;
    private tk2dTextMesh nameText;
    private tk2dTextMesh descriptionText;
    private tk2dTextMesh valueText;
    /// <summary>
    /// Holds "Max: n" for stackable items or is empty; it is appended to the value line.
    /// </summary>
    private string stackableText;
    /// <summary>
    /// Set by the inventory show and cleared by hide; refresh shows it again.
    /// </summary>
    private InvSlot currentSlot;
    /// <summary>
    /// Instantiated requirement rows that are destroyed on removal, unlike pooledItems, which go
    /// back to the prefab pool.
    /// </summary>
    public List<ConstructionPopupItem> items;
    public List<Transform> pooledItems;

    private void Start()
    {
        // Child paths are fixed; the value line stays hidden until an inventory show turns it on.
        this.nameText = base.transform.Find("UpperBar").Find("Name").GetComponent<tk2dTextMesh>();
        this.lowerBar = base.transform.Find("LowerBar").GetComponent<tk2dClippedSprite>();
        this.descriptionText = this.lowerBar.transform.Find("Description").GetComponent<tk2dTextMesh>();
        this.bottom = this.lowerBar.transform.Find("Bottom");
        this.valueText = this.lowerBar.transform.Find("Value").GetComponent<tk2dTextMesh>();
        this.valueText.gameObject.SetActive(false);
    }

    public void hide()
    {
        // Acts only while active, so repeated calls do nothing.
        if (base.gameObject.activeInHierarchy)
        {
            this.currentSlot = null;
            this.removeUIItems();
            if (this.valueText != null && this.valueText.gameObject != null)
            {
                this.valueText.gameObject.SetActive(false);
            }
            base.gameObject.SetActive(false);
        }
    }

    private void removeUIItems()
    {
        for (int i = this.pooledItems.Count - 1; i >= 0; i--)
        {
            if (this.pooledItems[i] != null)
            {
                Core.RemovePooledPrefab(this.pooledItems[i]);
            }
        }
        this.pooledItems.Clear();
        for (int j = this.items.Count - 1; j >= 0; j--)
        {
            if (this.items[j] != null && this.items[j].gameObject != null)
            {
                UnityEngine.Object.Destroy(this.items[j].gameObject);
            }
        }
        this.items.Clear();
    }

    public void show(InvSlot slot, Inventory.InvType invType)
    {
        // Returns without changing the panel while a journal note or the item menu is open, or
        // when the slot is empty.
        if (Core.UI.journal.note.gameObject.activeInHierarchy || Core.Player.inItemMenu || InvItemClass.isNull(slot.invItem))
        {
            return;
        }
        this.type = ItemPopup.Type.inventory;
        this.lowerBar.gameObject.SetActive(true);
        this.removeUIItems();
        this.currentSlot = slot;
        if (slot.invItem.isRecipe)
        {
            this.itemName = Language.Get("recipe", "UI");
            this.itemDescription = Language.Get("recipeFor", "UI") + " " + Language.Get(slot.invItem.recipeFor + "_name", "Items");
        }
        else
        {
            // Normal items prefix the localized name with the item's modifier text.
            this.itemName = slot.invItem.modifierValueString + " " + Language.Get(slot.invItem.type + "_name", "Items");
            this.itemDescription = Language.Get(slot.invItem.type + "_desc", "Items");
        }
        this.itemValue = Language.Get("ItemPopup_value", "UI") + " ";
        this.stackableText = string.Empty;
        // In a shop, items from the hotbar or player inventory show their sell value before the
        // type-specific layout below.
        if ((invType == Inventory.InvType.hotbar || invType == Inventory.InvType.playerInv) && Core.Player.inShop)
        {
            this.valueText.text = this.itemValue + slot.invItem.getSellValue();
            this.valueText.Commit();
            this.positionStuff();
            this.valueText.gameObject.SetActive(true);
        }
        // These inventory types share one layout; crafting slots are handled separately further
        // down.
        if (invType == Inventory.InvType.hotbar || invType == Inventory.InvType.itemInv || invType == Inventory.InvType.playerInv || invType == Inventory.InvType.shop || invType == Inventory.InvType.deathDrop)
        {
            base.gameObject.SetActive(true);
            this.nameText.text = this.itemName;
            this.nameText.Commit();
            if (slot.invItem.baseClass.stackable)
            {
                this.stackableText = "Max: " + slot.invItem.baseClass.maxAmount;
            }
            // Placed 10 units left of the slot and 30 further along z, keeping its own height.
            base.gameObject.transform.position = new Vector3(slot.UIInvSlot.gameObject.transform.position.x - 10f, base.gameObject.transform.position.y, slot.UIInvSlot.gameObject.transform.position.z + 30f);
            if (Core.Player.inLevelingMenu)
            {
                if (slot.invItem.baseClass.isExpItem)
                {
                    // The "{0}" placeholder becomes expValue times the gain modifier; for example
                    // 5 times 1.5 gives "7.5".
                    this.descriptionText.text = Language.Get("ItemPopup_exp").Replace("{0}", (slot.invItem.baseClass.expValue * Core.Player.expGainModifier).ToString());
                }
                else
                {
                    this.descriptionText.text = Language.Get("ItemPopup_noExp");
                }
            }
            else
            {
                this.descriptionText.text = this.itemDescription;
                this.valueText.text = this.itemValue + slot.invItem.getSellValue() + " " + this.stackableText;
                this.valueText.Commit();
                this.valueText.gameObject.SetActive(true);
            }
            this.descriptionText.Commit();
            this.positionStuff();
            // Sums each modifier text's half-height so every row is pushed below the taller rows
            // before it; the first row sits at z -38, and if its extent is 10 the second sits at
            // -38 - 20 - 20 = -78.
            float modifiersHeight = 0f;
            for (int i = 0; i < slot.invItem.modifiers.Count; i++)
            {
                InvItemModifier invItemModifier = slot.invItem.modifiers[i];
                Transform modifierItem = Core.AddPooledPrefab("UI", "ItemPopupModifier", this.bottom.position + new Vector3(-76f, 0f, -38 - i * 20 - modifiersHeight * 2f), Quaternion.Euler(90f, 0f, 0f), base.transform, false);
                tk2dTextMesh modifierText = modifierItem.Find("Desc").GetComponent<tk2dTextMesh>();
                modifierText.text = Language.Get(invItemModifier.type + "_" + invItemModifier.strengthType.ToString(), "Modifiers");
                modifierText.Commit();
                modifiersHeight += modifierText.GetComponent<Renderer>().bounds.extents.z;
                this.pooledItems.Add(modifierItem);
                // A spacer goes between rows but not after the last.
                if (i < slot.invItem.modifiers.Count - 1)
                {
                    Transform spacer = Core.AddPooledPrefab("UI", "PopupSpacer", modifierItem.position + new Vector3(74f, 1f, 15f - modifierText.GetComponent<Renderer>().bounds.extents.z * 2f), Quaternion.Euler(90f, 0f, 0f), base.transform, false);
                    this.pooledItems.Add(spacer);
                }
            }
            if (slot.invItem.modifiers.Count > 0)
            {
                tk2dClippedSprite background = Core.AddPooledPrefab("UI", "PopupBackground", this.bottom.position + new Vector3(0f, 0f, -300f), Quaternion.Euler(90f, 0f, 0f), base.transform, false).GetComponent<tk2dClippedSprite>();
                // Height is the summed extents plus 10 per modifier, as a fraction of the 298-unit
                // sprite; a height of 50 clips the top to 1 - 50/298, about 0.832.
                float backgroundHeight = modifiersHeight + slot.invItem.modifiers.Count * 10f;
                background.clipTopRight = new Vector2(1f, 1f - backgroundHeight / 298f);
                background.Build();
                this.pooledItems.Add(background.transform);
                // Uses the same bottom formula as positionStuff, then moves the value line under
                // this new bottom.
                Transform popupBottom = Core.AddPooledPrefab("UI", "PopupBottom", background.transform.position + new Vector3(0f, 0f, 298f - backgroundHeight * 2f - 2f), Quaternion.Euler(90f, 0f, 0f), base.transform, false);
                this.pooledItems.Add(popupBottom);
                this.valueText.transform.position = popupBottom.position + new Vector3(-200f, 0f, -4f);
            }
        }
        // Crafting slots show the recipe chosen by usedRecipe and list its requirements under the
        // description.
        if (invType == Inventory.InvType.crafting)
        {
            this.removeUIItems();
            base.gameObject.SetActive(true);
            this.nameText.text = this.itemName;
            this.nameText.Commit();
            this.descriptionText.text = this.itemDescription;
            this.descriptionText.Commit();
            this.positionStuff();
            CraftingRecipes craftingRecipes = slot.invItem.baseClass.GetComponent<CraftingRecipes>();
            CraftingRecipes.Recipe recipe = craftingRecipes.recipes[slot.invItem.usedRecipe];
            float offset = 0f;
            for (int j = 0; j < recipe.requirements.Count; j++)
            {
                if (recipe.requirements[j] != null && recipe.requirements[j].item != null)
                {
                    // With offset at 0, rows step 72 units: requirement 0 at z -38 and requirement
                    // 1 at -110.
                    ConstructionPopupItem popupItem = Core.AddPrefab("UI/ConstructionPopupItem", this.bottom.position + new Vector3(-76f, 0f, j * -72 - 38 + offset), Quaternion.Euler(90f, 0f, 0f), base.gameObject, true).GetComponent<ConstructionPopupItem>();
                    popupItem.initialize(recipe.requirements[j].item.type, recipe.requirements[j].amount, recipe.requirements[j].durabilityAmount);
                    // Unmet requirements tint their resource marker red.
                    if (!recipe.requirements[j].met)
                    {
                        popupItem.haveResources.color = new Color(0.75f, 0.12f, 0.12f, 1f);
                    }
                    this.items.Add(popupItem);
                    if (j < recipe.requirements.Count - 1)
                    {
                        Transform spacer = Core.AddPooledPrefab("UI", "PopupSpacer", popupItem.transform.position + new Vector3(74f, 5f, -36f), Quaternion.Euler(90f, 0f, 0f), base.transform, false);
                        this.pooledItems.Add(spacer);
                    }
                }
            }
            if (recipe.requirements.Count > 0)
            {
                tk2dClippedSprite background = Core.AddPooledPrefab("UI", "PopupBackground", this.bottom.position + new Vector3(0f, 0f, -300f + offset), Quaternion.Euler(90f, 0f, 0f), base.transform, false).GetComponent<tk2dClippedSprite>();
                // 36 units per listed requirement, null entries included; 3 requirements give 108
                // and a clip of 1 - 108/298, about 0.638.
                float backgroundHeight = recipe.requirements.Count * 36f;
                background.clipTopRight = new Vector2(1f, 1f - backgroundHeight / 298f);
                background.Build();
                this.pooledItems.Add(background.transform);
                Transform popupBottom = Core.AddPooledPrefab("UI", "PopupBottom", background.transform.position + new Vector3(0f, 0f, 298f - backgroundHeight * 2f - 2f), Quaternion.Euler(90f, 0f, 0f), base.transform, false);
                this.pooledItems.Add(popupBottom);
                // The status line goes below the last row and says whether all requirements are
                // met.
                Transform statusText = Core.AddPooledPrefab("UI", "tk2dTextMesh", this.bottom.position + new Vector3(-190f, 5f, -recipe.requirements.Count * 72 - 18 + offset), Quaternion.Euler(90f, 0f, 0f), base.transform, false);
                if (recipe.requirementsMet())
                {
                    statusText.GetComponent<tk2dTextMesh>().text = Language.Get("crafting_canCraft", "UI");
                }
                else
                {
                    statusText.GetComponent<tk2dTextMesh>().text = Language.Get("crafting_notEnoughMaterials", "UI");
                }
                this.pooledItems.Add(statusText);
            }
            base.gameObject.transform.position = new Vector3(slot.UIInvSlot.gameObject.transform.position.x - 10f, base.gameObject.transform.position.y, slot.UIInvSlot.gameObject.transform.position.z + 30f);
        }
    }

    private void clampToScreenWidth()
    {
        // Keeps the local x at or below Screen.width - 400; only the skill show calls this.
        if (base.transform.localPosition.x > Screen.width - 400)
        {
            base.transform.localPosition = new Vector3(Screen.width - 400, base.transform.localPosition.y, base.transform.localPosition.z);
        }
    }

    private void positionStuff()
    {
        // Extents are half-heights, so the description plus 12 units of padding is doubled into a
        // position; an extent of 40 gives 52, a clip of 1 - 52/298 (about 0.826), and bottom 298 -
        // 104 - 2 = 192 units from lowerBar.
        float descriptionHeight = this.descriptionText.GetComponent<Renderer>().bounds.extents.z + 12f;
        float barHeight = 298f;
        float clip = 1f - descriptionHeight / barHeight;
        this.lowerBar.clipTopRight = new Vector2(1f, clip);
        this.lowerBar.Build();
        this.bottom.position = this.lowerBar.transform.position + new Vector3(0f, 0f, barHeight - descriptionHeight * 2f - 2f);
        this.valueText.transform.position = this.bottom.position + new Vector3(-200f, 0f, -4f);
        this.lowerBar.gameObject.SetActive(true);
    }

    public void refresh()
    {
        if (this.currentSlot != null)
        {
            // Rebuilds the inventory popup using the slot's own inventory type; it does nothing
            // after hide has cleared currentSlot.
            this.show(this.currentSlot, this.currentSlot.inventory.invType);
        }
    }

    public void show(UIEffectIcon effectIcon)
    {
        this.type = ItemPopup.Type.effect;
        this.lowerBar.gameObject.SetActive(true);
        this.itemName = Language.Get("Effect_" + effectIcon.characterEffect.type + "_name", "UI");
        // Non-neutral effects use a _more or _less description key chosen by isPositive; neutral
        // ones use the bare _desc key.
        string descriptionKey = "Effect_" + effectIcon.characterEffect.type + "_desc";
        if (!effectIcon.characterEffect.isNeutral)
        {
            if (effectIcon.characterEffect.isPositive)
            {
                descriptionKey += "_more";
            }
            else
            {
                descriptionKey += "_less";
            }
        }
        this.itemDescription = Language.Get(descriptionKey, "UI");
        base.gameObject.SetActive(true);
        this.nameText.text = this.itemName;
        this.nameText.Commit();
        this.descriptionText.text = this.itemDescription;
        this.descriptionText.Commit();
        this.positionStuff();
        base.gameObject.transform.position = new Vector3(effectIcon.transform.position.x - 15f, base.gameObject.transform.position.y, effectIcon.transform.position.z + 20f);
    }

    public void show(UISkill skill)
    {
        this.type = ItemPopup.Type.skill;
        // Text comes from the skills menu's selected icon; the skill argument only supplies the
        // position.
        this.nameText.text = Language.Get(Core.SkillsMenu.selectedIcon.skill.name + "_name", "Skills");
        this.nameText.Commit();
        this.descriptionText.text = Language.Get(Core.SkillsMenu.selectedIcon.skill.name + "_desc", "Skills");
        this.descriptionText.Commit();
        this.positionStuff();
        base.gameObject.transform.position = new Vector3(skill.transform.position.x - 20f, base.gameObject.transform.position.y, skill.transform.position.z - 20f);
        this.clampToScreenWidth();
        base.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows a localized label with an empty description at the given x and z, keeping the panel's
    /// own height.
    /// </summary>
    public void show(string _name, Vector3 _pos)
    {
        this.type = ItemPopup.Type.none;
        this.itemName = Language.Get(_name, "UI");
        this.nameText.text = this.itemName;
        this.nameText.Commit();
        this.descriptionText.text = string.Empty;
        this.descriptionText.Commit();
        this.positionStuff();
        base.gameObject.transform.position = new Vector3(_pos.x, base.gameObject.transform.position.y, _pos.z);
        base.gameObject.SetActive(true);
    }
}
