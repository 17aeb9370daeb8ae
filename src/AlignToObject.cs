/*
 * Makes this object follow another transform at a fixed offset every frame, and removes the
 * component when pooled or despawned.
 */
using UnityEngine;

public class AlignToObject : MonoBehaviour {
	
	public Transform transformToAlign;
	private Transform _transform;
	public Vector3 offset;

  void Awake() {
    _transform = transform;
  }

	// Use this for initialization
	void Start () {
    // A zero offset counts as unset, so the starting separation is captured.
    if(offset == Vector3.zero) offset = transformToAlign.position - _transform.position;
	}
	
	// Update is called once per frame
	void Update () {
		
		_transform.position = transformToAlign.position + offset;
	
	}

  private void OnPoolableObjectDeactivated () {
    Destroy(this);
  }

  private void OnDespawned () {
    Destroy(this);
  }
  
}
