using UnityEngine;

/// <summary>
/// One skill tile of the skills screens. Selecting it tints the tile green; deselecting gives
/// back the colour it had.
/// </summary>
public class UISkill : MonoBehaviour
{
	public PlayerSkill skill;
	public tk2dSprite sprite;
	public bool selected;
	public bool inSlot;

	Color baseColor;

	void Awake()
	{
		sprite = GetComponent<tk2dSprite>();
	}

	public void selectMe()
	{
		selected = true;
		baseColor = sprite.color;
		sprite.color = new Color(0.5f, 1f, 0.5f, baseColor.a);
	}

	public void deselectMe()
	{
		selected = false;
		sprite.color = baseColor;
	}
}
