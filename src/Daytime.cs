/// <summary>The part of the day a TimeOfDay counts from; none never matches.</summary>
public enum Daytime
{
	none,
	day,
	night
}
