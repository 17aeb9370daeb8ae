/*
 * Fills the description with the localized "<skill name>_desc" entry from "Skills" for the icon
 * selected in the skills menu, then shows the popup.
 */
using UnityEngine;

public class SkillPopup : MonoBehaviour
{
    public tk2dTextMesh name;
    public tk2dTextMesh description;
    public Transform _transform;

    public void show() {
        description.text = Language.Get(Core.SkillsMenu.selectedIcon.skill.name + "_desc", "Skills");
        description.Commit();
        gameObject.SetActive(true);
    }

    public void close() {
        gameObject.SetActive(false);
    }
}
