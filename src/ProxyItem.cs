/*
 * Turns an item into a translucent placement preview that follows the mouse. Start strips the
 * item's trigger components and makes its collider a trigger, so the preview no longer behaves as
 * a real item. While the player is not already placing, Update checks reach, line of sight and
 * isGroundClear. It then sets canPlace, tints the sprite red or green, and moves the preview to
 * the cursor.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProxyItem : MonoBehaviour {
    Transform _transform;
    public bool isActive;
    tk2dSprite sprite;
    List<Collider> collidingObjects;
    public bool canPlace;

    /// <summary>
    /// Only layers 0, 11, 14, 15 and 23 are searched for blockers.
    /// </summary>
    int layerMask = (1 << 0) | (1 << 11) | (1 << 14) | (1 << 15) | (1 << 23);

    void Start() {
        collidingObjects = new List<Collider>();
        isActive = true;
        sprite = GetComponent<tk2dSprite>();
        GetComponent<Item>().isSelectable = false;
        Destroy(GetComponent<Trigger>());
        Destroy(GetComponent<TriggerBlocker>());
        GetComponent<Collider>().isTrigger = true;
        _transform = transform;
    }

    public void hide() {
        if (Core.Player.progressBar != null) {
        }
        isActive = false;
        Destroy(gameObject);
    }

    bool isGroundClear() {
        // Any solid collider within 35 units blocks placement, and so does a trigger carrying a
        // TriggerBlocker; plain triggers are ignored.
        foreach (Collider collider in Physics.OverlapSphere(_transform.position, 35f, layerMask)) {
            if (collider.isTrigger == false) {
                return false;
            } else {
                TriggerBlocker triggerBlocker = collider.GetComponent<TriggerBlocker>();
                if (triggerBlocker != null) {
                    return false;
                }
            }
        }

        

        return true;

    }

    void Update () {
        if (isActive && Core.Player.placingItem == false) {

            if (Core.Player.withinReach() == false || Core.Player.canSeeAtCursor() == false || isGroundClear() == false) {
                sprite.color = new Color(1f, 0.3f, 0.3f, 0.6f);
                canPlace = false;
            } else {
                canPlace = true;
                sprite.color = new Color(0.3f, 1f, 0.3f, 0.6f);
            }
            _transform.position = Core.mouseWorldPosition();
        }
    }
    void OnTriggerEnter(Collider other) {
        collidingObjects.Add(other);
    }
    void OnTriggerExit(Collider other) {
        collidingObjects.Remove(other);
    }
}
