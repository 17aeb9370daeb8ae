using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Skills screen, opened from the levelling menu when a skill point is gained. It shows the
/// unchosen skills of the open tiers up to the player's level; the player selects tiles and
/// confirms, and each selected skill is chosen for one point.
/// </summary>
public class SkillsMenu : MonoBehaviour
{
	public bool opened;
	public GameObject thisUI;
	public SkillTiers skillTiers;
	public List<PlayerSkill> chosenSkills = new List<PlayerSkill>();
	public List<PlayerSkill> randomSkills = new List<PlayerSkill>();
	public UISkill selectedIcon;

	List<UISkill> icons = new List<UISkill>();

	/// <summary>
	/// Shows the screen while the player has skill points, otherwise hides it. One row per tier,
	/// 150 apart; a locked tier (two skills chosen) is left out.
	/// </summary>
	public void showHideTiers()
	{
		clearIcons();
		opened = Core.Player.skills.SkillPoints > 0;
		thisUI.SetActive(opened);
		if (!opened)
			return;

		randomSkills.Clear();
		List<SkillTiers.Tier> tiers = skillTiers.getTiers(Core.Player.currentLevel);
		for (int row = 0; row < tiers.Count; row++)
		{
			if (tiers[row].locked)
				continue;
			for (int i = 0; i < tiers[row].skills.Count; i++)
			{
				PlayerSkill skill = tiers[row].skills[i];
				if (skill.chosen)
					continue;
				randomSkills.Add(skill);
				GameObject tile = Core.AddPrefab("UI/SkillSlotsMenu/Skill", new Vector3(i * 150 + 80, 0, -100 - row * 150), Quaternion.Euler(90, 0, 0), thisUI, false);
				tile.GetComponent<tk2dBaseSprite>().SetSprite("skill_" + skill.name);
				tile.transform.Find("Name").GetComponent<tk2dTextMesh>().text = Language.Get(skill.name + "_name", "Skills");
				UISkill uiSkill = tile.GetComponent<UISkill>();
				uiSkill.skill = skill;
				icons.Add(uiSkill);
			}
		}
	}

	void clearIcons()
	{
		for (int i = 0; i < icons.Count; i++)
			Destroy(icons[i].gameObject);
		icons.Clear();
		selectedIcon = null;
	}

	int selectedCount()
	{
		return icons.FindAll(icon => icon.selected).Count;
	}

	public bool canConfirmSkills()
	{
		return selectedCount() <= Core.Player.skills.SkillPoints;
	}

	public void displayConfirmError()
	{
		if (!canConfirmSkills())
			Core.Player.displayMessage(Language.Get("Playermsg_notEnoughSkillPoints", "UI"));
	}

	/// <summary>
	/// Unspent points are kept for the next time the screen opens. The dose is taken, so the
	/// player reaches the next level and the gauge starts over (it may grant the next point).
	/// </summary>
	public void confirmSkills()
	{
		for (int i = 0; i < icons.Count; i++)
		{
			if (icons[i].selected)
				icons[i].skill.choose();
		}
		clearIcons();
		Core.inventoryController.itemPopup.hide();
		opened = false;
		thisUI.SetActive(false);
		Core.Player.currentLevel++;
		Core.UI.LevelingMenu.Dose.text = Language.Get("Dose", "UI") + ": " + (Core.Player.currentLevel + 1);
		Core.UI.LevelingMenu.resetLiquid();
	}

	/// <summary>
	/// The hovered tile becomes selectedIcon and shows its popup; a click toggles its selection.
	/// </summary>
	void Update()
	{
		if (!opened)
			return;
		RaycastHit hit;
		UISkill hovered = null;
		if (Physics.Raycast(Core.CamUI.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition), out hit, 2000) && hit.collider.name == "Skill")
			hovered = hit.collider.GetComponent<UISkill>();
		if (hovered != selectedIcon)
		{
			selectedIcon = hovered;
			if (hovered != null)
				Core.inventoryController.itemPopup.show(hovered);
			else
				Core.inventoryController.itemPopup.hide();
		}
		if (hovered != null && Input.GetMouseButtonDown(0))
		{
			if (hovered.selected)
				hovered.deselectMe();
			else
				hovered.selectMe();
		}
	}
}
