using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TrackTests : RunTest
{
	[Fact]
	public void TheTrackIsBuiltAheadRemovedBehindAndKeptNearTheOrigin()
	{
		GameData.keyCount = 100;
		StartRun();
		var made = new HashSet<TrackNode>();
		var names = new HashSet<string>();
		float farthest = 0f;
		// A player who drives straight on, and continues for keys whenever the tornado catches up.
		for (int i = 0; i < 100; i++)
		{
			Run("wait 0.25");
			if (Get<bool>(car, "dying"))
				Run("wait 0.5", "click DeathScene.ParentCharacterToCamera", "click ContinueMenu.KeyContinuePressed");
			farthest = Mathf.Max(farthest, car.transform.position.magnitude);
			made.UnionWith(Object.FindObjectsOfType<TrackNode>());
			names.UnionWith(Host.SceneObjects.Select(g => g.name));
		}
		Assert.True(Get<float>(car, "distance") > 300f);
		Assert.True(made.Max(n => n.number) >= 10);
		Assert.Contains(made, n => n == null);
		var live = Object.FindObjectsOfType<TrackNode>();
		Assert.InRange(live.Length, 5, 8);
		Assert.InRange(farthest, 0f, 71f + 30f);
		Assert.Contains(live, n => n.GetComponent<MeshCollider>().sharedMesh?.vertices.Length > 0);
		Assert.Contains(Object.FindObjectsOfType<FenceBoard>(), b => b.transform.parent != null && b.transform.parent.GetComponent<FencePost>() != null);
		Assert.Contains(Object.FindObjectsOfType<Obstacle>(), o => !(o is FencePost) && !(o is FenceBoard));
		Assert.Contains("Coin(Clone)", names);
		Assert.True(TrackNode.nextPickup > 250f);
		Assert.True(names.Overlaps(new[] { "Water(Clone)", "TrainTracks(Clone)", "Barn(Clone)", "Corn(Clone)", "Cow(Clone)", "Rabbit(Clone)", "Chicken(Clone)", "HayBale(Clone)" }));
		NoScriptErrors();
	}

	[Fact]
	public void AShiftMovesTheNodesAndTheLooseAnimalsOnThemOnce()
	{
		StartRun();
		var node = Get<TrackNode>(car, "curNode");
		var loose = Place("meadowAnimals", 15f);
		var standing = Place("meadowAnimals", 30f, 8f);
		Run("wait 1.2");
		Assert.Null(loose.transform.parent);
		var before = new[] { node.transform.position, loose.transform.position, standing.transform.position };
		var shift = new Vector3(-100f, 0f, -50f);
		TrackNode.ShiftAll(shift);
		Assert.Equal(before[0] + shift, node.transform.position);
		Assert.Equal(before[1] + shift, loose.transform.position);
		Assert.Equal(before[2] + shift, standing.transform.position);
	}

	[Fact]
	public void ABrokenObstacleGoesBackToItsPoolAndComesBackWhole()
	{
		StartRun();
		var hay = Place("hayObjs", 15f);
		Run("wait 1.2");
		Assert.True(hay.GetComponent<Obstacle>().Triggered());
		for (int i = 0; i < 60 && hay.activeSelf; i++) Run("wait 0.1");
		Assert.False(hay.activeSelf);
		Assert.Same(hay, Place("hayObjs", 30f));
		Run("wait 0.2");
		Assert.True(hay.activeInHierarchy);
		Assert.False(hay.GetComponent<Obstacle>().Triggered());
		Assert.Equal(LayerMask.NameToLayer("SleepingObstacle"), hay.layer);
		Run("click GameController.Reset", "wait 0.5");
		Assert.NotNull(Place("hayObjs", 30f));
		NoScriptErrors();
	}
}
