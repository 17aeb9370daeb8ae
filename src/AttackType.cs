/// <summary>
/// How a creature attacks. 0 is a plain attack; hitAndRun flees after each strike.
/// </summary>
public enum AttackType
{
	hitAndRun = 1,
}
