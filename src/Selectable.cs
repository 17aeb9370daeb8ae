using UnityEngine;

/// <summary>
/// Marks a world object the player can select. Only an object made unselectable needs saving.
/// </summary>
public class Selectable : MonoBehaviour
{
	public bool selectable = true;

	public bool needToSave ()
	{
		return !selectable;
	}

	public class SaveState
	{
		public bool selectable;

		public SaveState ()
		{
		}

		public SaveState (Selectable s)
		{
			selectable = s.selectable;
		}

		public void loadValues (Selectable s)
		{
			s.selectable = selectable;
		}
	}
}
