/*
 * Runs a full-screen conversation with an NPC. initiateDialogue fades to black, pauses the game
 * and swaps the main camera for this window, then plays a welcome dialogue or shows the main
 * option list. A dialogue is a list of boards: displayNextBoard builds each board's text and
 * decision elements, applies its outcomes, and queues the elements in currentBoardElements so they
 * write out one after another. finishedElement moves that queue along, and clicks either
 * fast-forward a board or move to the next one. The option list leads to special dialogues, the
 * show-item list, trading and gossip, and close fades out before onTweenClose tears everything
 * down and unpauses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class DialogueWindow : MonoBehaviour
{
    public enum CurrentMenu
    {
        main = 0,
        showItems = 10,
        trade = 20,
        gossip = 30
    }

    /// <summary>
    /// Only main and showItems are read in this file. While it is showItems, a finished dialogue
    /// returns to the item list and Esc leaves that list instead of closing the window.
    /// </summary>
    public CurrentMenu currentMenu;
    public Transform background;
    public Transform portrait;
    public Transform options;
    public Transform showItems;
    public Transform dialogue;
    /// <summary>
    /// Queue of written elements for the current board, in display order. Only the element at index
    /// 0 is writing, and an empty queue means the board is done writing.
    /// </summary>
    public List<Transform> currentBoardElements = new List<Transform>();
    public Transform trading;
    public Transform inventoryBackground;

    public NPC npc;
    public CharacterDialogue.Dialogue currentDialogue;
    /// <summary>
    /// Index into currentDialogue.boards. displayDialogue sets it to -1 so that the first
    /// displayNextBoard lands on 0.
    /// </summary>
    int currentBoard;
    public bool displayingDialogue;
    public bool boardFinished;
    public bool needsDecision;
    /// <summary>
    /// Read from realtimeSinceStartup, so the 0.2 second click guard still runs while Core.pause
    /// has the game paused.
    /// </summary>
    float timeStartedDisplayingBoard;

    /// <summary>
    /// Reused buffer of eligible welcome_random dialogues, cleared on each welcome check.
    /// </summary>
    List<CharacterDialogue.Dialogue> welcomeDialogues = new List<CharacterDialogue.Dialogue>();
    public bool opened;
    /// <summary>
    /// Blocks this window's own click handling while a given journal item has the screen blacked
    /// out. Core.forbidInputs is a separate, global switch.
    /// </summary>
    public bool forbidInputs;

    /// <summary>
    /// Both sides are 1080, so portraitAspect works out to 1 and the portrait is square.
    /// </summary>
    float portraitWidth = 1080f, portraitHeight = 1080f;
    float portraitAspect;

    public int currentTextLine;

    // Use this for initialization
    void Start()
    {
        // Clicks and screen-size changes reach this window only through these two events.
        Core.InputScript.onInstantClick += onInstantClick;
        Core.Controller.onScreenSizeChanged += scaleMe;
    }

    /// <summary>
    /// Handles one click. The first branch advances to the next board once writing is done and no
    /// decision is pending. The second fast-forwards a board that is still writing.
    /// </summary>
    void onInstantClick()
    {
        if (gameObject.activeInHierarchy && !forbidInputs)
        {
            if (displayingDialogue && boardFinished && needsDecision == false)
            {
                displayNextBoard();
            }

            // The two checks run in order on the same click. If the first one just advanced,
            // timeStartedDisplayingBoard was reset a moment ago, so the 0.2 second guard stops
            // that same click from fast-forwarding the new board.
            if (displayingDialogue && boardFinished == false && Time.realtimeSinceStartup - timeStartedDisplayingBoard > 0.2f)
            {
                speedUpBoard();
            }
        }
    }

    /// <summary>
    /// Esc closes trading if a shop is open, acts as a click while a dialogue is showing, leaves
    /// the item list if it is open, and otherwise closes the window.
    /// </summary>
    public void escPress()
    {
        if (Core.Player.inShop)
        {
            closeTrade();
        }
        else
        {
            if (displayingDialogue)
            {
                onInstantClick();
            }
            else
            {
                if (currentMenu == CurrentMenu.showItems)
                {
                    exitItemsDialogue();
                }
                else
                {
                    close();
                }
            }
        }
    }

    /// <summary>
    /// Makes every queued element finish writing at once, then marks the board done and empties the
    /// queue, so the next click advances.
    /// </summary>
    void speedUpBoard()
    {
        for (int i = 0; i < currentBoardElements.Count; i++)
        {
            currentBoardElements[i].GetComponent<WritingText>().forceFinish();
        }

        boardFinished = true;
        currentBoardElements.Clear();
    }

    public void scaleMe()
    {
        // Example: Screen.height 1080 gives gridSize 108.2. With aspect 1 the scale becomes (108,
        // 1, 108), and on a 1920 wide screen the x position is 1920 - 108*5 = 1380.
        float gridSize = (Screen.height + 2) / 10f;
        portraitAspect = portraitWidth / portraitHeight;
        portrait.transform.localScale = new Vector3((int)gridSize / portraitAspect, 1f, (int)gridSize);


        // Screen.height/2 is integer division, so an odd height rounds down.
        portrait.transform.position  = new Vector3(Screen.width - portrait.transform.localScale.x*5f, Core.UI.dialogueWindow.transform.position.y + 1, (Screen.height/2));

    }

    public void show()
    {
        // Other popups are closed before the window goes active, and the portrait is rescaled to
        // the current screen.
        Core.Player.closePopups();
        opened = true;
        gameObject.SetActive(true);
        scaleMe();
    }

    /// <summary>
    /// Starts closing. State is cleared right away, while the teardown in onTweenClose runs 0.5
    /// seconds later, when the fade to black is complete.
    /// </summary>
    public void close()
    {
        currentMenu = CurrentMenu.main;
        displayingDialogue = false;

        // Fires the NPC's onCloseDialogue trigger. With no NPC but a dialogue still set, an error
        // is logged instead.
        if (npc != null && npc.gameObject != null)
        {
            Core.sendTriggerInfo(npc.gameObject, EventTrigger.Type.onCloseDialogue);
        }
        else if (currentDialogue != null)
        {
            Debug.LogError("NO NPC " + currentDialogue.name);
        }

        npc = null;
        currentDialogue = null;
        currentBoardElements.Clear();
        Core.Player.halt();
        Core.forbidInputsFor(0.5f);
        Core.Controller.Invoke(onTweenClose, 0.5f);
        Core.UI.tweenBlackScreenTop(new Color(0, 0, 0, 1), 0.5f);
    }

    /// <summary>
    /// Undoes initiateDialogue and onTweenOpen: it restores the main camera and player flags, hides
    /// the window and unpauses.
    /// </summary>
    void onTweenClose()
    {
        Core.CamMain.gameObject.SetActive(true);
        Core.Player.performingAction = false;
        Core.Player.inDialogue = false;
        Core.Player.talkedToNPC = null;

        gameObject.SetActive(false);
        opened = false;
        // Frees the movie texture that setPortrait loaded for this conversation.
        Resources.UnloadAsset(portrait.GetComponent<Renderer>().material.mainTexture); // unload to save mem
        Core.unpause();
        // When a dream has been prepared and is not yet running, the screen is left black rather
        // than faded back in.
        if (!Core.dreams.dreamPrepared || Core.dreams.dreaming)
        {
            Core.Controller.Invoke(() => { Core.UI.tweenBlackScreenTop(new Color(0, 0, 0, 0), 0.5f); }, 0.1f, true); //to prevent black edges where non black
        }
       
    }

    /// <summary>
    /// Swaps the option list for the trading panel and opens both the player's and the NPC's
    /// inventories. Input is blocked for 0.2 seconds so the click that opened trading is not taken
    /// by them.
    /// </summary>
    public void openTrade()
    {
        Core.forbidInputsFor(0.2f);
        options.gameObject.SetActive(false);
        trading.gameObject.SetActive(true);
        Core.Player.inShop = true;
        Core.Player.talkedToNPC = npc;
        Core.Hotbar.refresh();
        Core.Inventory.show();
        npc.GetComponent<Inventory>().show();

        StartCoroutine(positionInventory());
    }
    /// <summary>
    /// Mirrors openTrade, and also puts the hotbar back at its usual local position, which
    /// positionInventory had moved.
    /// </summary>
    public void closeTrade()
    {
        Core.inventoryController.itemPopup.hide();
        trading.gameObject.SetActive(false);
        options.gameObject.SetActive(true);
        Core.Player.inShop = false;
        Core.Player.talkedToNPC = null;
        Core.Hotbar.refresh();
        Core.Inventory.hide();
        npc.GetComponent<Inventory>().hide();


        Core.Hotbar.thisUI.transform.localPosition = Core.Hotbar.position;
    }

    /// <summary>
    /// Places the hotbar, the player inventory and the NPC inventory side by side at x 150, 210 and
    /// 600, at a fixed height relative to this window, with a background behind them. All of this
    /// happens before the single yield, so it takes effect at once when the coroutine starts.
    /// </summary>
    IEnumerator positionInventory()
    {
        inventoryBackground.gameObject.SetActive(true);
        Core.Hotbar.thisUI.transform.position = new Vector3(150, transform.position.y + 25, Screen.height / 1.2f);
        Core.Inventory.thisUI.transform.position = new Vector3(210, transform.position.y + 25, Screen.height / 1.2f);
        npc.GetComponent<Inventory>().thisUI.transform.position = new Vector3(600, transform.position.y + 25, Screen.height / 1.2f);

        inventoryBackground.position = new Vector3(209, transform.position.y + 5f, (Screen.height / 1.2f) - 240);

        yield return 0;
    }

    /// <summary>
    /// Loads DialoguePortraits/&lt;npc.portraitType&gt; as a movie texture and plays it on a loop
    /// on the portrait quad.
    /// </summary>
    void setPortrait()
    {
        MovieTexture mt = (MovieTexture) Resources.Load("DialoguePortraits/" + npc.portraitType, typeof (MovieTexture));
        portrait.GetComponent<Renderer>().material.mainTexture = mt;
        (portrait.GetComponent<Renderer>().material.mainTexture as MovieTexture).Play();
        (portrait.GetComponent<Renderer>().material.mainTexture as MovieTexture).loop = true;
    }

    /// <summary>
    /// Entry point for a conversation. It pauses the game and fades to black over 0.5 seconds, with
    /// input blocked for the same time, before onTweenOpen shows the window.
    /// </summary>
    public void initiateDialogue(NPC _npc)
    {
        npc = _npc;

        Core.Player.halt();
        Core.forbidInputsFor(0.5f);

        setPortrait();

        Core.Player.performingAction = true;
        Core.Player.inDialogue = true;
        Core.pause(true, 0);
        Core.UI.tweenBlackScreenTop(new Color(0, 0, 0, 1), 0.5f);
        Core.Controller.Invoke(onTweenOpen, 0.5f);
    }

    /// <summary>
    /// Runs once the screen is black. It fades back in while swapping the main camera for the
    /// dialogue view, then chooses what to show first.
    /// </summary>
    void onTweenOpen()
    {
        Core.UI.tweenBlackScreenTop(new Color(0, 0, 0, 0), 0.5f);
        Core.CamMain.gameObject.SetActive(false);
        show();
        checkIfWantToDisplayWelcome();
    }

    /// <summary>
    /// Goes through the NPC's welcome dialogues in list order, skipping any whose requirements fail
    /// or that are disabled.
    /// </summary>
    void checkIfWantToDisplayWelcome()
    {
        welcomeDialogues.Clear();

        for (int i = 0; i < npc.characterDialogue.dialogues.Count; i++)
        {
            CharacterDialogue.Dialogue dialogue = npc.characterDialogue.dialogues[i];
            if (dialogue.type == CharacterDialogue.Dialogue.Type.welcome && dialogue.requirementsMet() && !dialogue.disabled && !dialogue.disabledInEditor)
            {
                // A critical dialogue, or one named welcome_opening, that is unshown or marked
                // alwaysShow plays at once, and the first such match in list order wins.
                if (!dialogue.alreadyShown || dialogue.alwaysShow)
                {
                    if (dialogue.isCritical)
                    {
                        displayDialogue(dialogue.fullName);
                        return;
                    }

                    if (dialogue.fullName == "welcome_opening")
                    {
                        displayDialogue(dialogue.fullName);
                        return;
                    }
                }

                // Names must be longer than 14 characters, so a dialogue named exactly
                // welcome_random is never added. These random welcomes join the pool whether or
                // not they were shown before.
                if (dialogue.fullName.Length > 14)
                {
                    if (dialogue.fullName.Substring(0, 14) == "welcome_random")
                    {
                        welcomeDialogues.Add(dialogue);
                    }
                }
            }
        }

        if (welcomeDialogues.Count > 0)
        {
            // One random welcome is picked. With none available, the main options are shown
            // directly.
            displayDialogue(welcomeDialogues[Random.Range(0, welcomeDialogues.Count)].fullName);
        }
        else
        {
            showMainOptions();
        }
    }

    /// <summary>
    /// Linear search by fullName. Returns null if the NPC has no welcome_opening dialogue.
    /// </summary>
    CharacterDialogue.Dialogue getOpeningWelcomeDialogue()
    {
        for (int i = 0; i < npc.characterDialogue.dialogues.Count; i++)
        {
            CharacterDialogue.Dialogue dialogue = npc.characterDialogue.dialogues[i];
            if (dialogue.fullName  == "welcome_opening")
            {
                return dialogue;
            }
        }
        return null;
    }

    /// <summary>
    /// Hides the dialogue and item panels and rebuilds the option list from the current state.
    /// </summary>
    void showMainOptions()
    {
        displayingDialogue = false;
        showItems.gameObject.SetActive(false);
        options.gameObject.SetActive(true);
        dialogue.gameObject.SetActive(false);

        populateOptions();
    }

    /// <summary>
    /// Collects the eligible gossip dialogues and prefers one that is still untold. Returns null if
    /// no gossip is eligible.
    /// </summary>
    CharacterDialogue.Dialogue getGossip()
    {
        List<CharacterDialogue.Dialogue> randomGossip = new List<CharacterDialogue.Dialogue>();
        List<CharacterDialogue.Dialogue> randomUntold = new List<CharacterDialogue.Dialogue>();
        for (int i = 0; i < npc.characterDialogue.dialogues.Count; i++)
        {
            if (npc.characterDialogue.dialogues[i].type == CharacterDialogue.Dialogue.Type.gossip &&
                npc.characterDialogue.dialogues[i].requirementsMet() && !npc.characterDialogue.dialogues[i].disabled && !npc.characterDialogue.dialogues[i].disabledInEditor)
            {
                randomGossip.Add(npc.characterDialogue.dialogues[i]);
                if (!npc.characterDialogue.dialogues[i].alreadyShown)
                {
                    randomUntold.Add(npc.characterDialogue.dialogues[i]);
                }
            }
        }

        if (randomGossip.Count == 0)
        {
            return null;
        }

        if (randomUntold.Count > 0)
        {
            return randomUntold[Random.Range(0, randomUntold.Count)];
        }
        else
        {
            // Once every eligible gossip has been told, all gossip dialogues are marked untold
            // again, and the recursive call then picks from the full set. This always ends,
            // because the pool is known not to be empty. Calling this method, including from
            // populateOptions, can therefore reset alreadyShown flags.
            for (int i = 0; i < npc.characterDialogue.dialogues.Count; i++)
            {
                if (npc.characterDialogue.dialogues[i].type == CharacterDialogue.Dialogue.Type.gossip)
                {
                    npc.characterDialogue.dialogues[i].alreadyShown = false;
                }
            }
        }

        return getGossip();
    }

    public void gossip()
    {
        // getGossip returns null when no gossip is eligible. This is reached through the gossip
        // button, which populateOptions only adds when getGossip is not null.
        displayDialogue(getGossip().fullName);
    }

    /// <summary>
    /// Rebuilds the option rows 45 units apart, going down in z, in this order: special options,
    /// show item, trade, gossip, then exit. Each Button.function names the method the row calls.
    /// </summary>
    void populateOptions()
    {
        float current = 0;
        float space = 45;
        Helpers.DestroyChildren(options);

        // Special options are left out while the player_atDoctorHouse flag is true.
        if (!Core.flags.isFlagTrue("player_atDoctorHouse", 0))
        {
            for (int i = 0; i < npc.characterDialogue.specialOptions.Count; i++)
            {
                tk2dTextMesh option = Core.AddPrefab("UI/Dialogue/DialogueOption", new Vector3(0, 5, -current*space),
                    Quaternion.Euler(90, 0, 0), options.gameObject).GetComponent<tk2dTextMesh>();
                option.text = Language.Get(npc.characterDialogue.specialOptions[i].name, "Dialogue");
                // Each special button is named after the dialogue it plays.
                option.name = npc.characterDialogue.specialOptions[i].type;
                option.GetComponent<Button>().function = "doSpecialDialogueOption";
                current++;
            }
        }

        if (npc.canShowItem)
        {
            tk2dTextMesh showItem = Core.AddPrefab("UI/Dialogue/DialogueOption", new Vector3(0, 5, -current*space),
                Quaternion.Euler(90, 0, 0), options.gameObject).GetComponent<tk2dTextMesh>();
            showItem.text = Language.Get("showItem", "Dialogue");
            showItem.GetComponent<Button>().function = "enterItemsDialogue";
            current++;
        }
        if (npc.trader && npc.wantsToTrade)
        {
            tk2dTextMesh trade = Core.AddPrefab("UI/Dialogue/DialogueOption", new Vector3(0, 5, -current*space),
                Quaternion.Euler(90, 0, 0), options.gameObject).GetComponent<tk2dTextMesh>();
            trade.text = Language.Get("trade", "Dialogue");
            trade.GetComponent<Button>().function = "showTrading";
            current++;
        }
        if (getGossip() != null)
        {

            tk2dTextMesh gossip = Core.AddPrefab("UI/Dialogue/DialogueOption", new Vector3(0, 5, -current*space),
                Quaternion.Euler(90, 0, 0), options.gameObject).GetComponent<tk2dTextMesh>();
            gossip.text = Language.Get("gossip", "Dialogue");
            gossip.GetComponent<Button>().function = "gossip";
            current++;
        }
        tk2dTextMesh exit = Core.AddPrefab("UI/Dialogue/DialogueOption", new Vector3(0, 5, -current*space),
            Quaternion.Euler(90, 0, 0), options.gameObject).GetComponent<tk2dTextMesh>();
        exit.text = Language.Get("exitDialogue", "Dialogue");
        exit.GetComponent<Button>().function = "exitDialogue";

        current++;

        // Centres the list. Example: four rows give an offset of 4*45/2 = 90.
        PositionMe pM = options.GetComponent<PositionMe>();
        pM.offset = new Vector2(pM.offset.x, current*space/2);
    }

    /// <summary>
    /// An unknown name leaves currentDialogue null and changes no panels.
    /// </summary>
    public void displayDialogue(string dialogueName)
    {
        currentDialogue = getDialogue(dialogueName);
        if (currentDialogue != null)
        {
            displayingDialogue = true;
            showItems.gameObject.SetActive(false);
            options.gameObject.SetActive(false);
            dialogue.gameObject.SetActive(true);

            currentBoard = -1;
            displayNextBoard();
        }
    }

    /// <summary>
    /// Shows the next board, or ends the dialogue if there are no boards left.
    /// </summary>
    void displayNextBoard()
    {
        currentTextLine = 0;
        currentBoard++;
        boardFinished = false;
        timeStartedDisplayingBoard = Time.realtimeSinceStartup;
        if (currentDialogue.boards.Count > currentBoard)
        {
            float current = 0;
            Helpers.DestroyChildren(dialogue);
            // Elements of the board just destroyed leave the queue with it.
            currentBoardElements.Clear();
            CharacterDialogue.Dialogue.Board board = currentDialogue.boards[currentBoard];

            needsDecision = board.needsDecision;
            // Localisation key prefix made of where, the dialogue name and a 1-based board number.
            // Each element then adds its own 1-based index, so where "inn", dialogue "gossip_1",
            // board index 1 and element index 2 give "inn_gossip_1_2_3".
            string keyString = npc.characterDialogue.where + "_" + currentDialogue.fullName + "_" + (currentBoard + 1)+"_";

            for (int i = 0; i < board.elements.Count; i++)
            {
                CharacterDialogue.Dialogue.Board.Element element = board.elements[i];

                // Only the three text types create objects. Other element types are skipped, but
                // they still take up their index in the key.
                if (element.type == CharacterDialogue.Dialogue.Board.Element.Type.text ||
                    element.type == CharacterDialogue.Dialogue.Board.Element.Type.descText ||
                    element.type == CharacterDialogue.Dialogue.Board.Element.Type.locationText)
                {

                    WritingText text;
                    if (element.type == CharacterDialogue.Dialogue.Board.Element.Type.text || element.type == CharacterDialogue.Dialogue.Board.Element.Type.locationText)
                    {
                        text = Core.AddPrefab("UI/Dialogue/Text", new Vector3(0, 5, -current),
                            Quaternion.Euler(90, 0, 0), dialogue.gameObject).GetComponent<WritingText>();
                    }
                    else
                    {
                        text = Core.AddPrefab("UI/Dialogue/DescText", new Vector3(-50, 5, -current),
                            Quaternion.Euler(90, 0, 0), dialogue.gameObject).GetComponent<WritingText>();
                    }
					
                    text.textMesh.text = Language.Get(keyString + (i + 1),npc.characterDialogue.sheetName);

                    // Puts the localised name of the biome around the location in place of {1},
                    // using the key <biome>_od from the UI sheet, and puts dirs[1] in place of
                    // {0}. dirs comes from the biome's chunk centroid and the location. If the
                    // world generator or the location is missing, the text is blanked.
                    if (element.type == CharacterDialogue.Dialogue.Board.Element.Type.locationText)
                    {
                        Location foundLocation = null;
                        if (Core.WorldGenerator != null)
                        {
                            foundLocation = Core.WorldGenerator.getLocation(element.location);
                        }

                        if (foundLocation != null)
                        {
                            Biome biome = Biome.getBiomeAtPos(foundLocation.transform.position);
                            List<WorldChunk> biomeChunks = Core.WorldGenerator.getChunksOfBiome(biome.type);
                            Vector3 biomeCentroid = Helpers.getCentroid(biomeChunks);
                            string[] dirs = Core.WorldGenerator.getLocationDirectionTexts(biomeCentroid, foundLocation);
                            text.textMesh.text = text.textMesh.text.Replace("{1}", Language.Get(biome.type.ToString() + "_od", "UI")).Replace("{0}", dirs[1]); 
                        }
                        else
                        {
                            text.textMesh.text = "";
                        }
                    }

                    text.destWriteText = text.formattedText(text.textMesh.text);


                    // A writeSpeedModifier of 1 and a stayTimeOverride of 0 both mean the element
                    // keeps its defaults.
                    if (element.advancedOptions)
                    {
                        if (element.writeSpeedModifier != 1)
                        {
                            text.modifyWriteSpeed(element.writeSpeedModifier);
                        }
                        if (element.stayTimeOverride != 0)
                        {
                            text.dialogueCallbackInterval = element.stayTimeOverride;
                        }
                    }

                    // The full text is built once to measure its height. Each element moves the
                    // layout down by that height plus a 40 unit gap, and the mesh is then emptied
                    // so the text can write itself out from destWriteText.
                    text.textMesh.Commit();
                    text.textMesh.ForceBuild();
                    current += text.textMesh.GetEstimatedMeshBoundsForString(text.destWriteText).extents.y*2 + 40;
                    currentBoardElements.Add(text.transform);
                    text.textMesh.text = "";
                }
            }

            if (needsDecision)
            {
                // Decision buttons sit below the text, 30 units apart, and join the same queue, so
                // they write out after the text. Each one carries the name of the dialogue it
                // leads to.
                for (int i = 0; i < board.decisions.Count; i++)
                {
                    WritingText decision = Core.AddPrefab("UI/Dialogue/DecisionBtn",
                        new Vector3(0, 5, -current - (i*30)), Quaternion.Euler(90, 0, 0), dialogue.gameObject)
                        .GetComponent<WritingText>();
                    decision.textMesh.text = Language.Get(board.decisions[i].name, "Dialogue");

                    decision.destWriteText = decision.formattedText(decision.textMesh.text);

                    decision.textMesh.text = "";
                    decision.GetComponent<DialogueButton>().destDialogueName = board.decisions[i].targetDialogue;
                    currentBoardElements.Add(decision.transform);
                }
            }

            // startFirstElement stays true unless an outcome blacks the screen, swaps the portrait, switches the
            // dialogue or closes.
            // When false, the first element is not started here and another path must start it or
            // close the window.
            bool startFirstElement = true;
            if (board.hasOutcome)
            {
                // An outcome that closes the window ends the list, since close clears the dialogue.
                for (int i = 0; i < board.outcomes.Count && currentDialogue != null; i++)
                {
                    CharacterDialogue.Dialogue.Board.Outcome outcome = board.outcomes[i];
                    // This first group of outcomes only applies while the dialogue is still
                    // unshown, so replaying a dialogue does not give items or rewards twice. The
                    // later outcomes in this loop set alreadyShown, so an outcome from this group
                    // that comes after one of them in the list is skipped.
                    if (!currentDialogue.alreadyShown)
                    {
                        if (outcome.type == CharacterDialogue.Dialogue.Board.Outcome.Type.removeItem &&
                            outcome.Value != string.Empty)
                        {
                            InvItemClass invItem = Core.Inventory.getItemInPlayer(outcome.Value);
                            if (invItem != null)
                            {
                                invItem.removeAmount(outcome.amount);
                            }
                            else
                            {
                                Debug.Log("invItem " + outcome.Value + " not found when removing during dialogue!");
                            }
                        }

                        if (outcome.type == CharacterDialogue.Dialogue.Board.Outcome.Type.giveItem &&
                            outcome.Value != string.Empty)
                        {
                            Core.Inventory.addItemTypeToPlayer(outcome.Value, outcome.amount);
                            Core.UI.journal.showJournalInfoPopup("InvItem", outcome.Value);
                        }

                        // Blacks the screen and stops this window's clicks. hideJournalItem later
                        // reverses this and starts the first element.
                        if (outcome.type == CharacterDialogue.Dialogue.Board.Outcome.Type.giveJournalItem &&
                            outcome.Value != string.Empty)
                        {
                            Core.Inventory.addJournalItem(outcome.Value, true);
                            Core.UI.tweenBlackScreen(new Color(0, 0, 0, 1), 0.5f);
                            forbidInputs = true;
                            startFirstElement = false;
                        }
                        if (outcome.type == CharacterDialogue.Dialogue.Board.Outcome.Type.addJournalEntry &&
                            outcome.Value != string.Empty)
                        {
                            Core.Inventory.addJournalItem(outcome.Value, false);
                        }
                        if (outcome.type == CharacterDialogue.Dialogue.Board.Outcome.Type.markOnMap)
                        {
                            Core.Map.showElement(outcome.Value);
                        }
                        if (outcome.type == CharacterDialogue.Dialogue.Board.Outcome.Type.modifyReputation)
                        {
                            npc.reputation += outcome.amount;
                        }

                        if (outcome.type == CharacterDialogue.Dialogue.Board.Outcome.Type.addSpecialDialogueOption &&
                            outcome.Value != string.Empty)
                        {
                            npc.characterDialogue.specialOptions.Add(new CharacterDialogue.SpecialOption(outcome.Value,
                                outcome.Value2));
                        }

                        if (outcome.type == CharacterDialogue.Dialogue.Board.Outcome.Type.enableDialogue &&
                            outcome.Value != string.Empty)
                        {
                            CharacterDialogue.Dialogue targetDialogue = npc.characterDialogue.getDialogue(outcome.Value);
                            if (targetDialogue != null)
                            {
                                targetDialogue.disabled = !outcome.activeModifier;
                            }
                            else
                            {
                                Debug.LogError("Dialogue " + outcome.Value + " not found during disabling!");
                            }
                        }
                        if (outcome.type == CharacterDialogue.Dialogue.Board.Outcome.Type.fireWorldEvent &&
                            outcome.Value != string.Empty)
                        {
                            Core.events.fireWorldEvent(outcome.Value);
                        }
                        if (outcome.type == CharacterDialogue.Dialogue.Board.Outcome.Type.worldFlag &&
                            outcome.Value != string.Empty)
                        {
                            // Amount 0 sets a true or false flag from activeModifier; any other
                            // amount is added to the flag's number.
                            if (outcome.amount == 0)
                            {
                                Core.flags.setFlag(outcome.Value, outcome.activeModifier);
                            }
                            else
                            {
                                Core.flags.setFlag(outcome.Value, outcome.amount);
                            }
                        }

                        // After a 1 second fade and a 1.5 second wait, the portrait is swapped and
                        // displayNextBoard runs, so the board holding this outcome is replaced by
                        // the one that follows it. Global input comes back 1.1 seconds after that.
                        if (outcome.type == CharacterDialogue.Dialogue.Board.Outcome.Type.changePortrait)
                        {
                            Core.forbidInputs = true;
                            Core.UI.tweenBlackScreenTop(new Color(0, 0, 0, 1), 1);
                            Core.Controller.Invoke(() =>
                            {
                                npc.portraitType = outcome.portraitType;
                                setPortrait();
                                Core.UI.tweenBlackScreenTop(new Color(0, 0, 0, 0), 1);
                                displayNextBoard();
                                Core.Controller.Invoke(() => { Core.forbidInputs = false; }, 1.1f);
                            }, 1.5f);
                            startFirstElement = false;
                        }
                    }

                    // When a dream is already running, only alreadyShown is set and the board
                    // plays on as normal.
                    if (outcome.type == CharacterDialogue.Dialogue.Board.Outcome.Type.startDream &&
                        outcome.Value != string.Empty)
                    {
                        currentDialogue.alreadyShown = true;
                        if (!Core.dreams.dreaming)
                        {
                            Core.dreams.wantToDream = true;

                            Core.dreams.StartCoroutine(Core.dreams.prepareDream(outcome.Value, 0));
                            close();
                            startFirstElement = false;
                        }
                    }
                    // The dream ends 0.3 seconds later with outcome.Value as its result, while
                    // this board keeps displaying.
                    if (outcome.type == CharacterDialogue.Dialogue.Board.Outcome.Type.endDream)
                    {
                        currentDialogue.alreadyShown = true;
                        Core.Controller.Invoke(() =>
                        {
                            Core.dreams.outcome = outcome.Value;
                            Core.dreams.initiateEndDreaming();
                        }, 0.3f);
                    }

                    // With an empty Value, only alreadyShown is set and the board still plays.
                    if (outcome.type == CharacterDialogue.Dialogue.Board.Outcome.Type.transportToOutsideLoc)
                    {
                        currentDialogue.alreadyShown = true;
                        if (outcome.Value != string.Empty)
                        {
                            close();
                            Core.outsideLocations.prepareLocation(outcome.Value);
                            startFirstElement = false;
                        }
                    }
                    if (outcome.type == CharacterDialogue.Dialogue.Board.Outcome.Type.returnToWorld)
                    {
                        currentDialogue.alreadyShown = true;
                        close();
                        Core.outsideLocations.returnToWorld(true, true);
                        startFirstElement = false;
                    }

                    if (outcome.type == CharacterDialogue.Dialogue.Board.Outcome.Type.switchToDialogue)
                    {
                        currentDialogue.alreadyShown = true;
                        // Switching replaces currentDialogue and resets currentBoard mid-loop.
                        // Outcomes later in this list then refer to the new dialogue, whose first
                        // board has already started its elements.
                        displayDialogue(outcome.Value);
                        startFirstElement = false;

                    }
                    if (outcome.type == CharacterDialogue.Dialogue.Board.Outcome.Type.setDontWantToTalk)
                    {
                        currentDialogue.alreadyShown = true;
                        if (npc != null)
                        {
                            npc.wantsToTalk = false;
                        }
                        close();
                        startFirstElement = false;
                    }
                    if (outcome.type == CharacterDialogue.Dialogue.Board.Outcome.Type.exitDialogue)
                    {
                        currentDialogue.alreadyShown = true;
                        close();
                        startFirstElement = false;
                    }
                }
            }

            // Only the first element is started here. finishedElement starts each element after
            // it, and the dialogue panel is re-centred on the total height.
            if (startFirstElement)
            {
                // A board with no elements is never marked finished here, so the first click past
                // the 0.2 second guard fast-forwards it and a second click advances.
                if (currentBoardElements.Count > 0)
                {
                    WritingText firstElement = currentBoardElements[0].GetComponent<WritingText>();
                    if (firstElement != null)
                    {
                        firstElement.initialize();
                    }

                    PositionMe pM = dialogue.GetComponent<PositionMe>();
                    pM.offset = new Vector2(pM.offset.x, current/2);
                    pM.init();
                }
            }
        }

        else
        {
            // Past the last board. If the dialogue came from the item list, an unshown critical
            // dialogue takes over first, and otherwise the item list is rebuilt. In every other
            // case the main options return.
            currentDialogue.alreadyShown = true;
            if (currentMenu == CurrentMenu.showItems)
            {
                CharacterDialogue.Dialogue criticalCont = getCriticalContDialogue();
                if (criticalCont != null)
                {
                    displayDialogue(criticalCont.fullName);
                }
                else
                {
                    enterItemsDialogue();
                }
            }
            else
            {
                showMainOptions();
            }
        }
    }

    /// <summary>
    /// Returns the first dialogue in list order that is unshown, critical and has its requirements
    /// met. It checks neither the type nor the disabled flags.
    /// </summary>
    public CharacterDialogue.Dialogue getCriticalContDialogue()
    {
        for (int i = 0; i < npc.characterDialogue.dialogues.Count; i++)
        {
            CharacterDialogue.Dialogue dialogue = npc.characterDialogue.dialogues[i];
            if (dialogue.alreadyShown == false && dialogue.isCritical && dialogue.requirementsMet())
            {
                return dialogue;
            }
        }
        return null;
    }

    /// <summary>
    /// Counterpart to the giveJournalItem outcome: fades the screen back in, starts the board's
    /// first element and lets clicks through again.
    /// </summary>
    public void hideJournalItem()
    {
        Core.UI.tweenBlackScreen(new Color(0, 0, 0, 0), 0.5f);
        if (currentBoardElements.Count > 0)
        {
            WritingText firstElement = currentBoardElements[0].GetComponent<WritingText>();
            if (firstElement != null)
            {
                firstElement.initialize();
            }
        }
        forbidInputs = false;
    }

    /// <summary>
    /// Drops the finished front element and starts the next one. An empty queue marks the board
    /// finished, but a pending decision still blocks advancing by click.
    /// </summary>
    public void finishedElement()
    {
        currentBoardElements.RemoveAt(0);
        if (currentBoardElements.Count > 0)
        {
            WritingText firstElement = currentBoardElements[0].GetComponent<WritingText>();
            if (firstElement != null)
            {
                firstElement.initialize();
            }
        }
        else
        {
            boardFinished = true;
        }
    }

    /// <summary>
    /// Linear search by fullName. Returns the first match, or null.
    /// </summary>
    CharacterDialogue.Dialogue getDialogue(string dialogueName)
    {
        for (int i = 0; i < npc.characterDialogue.dialogues.Count; i++)
        {
            CharacterDialogue.Dialogue dialogue = npc.characterDialogue.dialogues[i];
            if (dialogue.fullName == dialogueName)
            {
                return dialogue;
            }
        }
        return null;
    }

    /// <summary>
    /// Lists item dialogues for items the player carries, or has in the journal items or notes.
    /// Items already shown are greyed out.
    /// </summary>
    void populateShowItems()
    {
        // Rows are 60 units apart. Dialogues for items the player neither carries nor has in the
        // journal get no row.
        float current = 0;
        float space = 60;
        Helpers.DestroyChildren(showItems);
        for (int i = 0; i < npc.characterDialogue.dialogues.Count; i++)
        {
            CharacterDialogue.Dialogue dialogue = npc.characterDialogue.dialogues[i];
            if (dialogue.type == CharacterDialogue.Dialogue.Type.item && dialogue.requirementsMet() && !dialogue.disabled && !dialogue.disabledInEditor)
            {
                string iconString = string.Empty;
                // A carried item takes its icon from its base class. Failing that, the item
                // database supplies the icon for a journal entry.
                InvItemClass currentItem =  Core.Inventory.getItemInPlayer(dialogue.itemType);
                if (currentItem != null)
                {
                    iconString = currentItem.baseClass.iconType;
                }
                InvItem journalItem = null;

                if (currentItem == null)
                {
                    if (Core.UI.journal.itemsDict.ContainsKey(dialogue.itemType)  || Core.UI.journal.notesDict.ContainsKey(dialogue.itemType))
                    {
                        journalItem = Core.itemDB.getItem(dialogue.itemType, false);
                        iconString = journalItem.iconType;
                    }
                }

                if (journalItem != null || currentItem != null)
                {
                    // Each icon sits 30 units left of and 8 units below its row's text button.
                    Vector3 destPos = new Vector3(0, 5, -current * space);
                    tk2dBaseSprite itemIcon = Core.AddPrefab("UI/Dialogue/DialogueItemIcon",
                        destPos - new Vector3(30, 0, 8),
                        Quaternion.Euler(90, 0, 0), showItems.gameObject).GetComponent<tk2dBaseSprite>();
                    if (journalItem != null || currentItem != null)
                    {
                        itemIcon.SetSprite(iconString);
                    }
                    else
                    {
                        itemIcon.SetSprite(dialogue.itemType);
                    }

                    tk2dTextMesh itemOption = Core.AddPrefab("UI/Dialogue/ShowItemBtn", destPos,
                        Quaternion.Euler(90, 0, 0), showItems.gameObject).GetComponent<tk2dTextMesh>();
                    itemOption.text = Language.Get(dialogue.itemType + "_name", "Items");
                    if (dialogue.alreadyShown)
                    {
                        itemOption.color = new Color(0.3f, 0.3f, 0.3f);
                        itemIcon.color = new Color(0.8f, 0.8f, 0.8f);
                    }
                    // The row's button plays this item dialogue.
                    itemOption.GetComponent<DialogueButton>().destDialogueName = dialogue.fullName;
                    current++;
                }
            }
        }
        tk2dTextMesh exit = Core.AddPrefab("UI/Dialogue/DialogueOption", new Vector3(0, 5, -current*space),
            Quaternion.Euler(90, 0, 0), showItems.gameObject).GetComponent<tk2dTextMesh>();
        exit.text = Language.Get("ExitItemsDialogue", "UI");
        exit.GetComponent<Button>().function = "exitItemsDialogue";
        current++;
        // Centres the list the same way as populateOptions, for example three rows give 3*60/2 =
        // 90.
        PositionMe pM = showItems.GetComponent<PositionMe>();
        pM.offset = new Vector2(pM.offset.x, current*space/2);
    }

    /// <summary>
    /// Plays the special dialogue named by type and hides the option list.
    /// </summary>
    public void doSpecialDialogueOption(string type)
    {
        displayDialogue(type);
        options.gameObject.SetActive(false);
    }

    /// <summary>
    /// Setting currentMenu to showItems makes a finished item dialogue come back to this list, and
    /// makes Esc call exitItemsDialogue.
    /// </summary>
    public void enterItemsDialogue()
    {
        displayingDialogue = false;
        dialogue.gameObject.SetActive(false);
        showItems.gameObject.SetActive(true);
        options.gameObject.SetActive(false);
        populateShowItems();
        currentMenu = CurrentMenu.showItems;
    }
    /// <summary>
    /// Shows the option rows left from the last populateOptions call again without rebuilding them.
    /// </summary>
    public void exitItemsDialogue()
    {
        showItems.gameObject.SetActive(false);
        options.gameObject.SetActive(true);
        currentMenu = CurrentMenu.main;
    }

    public void nextText()
    {
    }
}
