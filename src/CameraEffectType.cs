/// <summary>Camera effects a game event can start.</summary>
public enum CameraEffectType
{
	contrastStretch,
	DarknessFade
}
