using UnityEngine;

/// <summary>
/// Empty component; it does nothing at runtime beyond marking the object it sits on.
/// </summary>
public class BunkerEntrance : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
}
