/*
 * Holds an experience amount; at start, initializes any MapElement on this object.
 */
using UnityEngine;

public class DeathDrop : MonoBehaviour
{
    public int expAmount;

    private void Start()
    {
        MapElement me = GetComponent<MapElement>();
        if (me != null)
            me.initialize();
    }
}
