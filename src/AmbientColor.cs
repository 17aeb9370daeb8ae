/*
 * Serializable pair of an ambient color and a time value.
 */
using System;
using UnityEngine;

[System.Serializable]
public class AmbientColor {

    public Color color;
    public float time;

}
