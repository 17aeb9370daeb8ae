/// <summary>
/// Kind of ground under a character or item; grass is the fallback when there is none.
/// </summary>
public enum GroundType
{
	grass,
	water,
	tiles,
	wood,
	hole,
}
