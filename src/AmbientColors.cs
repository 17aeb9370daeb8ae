using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A day's ambient light colours by time (presets in Resources/AmbientColors), read by CamMain.
/// </summary>
public class AmbientColors : MonoBehaviour
{
	public List<AmbientColor> ambientColors = new List<AmbientColor>();
}
