/*
 * Small serializable pairs: a transform or sprite with a color, and a string with an int. Each is
 * filled by its constructor.
 */
using System;
using UnityEngine;

[Serializable]
public class TransformAndColor {

    public Transform transform;
    public Color color;

    public TransformAndColor(Transform _transform, Color _color) {
        transform = _transform;
        color = _color;
    }
}

[Serializable]
public class StringAndInt {

	public string _string;
	public int _int;

	public StringAndInt (String String, int Int) {
		_string = String;
		_int = Int;
	}
}

[Serializable]
public class SpriteAndColor {

	public tk2dBaseSprite sprite;
	public Color color;

	public SpriteAndColor (tk2dBaseSprite _sprite, Color _color) {
		sprite = _sprite;
		color = _color;
	}
}
