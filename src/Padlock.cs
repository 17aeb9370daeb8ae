/*
 * Models a combination lock whose wheel interface is spawned on demand. When not loading a save,
 * it can build its target combination at start by joining shared random numbers looked up by id.
 * activate spawns the wheel prefab, seeds each wheel from currentCombination and keeps the wheels.
 * checkCombination reads the wheels back and either unlocks or shows a failure message, closes the
 * interface and resets to zeros. SaveState copies both combination strings to and from the
 * component.
 */
using UnityEngine;
using System.Collections.Generic;

public class Padlock : MonoBehaviour {

    public string combination;
    public bool randomCombination;
    public List<string> combinationNumberIds;
    /// <summary>
    /// activate reads one character per wheel, so this needs at least as many digits as the prefab
    /// has wheels.
    /// </summary>
    public string currentCombination = "0000";
    private List<PadlockNumber> numbers = new List<PadlockNumber>();

    public class SaveState {
        public string combination;
        public string currentCombination;

        public SaveState() {
        }

        public SaveState(Padlock _padlock) {
            combination = _padlock.combination;
            currentCombination = _padlock.currentCombination;
        }

        public void loadValues(Padlock _padlock) {
            _padlock.combination = combination;
            _padlock.currentCombination = currentCombination;
        }
    }

    // Use this for initialization
    void Start () {
        // When loading a saved game, this keeps the combination restored through SaveState from
        // being replaced by a newly generated one.
        if(Core.loadingGame) {
            return;
        }

        if(randomCombination) {
            combination = string.Empty;
            for(int i = 0; i < combinationNumberIds.Count; i++) {

                // Unknown ids are logged and skipped, so the combination comes out shorter: three
                // ids found out of four give three digits, which never equal a four-wheel readout.
                if(Core.randomNumberGenerator.numbersDict.ContainsKey(combinationNumberIds[i])) {
                    combination += Core.randomNumberGenerator.numbersDict[combinationNumberIds[i]].number;
                }
                else {
                    Debug.Log("Nie znalazłem id kombinacji dla padlocka " + combinationNumberIds[i]);
                }
            }
        }
    }

    public void activate() {
        Core.UI.closeCurrentMenuBtn.SetActive(true);
        Core.Player.performingAction = true;
        Core.UI.padlock = Core.AddPrefab("UI/Padlock", Vector3.zero, Quaternion.identity, Core.UI.gameObject,false);
        PadlockNumber[] wheels = Core.UI.padlock.GetComponentsInChildren<PadlockNumber>();
        for(int i = 0; i < wheels.Length; i++) {
            numbers.Add(wheels[i]);
            // A non-digit character makes Convert.ToInt32 throw.
            wheels[i].number = System.Convert.ToInt32(currentCombination.Substring(i,1));
            wheels[i].sprite.SetSprite("padlock_" + currentCombination.Substring(i, 1));
        }
    }

    public void deactivate() {
        Core.UI.closeCurrentMenuBtn.SetActive(false);
        numbers.Clear();

        AudioController.Play("padlock_open");
        Destroy(Core.UI.padlock);

        Core.Player.itemInteractingWith = null;
        Core.Player.performingAction = false;
        Core.sendTriggerInfo(gameObject, EventTrigger.Type.onActivate, false);
    }


    public void checkCombination() {
        // The readout is rebuilt in wheel order, so wheels showing 1, 0, 4, 2 give "1042". numbers
        // is only filled between activate and deactivate.
        currentCombination = string.Empty;
        for(int i = 0; i < numbers.Count; i++) {
            currentCombination += numbers[i].number;
        }
        if(combination == currentCombination) {
            unlock();
        }
        else {
            Core.Player.displayMessage(Language.Get("Playermsg_padlockFail","UI"));
            deactivate();
            // The reset comes after deactivate so the next activate shows all zeros.
            currentCombination = "0000";
        }
    }

    public void unlock() {
        Core.Player.displayMessage(Language.Get("Playermsg_padlockSuccess", "UI"));
        Core.sendTriggerInfo(gameObject, EventTrigger.Type.onTryToOpenLocked, false);
        deactivate();
        // Only this component is removed, so the lock cannot be opened a second time.
        Destroy(this);
    }
}
