/*
 * Integration tests that start a run through the RunTest helpers, drive it with scripted waits and
 * clicks, and read private state by reflection to check the generated track. They cover nodes
 * being built ahead and removed behind while the car stays near the origin, coins laid beside a
 * barn, road boundaries after a world shift, shifting of nodes and loose animals, and pooled
 * obstacles. Static state such as GameData.keyCount and TrackNode.nextPickup carries across the
 * run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TrackTests : RunTest
{
	[Fact]
	public void TheTrackIsBuiltAheadRemovedBehindAndKeptNearTheOrigin()
	{
		// Keys are given before the run starts, since the loop continues with keys whenever the
		// car is dying.
		GameData.keyCount = 100;
		StartRun();
		// Every node ever seen is kept here; Unity makes destroyed objects compare equal to null,
		// so a null entry later proves that nodes were removed.
		var made = new HashSet<TrackNode>();
		var names = new HashSet<string>();
		var crossings = new HashSet<string>();
		// This is the car's largest distance from the world origin, not the distance driven, which
		// the car's own distance field holds.
		float farthest = 0f;
		// A player who drives straight on, and continues for keys whenever the tornado catches up.
		for (int i = 0; i < 100; i++)
		{
			// One hundred steps of 0.25 s give about 25 s of driving.
			Run("wait 0.25");
			if (Field<bool>(car, "dying"))
				Run("wait 0.5", "click DeathScene.ParentCharacterToCamera", "click ContinueMenu.KeyContinuePressed");
			farthest = Mathf.Max(farthest, car.transform.position.magnitude);
			made.UnionWith(Object.FindObjectsOfType<TrackNode>());
			names.UnionWith(Host.SceneObjects.Select(g => g.name));
			// A river, train or barn crossing is built with its node's mesh.
			foreach (var n in Object.FindObjectsOfType<TrackNode>().Where(n => n.GetComponent<MeshCollider>().sharedMesh != null))
			{
				string kind = Field<object>(n, "crossingType").ToString();
				crossings.Add(kind);
				if (kind == "River") Assert.NotNull(n.GetComponentInChildren<Water>());
				if (kind == "Train") Assert.Contains(n.GetComponentsInChildren<Bridge>(), b => b.GetComponentInChildren<Train>() != null);
				if (kind == "Barn") Assert.NotNull(n.GetComponentInChildren<Barn>());
			}
		}
		Assert.True(Field<float>(car, "distance") > 200f);
		// At least ten node numbers must have been made, while the live count checked below stays
		// between 5 and 8.
		Assert.True(made.Max(n => n.number) >= 10);
		Assert.Contains(made, n => n == null);
		var live = Object.FindObjectsOfType<TrackNode>();
		Assert.InRange(live.Length, 5, 8);
		// The car passed 200 units of distance yet never got more than 101 units from the origin,
		// so the world must have been shifted back.
		Assert.InRange(farthest, 0f, 71f + 30f);
		Assert.Contains(live, n => n.GetComponent<MeshCollider>().sharedMesh?.vertices.Length > 0);
		Assert.Contains(Object.FindObjectsOfType<FenceBoard>(), b => b.transform.parent != null && b.transform.parent.GetComponent<FencePost>() != null);
		Assert.Contains(Object.FindObjectsOfType<Obstacle>(), o => !(o is FencePost) && !(o is FenceBoard));
		Assert.Contains("Coin(Clone)", names);
		// nextPickup is static and must have advanced past 250 during the run.
		Assert.True(TrackNode.nextPickup > 250f);
		// A reused post starts without boards: it holds two for each neighbour and two for a spur, at most six.
		Assert.All(Object.FindObjectsOfType<FencePost>(), p => Assert.InRange(Field<List<FenceBoard>>(p, "boards").Count, 2, 6));
		// Overlaps needs only one of the three crossing kinds to have appeared.
		Assert.True(crossings.Overlaps(new[] { "River", "Train", "Barn" }));
		NoScriptErrors();
	}

	[Fact]
	public void ABarnWithBothFencesOnOneSideLaysItsCoinsThroughTheOpenSide()
	{
		StartRun();
		// The barn prefab is taken from the current node, so this test needs no asset of its own.
		var prefab = Field<Barn>(Field<TrackNode>(car, "curNode"), "barnPrefab");
		var sides = new HashSet<int>();
		// Seeds are tried until both open sides have been seen, for at most 100 seeds.
		for (int seed = 0; seed < 100 && sides.Count < 2; seed++)
		{
			// Seeding Unity's Random makes each Populate layout repeatable.
			Random.InitState(seed);
			var home = new GameObject("home");
			var barn = Object.Instantiate(prefab, Vector3.right * 500f, Quaternion.identity);
			barn.transform.SetParent(home.transform);
			barn.Populate();
			var left = Field<FencePost[]>(barn, "fencePosts_left");
			var right = Field<FencePost[]>(barn, "fencePosts_right");
			// The S or T layout with the fence of rows 0 and 2 on the same side: the open side is the other one.
			int side = left[0] != null && left[2] != null && left[1] == null ? 1 : right[0] != null && right[2] != null && right[1] == null ? -1 : 0;
			if (side == 0) continue;
			sides.Add(side);
			var middle = Field<Transform[]>(barn, "fencePostOptions_middle")[0].position;
			var coins = home.GetComponentsInChildren<Pickup>().Where(p => p.name == "Coin(Clone)").ToArray();
			Assert.Equal(5, coins.Length);
			// The dot product with the barn's right gives a signed sideways offset; for side -1, a
			// coin at -2 gives 2, which passes the 0.5 bound.
			Assert.All(coins, c => Assert.True(side * Vector3.Dot(c.transform.position - middle, barn.transform.right) > 0.5f));
		}
		Assert.Equal(2, sides.Count);
	}

	[Fact]
	public void AwayFromTheOriginTheFirstNodesSidesStayLevel()
	{
		StartRun();
		// Single throws if node 0 is missing or appears twice.
		var first = Object.FindObjectsOfType<TrackNode>().Single(n => n.number == 0);
		TrackNode.ShiftAll(new Vector3(60f, 0f, 0f));
		float distance;
		// The point lies one third of the way to the next node; the distance output is not used,
		// and only the boundary read next is checked.
		first.Forward(Vector3.Lerp(first.transform.position, first.nextNode.transform.position, 1f / 3f), out distance);
		// The boundaries face across the road, level with the node.
		Assert.InRange(Mathf.Abs(Vector3.Dot(Car.leftBoundary.normal, first.transform.up)), 0f, 0.1f);
	}

	[Fact]
	public void AShiftMovesTheNodesAndTheLooseAnimalsOnThemOnce()
	{
		StartRun();
		var loose = Place("meadowAnimals", 15f);
		var standing = Place("meadowAnimals", 30f, 5f);
		Run("wait 1.2");
		Assert.Null(loose.transform.parent);
		var moved = new[] { Field<TrackNode>(car, "curNode").transform, loose.transform, standing.transform };
		var before = moved.Select(t => t.position).ToArray();
		var shift = new Vector3(-100f, 0f, -50f);
		TrackNode.ShiftAll(shift);
		for (int i = 0; i < moved.Length; i++)
			Assert.Equal(0f, Vector3.Distance(before[i] + shift, moved[i].position), 3);
	}

	[Fact]
	public void ABrokenObstacleGoesBackToItsPoolAndComesBackWhole()
	{
		StartRun();
		var hay = Place("hayObjs", 15f);
		Run("wait 1.2");
		Assert.True(hay.GetComponent<Obstacle>().Triggered());
		// This waits up to 6 s for the broken bale to be deactivated.
		for (int i = 0; i < 60 && hay.activeSelf; i++) Run("wait 0.1");
		Assert.False(hay.activeSelf);
		// The pool hands out its oldest recycled bale first.
		var again = Place("hayObjs", 30f);
		// At most 21 placements are tried before the bale must be the same instance.
		for (int i = 0; i < 20 && again != hay; i++) again = Place("hayObjs", 30f);
		Assert.Same(hay, again);
		Run("wait 0.2");
		Assert.True(hay.activeInHierarchy);
		Assert.False(hay.GetComponent<Obstacle>().Triggered());
		// The returned bale is back on the SleepingObstacle layer.
		Assert.Equal(LayerMask.NameToLayer("SleepingObstacle"), hay.layer);
		Run("click GameController.Reset", "wait 0.5");
		// The pool must still hand out hay after a game reset.
		Assert.NotNull(Place("hayObjs", 30f));
		NoScriptErrors();
	}
}
