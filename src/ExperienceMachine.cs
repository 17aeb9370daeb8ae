using UnityEngine;

/// <summary>
/// Marks the object where the player turns items into experience; activating it opens the leveling
/// menu.
/// </summary>
public class ExperienceMachine : MonoBehaviour
{
}
