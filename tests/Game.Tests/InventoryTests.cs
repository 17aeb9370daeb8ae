using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class InventoryTests : GameTest
{
	readonly ITestOutputHelper output;
	public InventoryTests(ITestOutputHelper o) { output = o; }

	/// <summary>The mouse moves to a UI point (screen x, y = UI world x, z), one frame for the hover, then a short click.</summary>
	static void click(Vector3 at)
	{
		Input.mousePosition = new Vector3(at.x, at.z, 0f);
		EngineLoop.Step();
		Input.SetMouseButton(0, true);
		EngineLoop.Step();
		Input.SetMouseButton(0, false);
		EngineLoop.Step();
	}

	static void click(InvSlot slot) => click(slot.UIInvSlot.transform.position);

	static void key(KeyCode k)
	{
		Input.SetKey(k, true);
		EngineLoop.Step();
		Input.SetKey(k, false);
		EngineLoop.Step();
	}

	void dump(string label)
	{
		string s = label + ": held=" + (Core.pickedUpItem == null ? "-" : Core.pickedUpItem.type + "x" + Core.pickedUpItem.amount) + " inv=";
		foreach (InvSlot sl in Core.Inventory.slots) s += (InvItemClass.isNull(sl.invItem) ? "_" : sl.invItem.type + "x" + sl.invItem.amount) + " ";
		s += " hot=";
		foreach (InvSlot sl in Core.Hotbar.slots) s += (InvItemClass.isNull(sl.invItem) ? "_" : sl.invItem.type + "x" + sl.invItem.amount) + (sl.selected ? "*" : "") + " ";
		output.WriteLine(s);
	}

	[Fact]
	public void Scratch()
	{
		startNewGame();
		runUntil(() => !Core.Player.performingAction);
		Core.Inventory.slots[0].createItem("carrot", 3);
		float h0 = Core.Player.health;
		Core.Player.health = 50;
		Core.Inventory.slots[0].invItem.use();
		dump("ate");
		output.WriteLine("effects " + Core.Player.effects.activeEffects.Count);
		run(3f);
		output.WriteLine("health " + Core.Player.health);
		Core.Hotbar.slots[1].createItem("flashlight", 1);
		key(KeyCode.Alpha2);
		InvItemClass fl = Core.Hotbar.slots[1].invItem;
		output.WriteLine("fl act " + fl.activated + " d " + fl.durability);
		run(1f);
		output.WriteLine("fl act " + fl.activated + " d " + fl.durability);
		key(KeyCode.Alpha1);
		output.WriteLine("fl act " + fl.activated + " d " + fl.durability);
		run(2f);
		output.WriteLine("fl act " + fl.activated + " d " + fl.durability);
		key(KeyCode.Alpha2);
		run(4f);
		dump("broken?");
		foreach (CharacterMessage m in Core.Player.GetComponentsInChildren<CharacterMessage>()) output.WriteLine("msg " + m.textMesh.text);
		// crafting
		Core.Inventory.slots[1].createItem("nail", 3);
		Core.Inventory.slots[2].createItem("lockpick", 1, 1, InvItem.ModifierQuality.none, true);
		Core.Inventory.slots[2].invItem.learnRecipe();
		output.WriteLine("recipes " + Core.Player.recipes.Count);
		key(KeyCode.Tab);
		string c = "";
		foreach (InvSlot sl in Core.Crafting.slots) c += (InvItemClass.isNull(sl.invItem) ? "_" : sl.invItem.type + "x" + sl.invItem.amount) + " ";
		output.WriteLine("crafting " + c);
		click(Core.Crafting.slots[0]);
		output.WriteLine("crafting " + Core.Player.crafting + " bar " + (Core.Player.progressBar != null));
		run(2.5f);
		dump("crafted");
		click(Core.Crafting.slots[0]);
		output.WriteLine("crafting " + Core.Player.crafting);
		dump("no nails");
		foreach (CharacterMessage m in Core.Player.GetComponentsInChildren<CharacterMessage>()) output.WriteLine("msg " + m.textMesh.text);
		key(KeyCode.Tab);
		// trade
		GameObject trader = Core.AddPrefab("Characters/Trader", Core.Player.transform.position + new Vector3(40, 0, 0), Quaternion.Euler(90, 0, 0));
		EngineLoop.Step();
		NPC npc = trader.GetComponent<NPC>();
		npc.talkTo();
		runUntil(() => Core.UI.dialogueWindow.opened);
		output.WriteLine("dialogue open " + Core.UI.dialogueWindow.opened);
		foreach (Button b in Core.UI.dialogueWindow.options.GetComponentsInChildren<Button>()) output.WriteLine(" option " + b.function);
	}
}
