/// <summary>
/// What a lure is; a creature only goes for lures of its own lureType.
/// </summary>
public enum LureType
{
	meat = 0,
}
