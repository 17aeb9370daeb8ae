/*
 * Holds one construction menu entry: its title, the item costs it shows, and its index in the
 * menu. It is filled either from a fixed barricade type string or from a Constructible option.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConstructionIcon : MonoBehaviour
{
    public List<ConstructionRequirement> requirements = new List<ConstructionRequirement>();

    public string type;
    public string title;

    /// <summary>
    /// Set by ConstructionMenu.positionIcons to this icon's place in the row, and later read by
    /// Constructible.getSelectedOption.
    /// </summary>
    public int id;

    public void initialize(string Type)
    {
        type = Type;

        // Each call appends to requirements. A type other than wood, door or dismantle leaves the
        // title and the costs unset.
        if (type == "wood")
        {
            title = Language.Get("window_barricade_wooden_planks", "UI");
            ConstructionRequirement req1 = new ConstructionRequirement(3, "wood");    // inventory item requirement name, amount
            requirements.Add(req1);
            ConstructionRequirement req2 = new ConstructionRequirement(7, "nail");
            requirements.Add(req2);
        }
        if (type == "door")
        {
            title = Language.Get("door_barricade_wooden_planks", "UI");
            ConstructionRequirement req1 = new ConstructionRequirement(5, "wood");    // inventory item requirement name, amount
            requirements.Add(req1);
            ConstructionRequirement req2 = new ConstructionRequirement(9, "nail");
            requirements.Add(req2);
        }

        // Dismantle adds no requirements, so requirementsMet returns true for it.
        if (type == "dismantle")
        {
            title = Language.Get("Dismantle", "UI");
        }

    }

    public void initialize(Constructible.Option option)
    {
        // An option named Fence, for example, looks up the key Construction_Fence_name.
        title = Language.Get("Construction_" + option.name + "_name", "UI");

        // Entries without an invItem are skipped. The item type is read from the InvItem component
        // on that GameObject.
        for(int i = 0; i < option.requirements.Count; i++)
        {
            if (option.requirements[i].invItem != null)
            {
                InvItem invItem = (option.requirements[i].invItem as GameObject).GetComponent<InvItem>();
                ConstructionRequirement req = new ConstructionRequirement(option.requirements[i].amount, invItem.type);
                requirements.Add(req);
            }
        }
    }
}
