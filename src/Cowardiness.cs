/// <summary>
/// Chance in percent that a creature flees when hit (Character.getHit).
/// </summary>
public enum Cowardiness
{
	never = 0,
	low = 5,
	medium = 20,
	high = 50,
	always = 100,
}
