/*
 * Serializable pair of a GameObject and an integer.
 */
using System;
using UnityEngine;

[System.Serializable]
public class GameObjectAndInt {
    public GameObject gameObject;
    public int integer;
}
