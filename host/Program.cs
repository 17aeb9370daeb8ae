using System.Globalization;
using UnityEngine;

/// <summary>
/// The engine's part: loads the first scene and runs the frame loop until Application.Quit, or for
/// the number of seconds given as the first argument.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 0f;
		Application.sceneBuilder = Scenes.build;
		Application.LoadLevel(0);
		EngineLoop.Run(seconds);
	}
}
