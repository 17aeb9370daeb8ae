/*
 * Holds a difficulty level, whether it is active, and permitted items.
 */
using System.Collections.Generic;
using UnityEngine;

public class DifficultyPreset : MonoBehaviour
{
    public bool active;
    public int difficulty;
    public List<PermittedItem> permittedItems;
}
