/// <summary>
/// How rarely a location preset passes LocationPreset.checkRandom.
/// </summary>
public enum Rarity
{
	common,
	uncommon,
	rare,
	veryRare,
	extremelyRare,
	easterEgg,
}
