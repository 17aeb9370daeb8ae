using UnityEngine;

/// <summary>
/// A creature made of shadow. Light kills it (LightMesh sets dead), and it is then removed.
/// </summary>
public class ShadowCreature : MonoBehaviour
{
	public bool dead;

	void Update()
	{
		if (dead)
		{
			Destroy(gameObject);
		}
	}
}
