/// <summary>Where a game event spawns characters relative to its target; none adds no offset.</summary>
public enum Direction
{
	none,
	front
}
