/*
 * Lets the player place available skills into a row of slots. open lays out one tile per available
 * skill and one per slot, greying out skills that already sit in a slot. While the mouse is held,
 * Update puts a clicked skill into the first empty slot or empties a clicked slot. Each Slot holds
 * its skill, the source tile and a copy tile placed over the slot. permanentSlots sets how many
 * empty slots onPlayerDeath rebuilds.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SkillSlotsMenu : MonoBehaviour
{
    public int skillPoints;
    public int permanentSlots;
    public bool opened;
    public List<Slot> slots;
    public List<GameObject> objects;
    /// <summary>
    /// Holds the copy tiles of locked slots. These copies survive reopening and are destroyed only
    /// on death.
    /// </summary>
    public List<UISkill> lockedSkills;

    void Start()
    {
        gameObject.SetActive(false);
    }

    void clearObjects()
    {
        for (int i = 0; i < objects.Count; i++)
		{
            if (objects[i] != null)
                Destroy(objects[i]);
		}
        objects.Clear();
    }

    /// <summary>
    /// Drops every slot, locked ones included, and destroys their copy tiles. It then creates
    /// permanentSlots empty slots: with 3 permanent slots, the player starts over with 3 empty
    /// slots.
    /// </summary>
    public void onPlayerDeath() {
        slots.Clear();
        Core.Player.skills.deactivateSkills();
        Core.Player.skills.skills.Clear();
        for(int i=0;i<lockedSkills.Count;i++)
        {
            if (lockedSkills[i] != null) {
                Destroy(lockedSkills[i].gameObject);
            }
        }
        lockedSkills.Clear();
        for (int i = 0; i < permanentSlots; i++) {
            addSlot();
        }
    }

    public void addSlot() {
        slots.Add(new Slot());
    }

    /// <summary>
    /// Only raises the count. The extra slot appears at the next death reset, while addSlot adds
    /// one right away.
    /// </summary>
    public void addPermanentSlot() {
        permanentSlots++;
    }

    public void open() {
        opened = true;
        Core.pause(false);
        // Copy tiles made by Slot.addSkill are not stored in objects, so they survive this
        // clearing.
        clearObjects();
        for (int i = 0; i < Core.Player.skills.availableSkills.Count; i++)
        {

            // Skill tiles sit 120 units apart starting at x 60.
            Transform skillUI = Core.AddPrefab("UI/SkillSlotsMenu/Skill", new Vector3(i * 120 + 60, 0, -100), Quaternion.Euler(90, 0, 0), gameObject, false).transform;
            skillUI.Find("Name").GetComponent<tk2dTextMesh>().text = Core.Player.skills.availableSkills[i].name;
            UISkill uiSkill = skillUI.GetComponent<UISkill>();
            uiSkill.skill = Core.Player.skills.availableSkills[i];
            objects.Add(skillUI.gameObject);
            
            // Slots are matched by skill name. A match rebinds the slot's uiSkill to the new tile,
            // since the previous tiles were just destroyed.
            for (int j = 0; j < slots.Count; j++) {
                if (slots[j].skill != null)
                {
                    if (slots[j].skill.name == uiSkill.skill.name) {
                        uiSkill.inSlot = true;
                        slots[j].uiSkill = uiSkill;
                    }
                }
            }
            if (uiSkill.inSlot)
            {
                skillUI.GetComponent<tk2dSprite>().color = new Color(0.3f, 0.3f, 0.3f, 1);
            }
        }
        for (int i = 0; i < slots.Count; i++) {
            // Slot tiles sit 140 units apart starting at x 60, so the second slot lands at x 200.
            Transform slotUI = Core.AddPrefab("UI/SkillSlotsMenu/Slot", new Vector3(i * 140+60, 0, -Screen.height+200), Quaternion.Euler(90, 0, 0), gameObject, false).transform;
            objects.Add(slotUI.gameObject);
            // Slot.addSkill places its copy tile relative to thisUI, so it must be set before any
            // skill is added.
            slots[i].thisUI = slotUI;
            slotUI.GetComponent<UISkillSlot>().slot = slots[i];
        }
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Every filled slot becomes locked, so removeSkill leaves it alone afterwards, and its copy tile
    /// is kept until death. Its skills are initialized and become the player's skill list.
    /// </summary>
    public void close() {
        opened = false;
        Core.Player.skills.deactivateSkills();
        List<PlayerSkill> skills = new List<PlayerSkill>();
        for (int i = 0; i < slots.Count; i++) {
            if (slots[i].skill != null) {
                if (!slots[i].locked)
                    lockedSkills.Add(slots[i].skillUI.GetComponent<UISkill>());
                slots[i].locked = true;
                slots[i].uiSkill.GetComponent<tk2dSprite>().color = new Color(0.3f, 0.3f, 0.3f, 1);
                skills.Add(slots[i].skill);
                slots[i].skill.initialize(true);
            }
        }
        Core.Player.skills.skills = skills;
        Core.unpause();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns the first slot in list order whose skill is null, or null when every slot is full.
    /// </summary>
    Slot getNextFreeSlot() {
        for (int i = 0; i < slots.Count; i++)
        {
            Slot slot = slots[i];
            if (slot.skill == null) {
                return slot;
            }
        }
        return null;
    }

    void Update() {
        RaycastHit hit;
        // GetMouseButton stays true while the button is held, so these actions repeat every frame.
        // The inSlot check stops the same skill from filling a second slot.
        if (Physics.Raycast(Core.CamUI.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition), out hit, 2000) && Input.GetMouseButton(0))
        {
            if (hit.collider.name == "Skill")
            {
                UISkill uiSkill = hit.collider.GetComponent<UISkill>();
                if (!uiSkill.inSlot)
                {
                    Slot slot = getNextFreeSlot();
                    if (slot != null) {
                        slot.addSkill(uiSkill);
                    }
                }
            }
            if (hit.collider.name == "Slot")
            {
                UISkillSlot skillSlot = hit.collider.GetComponent<UISkillSlot>();
                if (skillSlot != null) {
                    skillSlot.slot.removeSkill();
                }
            }
            if (hit.collider.name == "CloseBtn")
            {
                close();
            }
        }
    }

    [System.Serializable]
    public class Slot {
        public bool locked;
        public PlayerSkill skill;
        public Transform thisUI;
        public Transform skillUI;
        public UISkill uiSkill;
        public Slot(){
        }

        /// <summary>
        /// Sets only the skill, with no tile or UI work.
        /// </summary>
        public void addSkill(PlayerSkill _skill) {
            skill = _skill;
        }

        /// <summary>
        /// Marks the source tile as placed and spawns a copy of it 5 units above the slot.
        /// </summary>
        public void addSkill(UISkill _uiSkill) {
            uiSkill = _uiSkill;
            uiSkill.inSlot = true;
            skillUI = Core.AddPrefab("UI/SkillSlotsMenu/Skill", thisUI.position + new Vector3(0,5,0), Quaternion.Euler(90, 0, 0), Core.SkillSlotsMenu.gameObject, true).transform;
            skillUI.Find("Name").GetComponent<tk2dTextMesh>().text = uiSkill.skill.name;
            // With its collider off, the copy is skipped by the raycast, so clicks reach the slot
            // underneath.
            skillUI.GetComponent<BoxCollider>().enabled = false;
            addSkill(uiSkill.skill);
        }

        public void removeSkill() {
            // Empty and locked slots are left unchanged.
            if (skill != null && !locked)
            {
                // Clearing inSlot lets the source tile be picked again.
                uiSkill.inSlot = false;
                GameObject.Destroy(skillUI.gameObject);
                skill = null;
                uiSkill = null;
            }
        }
    }
}
