using System.Collections;
using UnityEngine;
using Pathfinding;

public partial class CharBase
{
    // Path penalty of the node a character stands on, so others path around it.
    const uint occupiedNodePenalty = 1000;

    /// <summary>
    /// Gives the node under the character a path penalty and resets the node it marked before.
    /// </summary>
    protected void updateGraph()
    {
        for (int i = 0; i < affectedNodes.Count; i++)
        {
            affectedNodes[i].penalty = 1;
        }
        affectedNodes.Clear();

        GraphNode node = AstarPath.active.GetNearest(transform.position).node;
        if (node != null && alive)
        {
            node.penalty = occupiedNodePenalty;
            affectedNodes.Add(node);
        }
    }

    /// <summary>
    /// Started by name by the heal effect: every currentHealthRegenInterval seconds adds
    /// currentHealthRegenValue, up to maxHealth.
    /// </summary>
    public IEnumerator healthRegen()
    {
        while (alive)
        {
            yield return new WaitForSeconds(currentHealthRegenInterval);
            if (alive && health < maxHealth)
            {
                health = Mathf.Min(health + currentHealthRegenValue, maxHealth);
            }
        }
    }
}
