// Stand-in for the OX.Copyable object-copy library: the Copyable base class (nothing in the game copies yet).
namespace OX.Copyable
{
	[System.Serializable]
	public class Copyable { }
}
