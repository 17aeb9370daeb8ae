/*
 * Holds a character's authored dialogue data: dialogues made of boards, each board carrying text
 * elements, player decisions and outcomes, plus requirement checks and extra special options.
 * Dialogues are looked up by a type-prefixed id built in Dialogue.idName. Text keys are localized
 * through Language.Get with the component's sheet name. The nested SaveState snapshots each
 * dialogue's shown and disabled flags along with the special options list, and writes them back
 * onto a live component by list position. Start clears the special options unless a saved game is
 * being loaded.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterDialogue : MonoBehaviour
{

	public string where;
	
	public string sheetName;
	
	public CharacterDialogue.PortraitType portraitType;
	
	public List<string> texts = new List<string>();
	
	public List<CharacterDialogue.Dialogue> dialogues = new List<CharacterDialogue.Dialogue>();
	
	public List<CharacterDialogue.SpecialOption> specialOptions = new List<CharacterDialogue.SpecialOption>();
	
	public string onDefensive;
	
	public bool area;


	
	public class SaveState
	{

		public List<CharacterDialogue.SaveState.DialogueState> dialogues = new List<CharacterDialogue.SaveState.DialogueState>();

		public List<CharacterDialogue.SpecialOption> specialOptions = new List<CharacterDialogue.SpecialOption>();
		
		public SaveState()
		{
		}

		/// <summary>
		/// Captures one DialogueState per dialogue in the component's order, and loadValues relies
		/// on that order later. The specialOptions line stores the same List object rather than a
		/// copy, so the snapshot and the component share one list from then on.
		/// </summary>
		public SaveState(CharacterDialogue dialogue)
		{
			this.dialogues.Clear();
			for (int index = 0; index < dialogue.dialogues.Count; index++)
			{
				CharacterDialogue.Dialogue entry = dialogue.dialogues[index];
				this.dialogues.Add(new CharacterDialogue.SaveState.DialogueState(entry));
			}
			this.specialOptions = dialogue.specialOptions;
		}

		/// <summary>
		/// Restores by index: saved entry i goes onto the component's dialogue i, and the saved
		/// name is never compared. If the component has more dialogues than were saved, the extras
		/// keep their current flags, and extra saved entries are ignored. The special options list
		/// is then replaced as a whole.
		/// </summary>
		public void loadValues(CharacterDialogue dialogue)
		{
			for (int index = 0; index < dialogue.dialogues.Count; index++)
			{
				if (dialogue.dialogues.Count >= index + 1)
				{
					CharacterDialogue.Dialogue entry = dialogue.dialogues[index];
					if (this.dialogues.Count >= index + 1)
					{
						this.dialogues[index].loadValues(entry);
					}
				}
			}
			dialogue.specialOptions = specialOptions;
		}


		
		public class DialogueState
		{
			
			public string name;

			public bool alreadyShown;

			
			public bool disabled;
			
			public DialogueState()
			{
			}

			/// <summary>
			/// Copies the flags that change during play. The name is stored here, but loadValues
			/// below never writes it back.
			/// </summary>
			public DialogueState(CharacterDialogue.Dialogue _dialogue)
			{
				this.disabled = _dialogue.disabled;
				this.name = _dialogue.name;
				this.alreadyShown = _dialogue.alreadyShown;
			}

			public void loadValues(CharacterDialogue.Dialogue _dialogue)
			{
				_dialogue.disabled = this.disabled;
				_dialogue.alreadyShown = this.alreadyShown;
			}
		}
	}
	
	[System.Serializable]
	public class SpecialOption
	{
		
		public string name;
		
		public string type;
		
		public SpecialOption()
		{
		}
		
		public SpecialOption(string _name, string _type)
		{
			this.name = _name;
			this.type = _type;
		}
	}
	
	[System.Serializable]
	public class Dialogue
	{
		
		public bool isCritical;
		
		public bool alreadyShown;
		
		public bool alwaysShow;
		
		public bool disabled;
		
		public bool disabledInEditor;
		
		public bool showMe;
		
		public Dialogue.Type type;
		
		public string itemType;

		public string name;

		public string fullName { get { return idName; } }

		public bool selected;

		public List<CharacterDialogue.Dialogue.Board> boards = new List<CharacterDialogue.Dialogue.Board>();
		
		public List<CharacterDialogue.Dialogue.Requirement> requirements = new List<CharacterDialogue.Dialogue.Requirement>();

		/// <summary>
		/// Builds the key that getDialogue matches on. Item dialogues are keyed by itemType and
		/// ignore name, while gossip, welcome and pissed put a prefix on their name and cont uses
		/// the bare name. For example, a gossip dialogue named "rumor" yields "gossip_rumor", and
		/// an item dialogue with itemType "axe" yields "item_axe".
		/// </summary>
		public string idName
		{
			get
			{
				if (this.type == Dialogue.Type.item)
				{
					return "item_" + this.itemType;
				}
				if (this.type == Dialogue.Type.gossip)
				{
					return "gossip_" + this.name;
				}
				if (this.type == Dialogue.Type.welcome)
				{
					return "welcome_" + this.name;
				}
				if (this.type == Dialogue.Type.pissed)
				{
					return "pissed_" + this.name;
				}
				return this.name;
			}
		}

		/// <summary>
		/// Every requirement must pass, and the loop stops at the first one that fails. An empty
		/// list passes, so a dialogue with no requirements always counts as available here.
		/// </summary>
		public bool requirementsMet()
		{
			for (int index = 0; index < this.requirements.Count; index++)
			{
				if (!this.requirements[index].met())
				{
					return false;
				}
			}
			return true;
		}
		
		[System.Serializable]
		public class Board
		{
			
			public bool showMe;
			
			public bool needsDecision;
			
			public bool hasOutcome;
			
			public List<CharacterDialogue.Dialogue.Board.Element> elements = new List<CharacterDialogue.Dialogue.Board.Element>();
			
			public List<CharacterDialogue.Dialogue.Board.Decision> decisions = new List<CharacterDialogue.Dialogue.Board.Decision>();
			
			public List<CharacterDialogue.Dialogue.Board.Outcome> outcomes = new List<CharacterDialogue.Dialogue.Board.Outcome>();
			
			[System.Serializable]
			public class Element
			{
				
				public bool showMe;
				
				public Element.Type type = Element.Type.text;
				
				public string location;

				public float stayTimeOverride;
				
				public bool advancedOptions;

				public float writeSpeedModifier = 1f;
				
				public enum Type
				{
					text = 0,
					descText = 100,
					image = 200,
					locationText = 300,
				}
			}
			
			[System.Serializable]
			public class Decision
			{
				
				public bool showMe;
				
				public string name;
				
				public string targetDialogue;
			}
			
			[System.Serializable]
			public class Outcome
			{
				
				public bool showMe;
				
				public Outcome.Type type;
				
				public string Value;
				
				public string Value2;

				public int amount;
				
				public bool activeModifier;
				
				public CharacterDialogue.PortraitType portraitType;
				
				public enum Type
				{
					giveItem = 0,
					giveJournalItem = 100,
					addJournalEntry = 110,
					removeItem = 200,
					giveExp = 300,
					modifyReputation = 350,
					markOnMap = 400,
					switchToDialogue = 450,
					exitDialogue = 500,
					worldFlag = 600,
					fireWorldEvent = 650,
					setDontWantToTalk = 700,
					startDream = 800,
					endDream = 950,
					transportToOutsideLoc = 900,
					returnToWorld = 901,
					addSpecialDialogueOption = 1000,
					enableDialogue = 1100,
					changePortrait = 1200,
				}
			}
		}
		
		[System.Serializable]
		public class Requirement
		{
			
			public bool showMe;
			
			public Requirement.Type type;
			
			public string Value;
			
			public bool activeModifier;
			
			public int amount;

			/// <summary>
			/// Returns false unless the type is worldFlag and the flag test below succeeds.
			/// </summary>
			public bool met()
			{
				if (this.type == Type.worldFlag)
				{
					// A nonzero amount means the flag must reach that amount, and activeModifier
					// is ignored. With amount 0, activeModifier true requires the flag to be set
					// and false requires it to be unset.
					if (amount != 0)
					{
						if (Core.flags.isFlagTrue(Value, amount))
						{
							return true;
						}
					}
					else if ((activeModifier && Core.flags.isFlagTrue(Value, 0)) || 
					         (!activeModifier && !Core.flags.isFlagTrue(Value, 0))) { return true; }
				}
				return false;
			}

			public enum Type
			{
				worldFlag,
			}
		}
		
		public enum Type
		{
			item = 0,
			gossip = 100,
			welcome = 200,
			pissed = 300,
			cont = 400,
		}
	}
	
	public enum PortraitType
	{
		generator = 0,
		piotrek = 100,
		wolf = 200,
		mirror = 300,
		baba = 500,
		musician_violin = 600,
		musician_box = 610,
		doctor = 700,
		empty = 800,
	}

	/// <summary>
	/// While Core.loadingGame is set, the list is left alone. On any other start, every special
	/// option set on the component is dropped, so the character begins with none.
	/// </summary>
	void Start()
	{
		if (Core.loadingGame)
		{
			return;
		}
		this.specialOptions.Clear();
	}

	/// <summary>
	/// Resolves a localization key against the sheet named by sheetName.
	/// </summary>
	public string getText (string text)
	{
		return Language.Get(text, sheetName);
	}

	/// <summary>
	/// Compares against idName, so callers must pass the prefixed id such as "welcome_x", not the
	/// bare name. Returns the first match in list order, or null when nothing matches.
	/// </summary>
	public CharacterDialogue.Dialogue getDialogue(string _name)
	{
		for (int index = 0; index < this.dialogues.Count; index++)
		{
			if (this.dialogues[index].idName == _name)
			{
				return this.dialogues[index];
			}
		}
		return null;
	}

}
