/// <summary>
/// How a creature reacts to an enemy seen near, in the order Character.onSeeEnemyNear checks them.
/// </summary>
public enum Aggressiveness
{
	attackOnSight,
	defensive,
	stalker,
	neutral,
	flee,
	fleeAndDespawn,
}
