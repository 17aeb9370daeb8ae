/*
 * Crafts an item from recipes that each list a produce amount and ingredient requirements, using
 * the InvItem on the same GameObject as the product. refresh re-evaluates every requirement
 * against the player's inventory, and canCraft decides whether the product will have room. doCraft
 * runs canCraft again, removes the ingredients, and places the product. It fills partial stacks
 * first, then free slots, and finally refreshes the crafting recipes and the item popup.
 * willMakeFreeSlotAfterCrafting lets a craft go ahead in a full inventory when spending the
 * ingredients will empty a slot.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class CraftingRecipes : MonoBehaviour {

    public float craftTime;
    public bool removeOnCraft;
    public bool useOnCraft;
    public List<Recipe> recipes;
    public bool initialized;

    /// <summary>
    /// Recipe mirrors the CraftingRecipe component's requirement logic and adds ingredient removal.
    /// </summary>
    [Serializable]
    public class Recipe
    {
        public int produceAmount;
        public List<CraftingRequirement> requirements;
        
        public void refresh() {

            for (int i = 0; i < requirements.Count; i++) {
                requirements[i].refresh();
            }
        }

        public bool requirementsMet() {

            for (int i = 0; i < requirements.Count; i++) {
                if (!requirements[i].met) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Counted ingredients are removed by amount; durability ingredients are not removed but
        /// lose durability.
        /// </summary>
        public void removeIngredients() {

            for (int i = 0; i < requirements.Count; i++) {
                if (requirements[i].durabilityAmount == 0) {
                    Core.Inventory.removeItemAmountFromPlayer(requirements[i].item.type, requirements[i].amount);
                }
                else
                {
                    InvItemClass itemInInventory = Core.Inventory.getItemInPlayer(requirements[i].item.type, requirements[i].durabilityAmount);
                    // With maxDurability 100 and durabilityAmount 0.1, this drains 10 points from
                    // the item the inventory returns for that type.
                    itemInInventory.drainDurability(itemInInventory.baseClass.maxDurability * requirements[i].durabilityAmount);

                }
            }

            // Re-evaluates the met flags so they reflect the inventory after removal.
            refresh();
        }
    }


    public void refresh() {

        for (int i = 0; i < recipes.Count; i++) {
            recipes[i].refresh();
        }
    }


    /// <summary>
    /// canCraft only checks whether the product can be placed; it does not read the ingredient met
    /// flags.
    /// </summary>
    public bool canCraft(Recipe recipe)
    {
        InvItem item = this.GetComponent<InvItem>();

        List<InvItemClass> itemsInInventory = Core.Inventory.getAllItemsInPlayer(item.type);
        InvSlot freeSlotInInventory = Core.Inventory.getNextFreeSlotInPlayer();

        if (item.stackable)
        {

            // For a stackable product, any existing stack below its cap is enough to return true,
            // however much of the produce amount fits in it.
            if (itemsInInventory.Count > 0)
            {
                int amount = recipe.produceAmount;
                for (int i = 0; i < itemsInInventory.Count; i++)
                {
                    InvItemClass stack = itemsInInventory[i];
                    if (stack != null)
                    {
                        if (stack.amount >= stack.baseClass.maxAmount)
                        {
                            continue;
                        }
                        else if (stack.amount + amount > stack.baseClass.maxAmount)
                        {
                            amount -= stack.baseClass.maxAmount - stack.amount;
                            return true;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
                // Reached only when every existing stack is already full.
                if (amount > 0 && (freeSlotInInventory != null || willMakeFreeSlotAfterCrafting(recipe)))
                {
                    return true;
                }
            }
            else
            {
                if (freeSlotInInventory != null)
                {
                    return true;
                }
                else if (willMakeFreeSlotAfterCrafting(recipe))
                {
                    return true;
                }

                return false;
            }
        }
        else
        {
            // An unstackable product always needs a free slot, either now or one freed by the
            // ingredients.
            if (freeSlotInInventory != null)
            {
                return true;
            }
            else if (willMakeFreeSlotAfterCrafting(recipe))
            {
                return true;
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// A slot counts as freed when an ingredient taken by count is unstackable or when its whole
    /// stack would be used up. A durability requirement only drains its tool, so it frees no slot.
    /// </summary>
    public bool willMakeFreeSlotAfterCrafting (Recipe recipe)
    {
        for (int i = 0; i < recipe.requirements.Count; i++)
        {
            // Only the item the inventory returns for this type is checked, not every stack of it.
            InvItemClass itemInInventory = Core.Inventory.getItemInPlayer(recipe.requirements[i].item.type, 0);
            if (!InvItemClass.isNull(itemInInventory) && recipe.requirements[i].durabilityAmount == 0)
            {
                // Whole-stack use frees the slot: a stack of 3 with 3 required empties it.
                if (!itemInInventory.baseClass.stackable || itemInInventory.amount <= recipe.requirements[i].amount)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public void doCraft(Recipe recipe) {

        // The inventory may have filled up since the craft started; then nothing is spent.
        if (!canCraft(recipe)) {
            Core.Player.displayMessage(Language.Get("Playermsg_noFreeSlot", "UI"));
            return;
        }

        // Ingredients are removed before the free slot is looked up, so a slot freed by them can
        // take the product.
        recipe.removeIngredients();

        InvItem item = this.GetComponent<InvItem>();

        List<InvItemClass> itemsInInventory = Core.Inventory.getAllItemsInPlayer(item.type);
        InvSlot freeSlotInInventory = Core.Inventory.getNextFreeSlotInPlayer();

        if (item.stackable) {

            if (itemsInInventory.Count > 0) {
                int amount = recipe.produceAmount;
                // With a max of 10, stacks of 8 and 9, and a produce amount of 5, the first stack
                // gets 2 and the second gets 1. The remaining 2 go to a new stack below.
                for (int i = 0; i < itemsInInventory.Count; i++) {
                    InvItemClass stack = itemsInInventory[i];
                    if (stack != null) {
                        if (stack.amount >= stack.baseClass.maxAmount) {
                            continue;
                        }
                        else if (stack.amount + amount > stack.baseClass.maxAmount) {
                            stack.slot.addToItem(stack.baseClass.maxAmount - stack.amount);
                            amount -= stack.baseClass.maxAmount - stack.amount;
                        }
                        else {
                            stack.slot.addToItem(amount);
                            amount = 0;
                            break;
                        }
                    }
                }
                if (amount > 0) {
                    Core.Inventory.addItemTypeToPlayer(item.type, amount, false);
                }
            }
            else {
                if (freeSlotInInventory != null) {
                    Core.Inventory.addItemTypeToPlayer(item.type, recipe.produceAmount, false);
                }
                else {
                    Core.Player.displayMessage(Language.Get("Playermsg_noFreeSlot", "UI"));
                }
            }
        }
        else {
            if (freeSlotInInventory != null) {
                // The produce amount is passed straight to createItem for the new item.
                freeSlotInInventory.createItem(item.type, recipe.produceAmount, 1, InvItem.ModifierQuality.none, false);
            }
            else {
                Core.Player.displayMessage(Language.Get("Playermsg_noFreeSlot", "UI"));
            }
        }


        AudioController.Play("UI_craftItem");

        // The ingredient counts changed, so every recipe's met flags and the popup are refreshed
        // after the craft.
        Core.Crafting.refreshRecipes();
        Core.inventoryController.itemPopup.refresh();
    }
}
