using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class DeathMenuTests : GameTest
{
	readonly ITestOutputHelper log;
	public DeathMenuTests(ITestOutputHelper log) { this.log = log; }

	[Fact]
	public void Explore()
	{
		log.WriteLine(Run("click MenusManager.OnPlay", "wait 3"));
		log.WriteLine(Run("click Car.Slow 1", "click Car.Slow 1", "click Car.Slow 1", "click Car.Slow 1", "click Car.Slow 1", "click Car.Slow 1", "wait 8", "show"));
		log.WriteLine("active DeathScene: " + (Find<DeathScene>() != null));
		log.WriteLine(Run("click DeathScene.ParentCharacterToCamera", "click ContinueMenu.OpenDeathMenu", "wait 4", "show"));
		log.WriteLine(string.Join("\n", Host.Exceptions));
	}
}
