using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	[Fact]
	public void J1_theStartPlaysTheIntroThenOpensTheMainMenu()
	{
		Application.LoadLevel(0);
		run(1f);
		Assert.True(Core.forbidInputs);
		Assert.False(Core.UI.mainMenu.gameObject.activeInHierarchy);
		runUntil(() => Core.UI.mainMenu.gameObject.activeInHierarchy && !Core.forbidInputs);
		Assert.True(Core.mainMenu);
		Assert.True(Core.coreStarted);
		Assert.Null(Core.WorldGenerator);
	}
}
