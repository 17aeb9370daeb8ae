using UnityEngine;

/// <summary>
/// Marks an object whose activation skips time through Controller.useTimeSkip.
/// </summary>
public class TimeSkip : MonoBehaviour
{
}
