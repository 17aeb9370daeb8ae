using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Gives its sprite one of the listed sprite names at random.
/// </summary>
public class SpriteRandomizer : MonoBehaviour
{
	public List<string> sprites = new List<string>();

	public void init()
	{
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if (sprite != null && sprites.Count > 0)
			sprite.SetSprite(sprites[Random.Range(0, sprites.Count)]);
	}
}
