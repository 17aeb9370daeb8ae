/*
 * Shows a bar for a targeted object. show reads current and maximum values from whichever of
 * Character, Door, Window, Item or Generator the object carries, with later ones in that order
 * overriding earlier ones. It then clips the full sprite to their ratio and fades the bar in.
 * startHiding arms a timer that Update checks, and hide fades the bar out once.
 */
using UnityEngine;

public class EnemyHealthBar : MonoBehaviour {

	public tk2dClippedSprite full;
	public tk2dClippedSprite empty;

	public Transform ender;

	float timeShown;
	bool wantToHide;

	public GameObject currentObj;

	/// <summary>
	/// Seconds after the last show before an armed hide happens.
	/// </summary>
	float hideInterval = 3.5f;

	bool hiding;

	void Start ()
	{

	}

	public void show(GameObject GO)
	{
		this.hiding = false;
		this.currentObj = GO;

		wantToHide = false;
		timeShown = Time.time;

		float hp = 0f;
		float maxHp = 0f;

		Color color = new Color (0.9f, 0.9f, 0.9f, 1f);;

		Character character = GO.GetComponent<Character> ();
		if (character != null) {
			color = Color.red;

			hp = character.health;
			maxHp = character.maxHealth;
		}
		Door door = Door.getDoorScript(GO.transform);
		if (door != null) {
			if (door.barricaded) {
				hp = door.barricadeHealth;
				maxHp = door.maxBarricadeHealth;
			} else {
				hp = door.health;
				maxHp = door.baseHealth;
			}
		} 
		Window window = GO.GetComponent<Window> ();
		if (window != null) {
			hp = window.barricadeHealth;
			maxHp = window.barricadeMaxHealth;
		}
		Item item = GO.GetComponent<Item> ();
		if (item != null) {
			hp = item.health;
			maxHp = item.maxHealth;
		}
		Generator generator = GO.GetComponent<Generator> ();
		if (generator != null) {
			hp = generator.fuel;
			maxHp = generator.maxFuel;
		}

		hp = Mathf.Clamp (hp, 0, 1000000);

		this.full.color = new Color (color.r, color.g, color.b, this.full.color.a);
		// The visible fraction is hp over maxHp: a barricaded door at 30 of 120 shows a quarter of
		// the bar.
		this.full.clipTopRight = new Vector2 (hp / maxHp, 1);
		this.full.Build ();

		Core.tweenAlphaInChildren (base.gameObject, 1f, 1);
	}

	public void startHiding()
	{
		wantToHide = true;
	}

	public void hide()
	{
		// hiding stops repeated fade-outs; show clears it.
		if (!hiding) {
			hiding = true;
			Core.tweenAlphaInChildren (base.gameObject, 0f, 1, false);
			wantToHide = false;
		}
	}

	void Update ()
	{
		if (wantToHide) {
			if (Time.time - timeShown > hideInterval) {
				hide ();
			}
		}
	}
}
