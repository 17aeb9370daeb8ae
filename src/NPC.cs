using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A character the player can talk and trade with. Reputation is the trade currency; the
/// trader's wares are its own Inventory, and deathInventory replaces them when it dies.
/// </summary>
public class NPC : MonoBehaviour
{
	public class SaveState
	{
		public int reputation;
		public bool wantsToTalk;
		public bool wantsToTrade;
		public CharacterDialogue.PortraitType portraitType;

		public SaveState()
		{
		}

		public SaveState(NPC npc)
		{
			reputation = npc.reputation;
			wantsToTalk = npc.wantsToTalk;
			wantsToTrade = npc.wantsToTrade;
			portraitType = npc.portraitType;
		}

		public void loadValues(NPC npc)
		{
			npc.reputation = reputation;
			npc.wantsToTalk = wantsToTalk;
			npc.wantsToTrade = wantsToTrade;
			npc.portraitType = portraitType;
		}
	}

	public CharacterDialogue characterDialogue;
	public CharacterDialogue.PortraitType portraitType;
	public int reputation;
	public List<InvItem.Category> itemCategories = new List<InvItem.Category>();
	public Inventory inventory;
	public Inventory deathInventory;
	public bool trader;
	public bool wantsToTrade = true;
	public bool wantsToTalk = true;
	public bool canShowItem;

	void Awake()
	{
		if (characterDialogue == null)
			characterDialogue = GetComponent<CharacterDialogue>();
		if (inventory == null)
			inventory = GetComponent<Inventory>();
	}

	/// <summary>
	/// Opens the dialogue window, unless a dialogue outcome made the NPC stop wanting to talk.
	/// </summary>
	public void talkTo()
	{
		if (wantsToTalk)
			Core.UI.dialogueWindow.initiateDialogue(this);
	}
}
