/*
 * Shows a tile for every available player skill with its cost, and lets the player toggle the ones
 * not yet chosen. On closing, the player's skill list is rebuilt from the already chosen skills
 * plus the newly selected ones. The menu starts hidden, and open rebuilds its tiles from scratch
 * each time it is shown.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkillPointsMenu : MonoBehaviour {
    public int skillPoints;
    public tk2dTextMesh skillPointsText;
    public int permanentSlots;
    public bool opened;
    public List<GameObject> objects;
    public List<UISkill> UISkills;

    /// <summary>
    /// The setter also refreshes the label as the localized "SkillPoints" text followed by ": " and
    /// the value.
    /// </summary>
    public int SkillPoints{
        get
        {
            return skillPoints;
        }
        set
        {
            skillPoints = value;
            skillPointsText.text = Language.Get("SkillPoints", "UI") + ": " + value.ToString();
        }
    }

    void Start() {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Tiles destroyed elsewhere read as null, so they are skipped before the list is emptied.
    /// </summary>
    void clearObjects() {
        for (int i = 0; i < objects.Count; i++) {
            if (objects[i] != null)
                Destroy(objects[i]);
        }
        objects.Clear();
    }

    public void addPoint() {
        SkillPoints++;
    }

    /// <summary>
    /// Deactivates and drops the active skills and clears every chosen flag, so all skills can be
    /// picked again.
    /// </summary>
    public void onPlayerDeath() {
        Core.Player.skills.deactivateSkills();
        Core.Player.skills.skills.Clear();
        for (int i = 0; i < Core.Player.skills.availableSkills.Count; i++)
        {
            PlayerSkill skill = Core.Player.skills.availableSkills[i];
            skill.chosen = false;
        }
    }

    public void open() {
        opened = true;
		// Any open item inventory is closed first, so it stays out of the way of this menu.
		if (Core.Player.openedItemInventory != null)
			Core.Player.closeInventory ();
        Core.pause(false);
        clearObjects();
        UISkills.Clear();
        // Assigning the field back through the property runs the setter, which redraws the label.
        SkillPoints = skillPoints;
        for (int i = 0; i < Core.Player.skills.availableSkills.Count; i++) {
            PlayerSkill skill = Core.Player.skills.availableSkills[i];
            // Tiles sit 150 units apart starting at x 80: the third skill, at i = 2, lands at x
            // 380.
            Transform skillUI = Core.AddPrefab("UI/SkillSlotsMenu/Skill", new Vector3(i * 150 + 80, 0, -100), Quaternion.Euler(90, 0, 0), gameObject, false).transform;
            skillUI.GetComponent<tk2dBaseSprite>().SetSprite("skill_" + Core.Player.skills.availableSkills[i].name);
            skillUI.Find("Name").GetComponent<tk2dTextMesh>().text = Core.Player.skills.availableSkills[i].name;
            skillUI.Find("Number").GetComponent<tk2dTextMesh>().text = skill.pointCost.ToString();
            UISkill uiSkill = skillUI.GetComponent<UISkill>();
            if (skill.chosen)
            {
                // Chosen skills are dimmed to alpha 0.3.
                uiSkill.sprite.color = new Color(1, 1, 1, 0.3f);
            }
            if (skill.pointCost<0) {
                // A negative cost tints the tile red but keeps the current alpha, so a chosen
                // skill stays dimmed.
                uiSkill.sprite.color = new Color(1, 0.4f, 0.4f, uiSkill.sprite.color.a);
            }
            uiSkill.skill = skill;
            UISkills.Add(uiSkill);
            objects.Add(skillUI.gameObject);
        }
        gameObject.SetActive(true);
    }

    public void close() {
		Core.InputScript.didInstantAction = true;
        opened = false;

        List<PlayerSkill> skills = new List<PlayerSkill>();
        for (int i = 0; i < UISkills.Count; i++)
        {
            UISkill s = UISkills[i];
            if (s.selected)
            {
                // Only newly selected skills are initialized. Chosen ones are carried over as they
                // are.
                s.skill.initialize(true);
            }
            if (s.selected || s.skill.chosen)
            {
                skills.Add(s.skill);
            }

        }
        // Replaces the player's list outright, so any skill that is neither selected nor chosen is
        // dropped.
        Core.Player.skills.skills = skills;
        Core.unpause();
        gameObject.SetActive(false);
        Core.UI.tweenBlackScreen(new Color(0, 0, 0, 0), 2);
        Core.forbidInputsFor(0.5f);
    }

    void Update() {
        RaycastHit hit;
        // GetMouseButtonDown fires once per press, so a click toggles a tile only once. The ray
        // reaches at most 2000 units from the UI camera.
        if (Physics.Raycast(Core.CamUI.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition), out hit, 2000) && Input.GetMouseButtonDown(0)) {
            if (hit.collider.name == "Skill")
            {
                UISkill uiSkill = hit.collider.GetComponent<UISkill>();
                // Already chosen skills are locked and ignore clicks.
                if (!uiSkill.skill.chosen) {
                    if (uiSkill.selected)
                        uiSkill.deselectMe();
                    else
                    {
                        uiSkill.selectMe();
                    }
                }
            }
            if (hit.collider.name == "CloseBtn")
            {
                close();
            }
        }
    }
}
