/*
 * Tracks a lure's health and destroys the lure once removeHealth brings it to zero or below; on
 * destruction every character in eatingCharacters is told to stop eating. SaveState stores only
 * health.
 */
using UnityEngine;
using System.Collections.Generic;

public class Lure : MonoBehaviour
{
    #region SaveState
    public class SaveState
    {
        public int health = 0;

        public SaveState() { }
        public SaveState(Lure lure)
        {
            health = lure.health;
        }

        public void loadValues(Lure lure)
        {
            lure.health = health;
        }
    }
    #endregion

    public int health;
    public List<Character> eatingCharacters;
    public LureType type;

    void Start () 
	{
	
	}

    void OnDestroy()
    {
        //when something destroys this lure, notify all characters of this change
        for (int i = 0; i < eatingCharacters.Count; i++)
        {
            eatingCharacters[i].stopEating();
        }
    }

    public void removeHealth(int amountToRemove)
    {
        // With health 3, removeHealth(5) leaves -2 and destroys the object.
        health -= amountToRemove;

        if (health <= 0)
        {
            Destroy(gameObject);
        }
    }
}
