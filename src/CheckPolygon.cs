using UnityEngine;

/// <summary>
/// Only holds a point and a transform in the inspector.
/// </summary>
public class CheckPolygon : MonoBehaviour
{
    public Vector3 toCheck;
    public Transform trans;
	// Use this for initialization
	void Start ()
    {
	    
	}

    // Update is called once per frame
    void Update ()
    {
        
    }
}
