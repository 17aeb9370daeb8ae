using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// A world object with construction options; the option index comes from the id of the menu icon
/// that was chosen (the menu's copy in currentConstruction).
/// </summary>
public class Constructible : MonoBehaviour
{
    [Serializable]
    public class Option
    {
        public string name;
        public float constructTime;
        public List<ConstructionRequirement> requirements;
        public GameEvents gameEvent;
        public string buildCompleteSound;
    }
    public int chosenOption;
    public List<Option> options = new List<Option>();

    public void construct()
    {
        Option option = getSelectedOption();

        if(option != null)
        {
            // Takes the cost from the chosen icon's requirements, not from option.requirements,
            // so both must describe the same items.
            for(int i = 0; i < Core.ConstructionMenu.currentConstruction.requirements.Count; i++)
                Core.Inventory.removeItemAmountFromPlayer(Core.ConstructionMenu.currentConstruction.requirements[i].type, Core.ConstructionMenu.currentConstruction.requirements[i].amount);
            if(!string.IsNullOrEmpty(option.buildCompleteSound))
                AudioController.Play(option.buildCompleteSound);
            if(option.gameEvent != null)
                option.gameEvent.fire();
            Feeder _feeder = GetComponent<Feeder>();
            if(_feeder != null) _feeder.enable();
            // Removes only this component, so the object stays in the world while its options are
            // no longer offered.
            Destroy(this);
        }
    }

    public Option getSelectedOption()
    {
        // Icon ids are their position in the menu, so this works only while custom icons come
        // first and in option order.
        return options[Core.ConstructionMenu.currentConstruction.id];
    }


}
