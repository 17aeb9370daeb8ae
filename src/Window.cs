using UnityEngine;

/// <summary>
/// A window creatures can jump through unless it is barricaded. The barricade takes the hits and
/// is gone when its health runs out.
/// </summary>
public class Window : MonoBehaviour
{
	public class SaveState
	{
		public bool barricaded;
		public bool playerBarricade;
		public int barricadeHealth;

		public SaveState()
		{
		}

		public SaveState(Window window)
		{
			barricaded = window.barricaded;
			playerBarricade = window.playerBarricade;
			barricadeHealth = window.barricadeHealth;
		}

		public void loadValues(Window window)
		{
			window.barricaded = barricaded;
			window.playerBarricade = playerBarricade;
			window.barricadeHealth = barricadeHealth;
		}
	}

	public bool barricaded;
	public bool playerBarricade;
	public int barricadeHealth;
	public int barricadeMaxHealth = 500;

	void Start()
	{
		// A fresh barricade starts full; a loaded one keeps its saved health.
		if (!Core.loadingGame && barricaded && barricadeHealth <= 0)
			barricadeHealth = barricadeMaxHealth;
	}

	public void getHit(int damage, bool normalHit)
	{
		if (!barricaded)
			return;
		barricadeHealth -= damage;
		if (barricadeHealth <= 0)
		{
			destroyBarricade();
		}
		else if (normalHit)
		{
			AudioController.Play("woodenObject_hit", transform);
		}
		if (Core.UI.enemyHealthBar.currentObj == gameObject)
			Core.UI.enemyHealthBar.show(gameObject);
	}

	public void destroyBarricade()
	{
		barricaded = false;
		playerBarricade = false;
		barricadeHealth = 0;
		AudioController.Play("woodenObject_destroy", transform);
	}
}
