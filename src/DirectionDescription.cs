/// <summary>Compass directions, clockwise from north; the names with "_od" are UI text keys.</summary>
public enum DirectionDescription
{
	north,
	northEast,
	east,
	southEast,
	south,
	southWest,
	west,
	northWest
}
