using UnityEngine;

/// <summary>
/// The clickable tile of one SkillSlotsMenu slot.
/// </summary>
public class UISkillSlot : MonoBehaviour
{
	public SkillSlotsMenu.Slot slot;
}
