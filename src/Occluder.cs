using UnityEngine;

/// <summary>
/// Marks a collider that covers the menu: while the mouse is over it, occludable buttons beneath
/// do not react.
/// </summary>
public class Occluder : MonoBehaviour
{
}
