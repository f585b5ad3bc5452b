using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class MenuTests : GameTest
{
	readonly ITestOutputHelper log;
	public MenuTests(ITestOutputHelper log) { this.log = log; }

	[Fact]
	public void Explore()
	{
		log.WriteLine(Run("show"));
		log.WriteLine("---open");
		log.WriteLine(Run("click CharacterMenu.OpenMenu", "wait 0.1", "show"));
		log.WriteLine("cur " + DynamicLoader.GetActiveDynamicObjectLoader().curEntry?.obj?.Id());
		log.WriteLine(Run("click DynamicLoader.OnCarouselMoved 0.5,0", "show"));
		log.WriteLine("cur " + DynamicLoader.GetActiveDynamicObjectLoader().curEntry?.obj?.Id());
		log.WriteLine(Run("click CharacterMenu.SetupCharacterSubMenu", "wait 0.1", "show"));
		log.WriteLine("cur " + DynamicLoader.GetActiveDynamicObjectLoader().curEntry?.obj?.Id());
		log.WriteLine(string.Join("\n", Host.Exceptions));
	}
}
