/*
 * Renders one inventory item icon. refresh resets the tint and fill, picks an indicator fill from
 * availability, ammo or durability, rebuilds the clipped sprite and updates the ammo and amount
 * labels. In crafting slots and the leveling menu the indicator becomes a full or empty
 * availability bar, and unavailable items are tinted red. In a shop, non-shop items the slot won't
 * sell are tinted red.
 */
using UnityEngine;

public class UIInvItem : MonoBehaviour
{
	public tk2dTextMesh ammo;

	public tk2dTextMesh amount;

	public tk2dSprite sprite;

	public tk2dClippedSprite ammoIndicator;

	private Color redColor = new Color(0.7f, 0.15f, 0.15f, 1f);

	/// <summary>
	/// The availability fill, 1 or 0, chosen in the crafting or leveling branch and reapplied after
	/// the ammo and durability step. Outside those branches it keeps its last value.
	/// </summary>
	private float spriteClip;

	private void OnSpawned()
	{
	}

	public void initialize()
	{
		sprite = GetComponent<tk2dSprite>();
	}

	public void despawn()
	{
		// Labels are destroyed and nulled so that refreshAmmo and refreshAmount skip them
		// afterwards.
		if (ammo != null)
		{
			Object.Destroy(ammo.gameObject);
			ammo = null;
		}
		if (amount != null)
		{
			Object.Destroy(amount.gameObject);
			amount = null;
		}
		if (base.transform != null)
		{
			Object.Destroy(base.gameObject);
		}
	}

	public void refresh(InvItemClass item)
	{
		// Reset to white and full fill on every refresh so that tints from earlier calls don't
		// stick.
		sprite.color = new Color(1f, 1f, 1f, 1f);
		ammoIndicator.color = Color.white;
		ammoIndicator._clipBottomLeft = new Vector2(0f, 1f);
		if (item.slot.inventory.invType == Inventory.InvType.crafting)
		{
			if (item.baseClass.GetComponent<CraftingRecipes>().recipes[item.usedRecipe].requirementsMet())
			{
				spriteClip = 1f;
			}
			else
			{
				spriteClip = 0f;
				sprite.color = redColor;
			}
			ammoIndicator._clipBottomLeft = new Vector2(0f, spriteClip);
		}
		else if (Core.Player.inLevelingMenu)
		{
			if (item.baseClass.isExpItem)
			{
				spriteClip = 1f;
			}
			else
			{
				spriteClip = 0f;
				sprite.color = redColor;
			}
			ammoIndicator._clipBottomLeft = new Vector2(0f, spriteClip);
		}
		else if (Core.Player.inShop && item.slot.inventory.invType != Inventory.InvType.shop && !item.slot.wantToSellItem())
		{
			sprite.color = redColor;
		}
		if (!InvItemClass.isNull(item))
		{
			if (item.baseClass.hasAmmo)
			{
				// The fill is a fraction; for example, ammo 6 with a clip size of 8 gives 0.75.
				ammoIndicator._clipBottomLeft = new Vector2(0f, (float)item.ammo / (float)item.baseClass.clipSize);
			}
			else if (item.baseClass.hasDurability)
			{
				ammoIndicator._clipBottomLeft = new Vector2(0f, item.durability / item.baseClass.maxDurability);
			}
			else
			{
				ammoIndicator._clipBottomLeft = new Vector2(0f, 1f);
			}
			if (item.slot.inventory.invType == Inventory.InvType.crafting || Core.Player.inLevelingMenu)
			{
				// Crafting slots and the leveling menu keep the clip set above, replacing the ammo or
				// durability fill.
				ammoIndicator._clipBottomLeft = new Vector2(0f, spriteClip);
			}
		}
		ammoIndicator.Build();
		refreshAmmo(item);
		refreshAmount(item);
	}

	public void refreshAmmo(InvItemClass item)
	{
		if (ammo != null)
		{
			ammo.text = item.ammo.ToString();
			ammo.Commit();
		}
	}

	public void refreshAmount(InvItemClass item)
	{
		if (amount != null)
		{
			amount.text = item.amount.ToString();
			amount.Commit();
		}
	}
}
