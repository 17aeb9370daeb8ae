/// <summary>
/// Creature kinds. Each name is also the prefab name under Resources "Characters/". No member is
/// 0, because GameEvent treats "0" as unset.
/// </summary>
public enum CharacterType
{
	ChomperBlue = 1,
	ChomperHalf,
	ChomperRed,
	ChomperBlack_night,
	Zombie,
	Banshee,
	Dog,
	Lizard,
	Pig,
	Rabbit,
}
