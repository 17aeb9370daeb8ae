/*
 * Serializable glyph record with corner positions, UVs, a flip flag, gradient UVs, advance and
 * channel.
 */
using UnityEngine;
using System;

[Serializable]
public class tk2dFontChar
{
	public Vector3 p0;
	public Vector3 p1;
	public Vector3 uv0;
	public Vector3 uv1;
	public bool flipped;
	public Vector2[] gradientUv;
	public float advance;
	public int channel;
}
