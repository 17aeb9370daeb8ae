/// <summary>
/// Side a character is on; Character.enemyTypes decide which factions it attacks. 0 is the
/// unnamed default, so only creatures set to a named faction count as one.
/// </summary>
public enum Faction
{
	animalAggressive = 1,
}
