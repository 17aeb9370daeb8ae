using UnityEngine;

/// <summary>
/// Marks a trigger collider that still blocks placing an item on it.
/// </summary>
public class TriggerBlocker : MonoBehaviour
{
}
