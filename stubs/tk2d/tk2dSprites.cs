// Stand-in for the 2D Toolkit plug-in's sprites, sprite collections and text meshes: they hold sprite, collection,
// colour, scale, clip rect and text; nothing is drawn. A sprite name missing from a collection gets a blank definition.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class tk2dSpriteDefinition
{
	public string name;
	public Vector2 size;
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
	public List<tk2dSpriteDefinition> spriteDefinitions = new List<tk2dSpriteDefinition>();
	public bool dynamicUnload;
	public Material[] materialInsts;

	public int GetSpriteIdByName(string name)
	{
		return spriteDefinitions.FindIndex(d => d.name == name);
	}

	internal int idFor(string name)
	{
		int id = GetSpriteIdByName(name);
		if (id >= 0) return id;
		spriteDefinitions.Add(new tk2dSpriteDefinition { name = name });
		return spriteDefinitions.Count - 1;
	}

	// Textures are placeholders; there is nothing to free.
	public void UnloadTextures() { }
}

public class tk2dBaseSprite : MonoBehaviour
{
	public tk2dSpriteCollectionData Collection;
	public int spriteId;
	public Color color = Color.white;
	public Vector3 scale = Vector3.one;

	public tk2dSpriteDefinition CurrentSprite
	{
		get { return Collection != null && spriteId >= 0 && spriteId < Collection.spriteDefinitions.Count ? Collection.spriteDefinitions[spriteId] : null; }
	}

	public bool SetSprite(string spriteName)
	{
		return SetSprite(Collection, spriteName);
	}

	public bool SetSprite(tk2dSpriteCollectionData collection, string spriteName)
	{
		if (collection == null) return false;
		SetSprite(collection, collection.idFor(spriteName));
		return true;
	}

	internal void SetSprite(tk2dSpriteCollectionData collection, int id)
	{
		Collection = collection;
		spriteId = id;
	}

	// Local bounds of the sprite: its definition's size times its scale, centred.
	public Bounds GetBounds()
	{
		Vector2 s = CurrentSprite != null ? CurrentSprite.size : Vector2.zero;
		return new Bounds(Vector3.zero, new Vector3(s.x * scale.x, s.y * scale.y, 0f));
	}

	// No mesh to rebuild.
	public void Build() { }
	public void ForceBuild() { }
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dClippedSprite : tk2dBaseSprite
{
	public Vector2 _clipBottomLeft = Vector2.zero;
	public Vector2 clipTopRight = Vector2.one;
}

public class tk2dFont : MonoBehaviour { }

public class tk2dTextMesh : MonoBehaviour
{
	public string text = "";
	public Color color = Color.white;
	public int wordWrapWidth;

	// No mesh to rebuild.
	public void Commit() { }
	public void ForceBuild() { }

	// Estimate with one unit per glyph and per line, wrapping lines longer than wordWrapWidth glyphs.
	public Bounds GetEstimatedMeshBoundsForString(string str)
	{
		int lines = 0, widest = 0;
		foreach (string line in str.Split('\n'))
		{
			int len = line.Length;
			int wraps = wordWrapWidth > 0 && len > wordWrapWidth ? (len + wordWrapWidth - 1) / wordWrapWidth : 1;
			lines += wraps;
			widest = Math.Max(widest, wordWrapWidth > 0 ? Math.Min(len, wordWrapWidth) : len);
		}
		return new Bounds(new Vector3(widest / 2f, -lines / 2f, 0f), new Vector3(widest, lines, 0f));
	}
}
