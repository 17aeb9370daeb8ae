/*
 * Links a GameObject to the world grid node or nodes that show and hide it. During random world
 * generation the object is queued in Awake and registered later through registerMe. registerMe
 * picks a single node or several nodes by size and records whether the entry is moveable. A
 * moveable object polls its position about once a second and moves its cullable entry to the node
 * it now stands in. It hides itself when that node has not been entered.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CullableObject : MonoBehaviour {

    /// <summary>
    /// The node whose cullable list holds this object; checkForNewNode and tryToHideMoveable
    /// replace it as the object moves.
    /// </summary>
    public WorldGrid.Node node;
    public Vector2 size;

    public tk2dBaseSprite sprite;

    public bool isMoveable;
    public bool registered;
    public bool inLocation;
    /// <summary>
    /// Read by canLeave; the shown code never fills it.
    /// </summary>
    public List<WorldGrid.Node> nodes = new List<WorldGrid.Node>();

    public bool registerToNodeOnStart = true;
    void Awake()
    {

        // Skips queueing while a saved game loads.
        if (Core.loadingGame)
            return;

        
        // Objects inside a location, or created after generation has finished, are not queued.
        if (Core.randomGeneration && registerToNodeOnStart && !Core.WorldGenerator.finished && !inLocation)
        {
            Core.WorldGrid.objsToRegisterOnStart.Add(this);
        }
    }

    void OnEnable() {

        if (node != null) {
            WorldGrid.Cullable cullable = node.getCullable(this.gameObject);
            if (cullable != null) {
                if (cullable.type == WorldGrid.Cullable.Type.moveable) {
                    isMoveable = true;
                }
            }

            if (isMoveable) {
                // Coroutines stop when the GameObject is deactivated, so each enable starts one
                // fresh polling loop.
                StartCoroutine(checkForNewNode());
            }
        }
    }

    IEnumerator  checkForNewNode() {

        while (true) {
            // The random interval spreads the checks of many moveable objects over different
            // frames.
            yield return new WaitForSeconds(Random.Range(0.9f, 1.1f));

            if (node != null && !Core.WorldGrid.inVicinityOfNode(this.transform.position, node)) {
                WorldGrid.Cullable cullable = node.getCullable(this.gameObject);
                // The cullable entry is taken from the old node and added to the node at the
                // current position, so it stays in only one node's list.
                node.removeCullable(this.gameObject);
                node = Core.WorldGrid.getNode(this.transform.position);
                if (node != null && cullable != null) {
                    node.cullables.Add(cullable);

                    // Moving into a node the player has not entered hides the object.
                    if (!node.entered) {
                        cullable.hide(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// If the object has left its node, it only re-homes the cullable entry without hiding. If it
    /// is still in the node's vicinity, it deactivates itself.
    /// </summary>
    public void tryToHideMoveable()
    {
        if (node != null)
        {
            if (!Core.WorldGrid.inVicinityOfNode(this.transform.position, node))
            {
                WorldGrid.Cullable cullable = node.getCullable(this.gameObject);
                node.removeCullable(this.gameObject);
                node = Core.WorldGrid.getNode(this.transform.position);
                if (node != null && cullable != null)
                {
                    node.cullables.Add(cullable);
                }
            }
            else
            {
                this.gameObject.SetActive(false);
            }
        }
    }

    public void registerMe () {

        if (!registered)
        {
            // A zero size registers to the single node at the position. Any other size spreads a
            // large-type entry over the nodes the size covers.
            if (size == Vector2.zero)
            {
                Core.WorldGrid.registerToNode(this.gameObject, WorldGrid.Cullable.Type.normal);
            }
            else
            {
                Core.WorldGrid.registerToNodes(this.gameObject, size, WorldGrid.Cullable.Type.large);
            }

            //Check for movable
            if (node != null)
            {
                WorldGrid.Cullable cullable = node.getCullable(this.gameObject);
                if (cullable != null)
                {
                    if (cullable.type == WorldGrid.Cullable.Type.moveable)
                    {
                        isMoveable = true;
                    }
                }
            }


            // The flag makes later calls do nothing, so the object is never registered twice.
            registered = true;
        }
    }

    /// <summary>
    /// Returns false while any listed node is entered; with an empty list it returns true.
    /// </summary>
    public bool canLeave () {

        for (int i = 0; i < nodes.Count; i++) {
            if (nodes[i].entered) {
                return false;
            }
        }

        return true;
    }
}
