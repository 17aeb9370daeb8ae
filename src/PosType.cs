/// <summary>Height layers objects are put on (see Core.getYpos).</summary>
public enum PosType
{
	normal,
	normalDown1,
	normalDown2,
	decal1,
	decal2,
	CenterOfTerrain
}
