using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CrashTests : RunTest
{
	/// <summary>Runs frames until the car has hit the obstacle; returns, for the frame of the crash, the speed
	/// kept (after / before), how far the tornado's target came closer and the mission's progress.</summary>
	float[] CrashInto(Obstacle obstacle, MissionsManager.Mission mission = null)
	{
		float speed = 0f, tornado = 0f, progress = 0f;
		for (int i = 0; i < 120 && !obstacle.Triggered(); i++)
		{
			speed = body.velocity.magnitude;
			tornado = Get<float>(car, "targetTornadoProgress");
			progress = mission == null ? 0 : mission.goalProgress;
			Host.Frame();
		}
		Assert.True(obstacle.Triggered());
		return new[] { body.velocity.magnitude / speed, Get<float>(car, "targetTornadoProgress") - tornado, (mission == null ? 0 : mission.goalProgress) - progress };
	}

	[Fact]
	public void HittingAHayBaleSlowsTheCarBreaksItAndBringsTheTornadoCloser()
	{
		StartRun();
		var mission = Watch(MissionGoal.HAY);
		var hay = Place("hayObjs", 15f).GetComponent<Obstacle>();
		var crash = CrashInto(hay, mission);
		Assert.InRange(crash[0], 0.6f, 0.7f);
		Assert.InRange(crash[1], 7f, 7.5f);
		Assert.Equal(1f, crash[2]);
		Assert.False(hay.GetComponent<Rigidbody>().isKinematic);
		Run("wait 0.1");
		Assert.NotNull(Get<Texture2D>(ScreenshotManager.Instance(), "screenshot"));
		NoScriptErrors();
	}

	[Fact]
	public void SteeringIntoTheFenceBringsAPostDownWithItsBoards()
	{
		StartRun();
		var mission = Watch(MissionGoal.FENCE);
		FencePost post = null;
		for (int i = 0; i < 30 && post == null; i++)
		{
			Run("hold LeftArrow 0.2");
			post = Object.FindObjectsOfType<FencePost>().FirstOrDefault(p => p.Triggered());
		}
		var boards = Get<List<FenceBoard>>(post, "boards");
		Assert.NotEmpty(boards);
		Assert.All(boards, b => Assert.True(b.Triggered()));
		Assert.True(mission.goalProgress >= 1);
	}

	[Fact]
	public void EveryTrainCarHitCountsForTheTrainMission()
	{
		StartRun();
		var mission = Watch(MissionGoal.TRAIN);
		var prefab = Get<GameObject>(Get<Bridge>(Get<TrackNode>(car, "curNode"), "trainTracksObj"), "trainObj");
		var train = Object.Instantiate(prefab, car.transform.position + TrackNode.forward * 25f - Vector3.up * 3f, Quaternion.LookRotation(-TrackNode.forward));
		var cars = train.GetComponentsInChildren<Obstacle>();
		Run("wait 2.5");
		Assert.All(cars, c => Assert.True(c.Triggered()));
		Assert.Equal(cars.Length, mission.goalProgress);
	}

	[Fact]
	public void DrivingIntoABarnFlingsItsDoorsAndDyingInsideBlowsTheRoof()
	{
		StartRun();
		var node = Get<TrackNode>(car, "curNode");
		var barn = Object.Instantiate(Get<Barn>(node, "barnPrefab"), car.transform.position + TrackNode.forward * 30f - Vector3.up * 3f, Quaternion.LookRotation(TrackNode.forward));
		barn.transform.SetParent(node.nextNode.transform);
		var door = barn.GetComponentInChildren<BarnDoor>().GetComponent<Rigidbody>();
		for (int i = 0; i < 120 && door.velocity == Vector3.zero; i++) Run("wait 0.05");
		Assert.Equal(50f, Vector3.Dot(door.velocity, barn.transform.forward), 3);
		Run("wait 0.4");
		Die();
		Assert.True(Get<bool>(barn, "blew"));
	}

	[Fact]
	public void ACowHitByTheCarRagdollsAndCounts()
	{
		StartRun();
		var mission = Watch(MissionGoal.COW);
		var cow = Place("meadowAnimals", 15f);
		Run("wait 1.2");
		Assert.Null(cow.transform.parent);
		var ragdoll = cow.GetComponentInChildren<Rigidbody>();
		Assert.False(ragdoll.isKinematic);
		Assert.True(ragdoll.velocity.y >= 5f);
		Assert.True(body.velocity.magnitude < 12f);
		Assert.Equal(1, mission.goalProgress);
		NoScriptErrors();
	}

	[Fact]
	public void AnimalsHopAboutBesideTheRoad()
	{
		StartRun();
		Run("click Car.Slow 1");
		var cows = new[] { Place("meadowAnimals", 30f, 5f), Place("meadowAnimals", 35f, -5f), Place("meadowAnimals", 40f, 5f) };
		Run("wait 0.1");
		var start = cows.Select(c => c.transform.position).ToArray();
		Run("wait 6");
		Assert.Contains(Enumerable.Range(0, 3), i => (cows[i].transform.position - start[i]).magnitude > 1f);
	}

	[Fact]
	public void TheDogChasesTheCarAndTheCrowFliesOff()
	{
		StartRun(wait: 3f);
		Run("click Car.Slow 1");
		var dog = Place("meadowAnimals", 10f, 7f, 3).GetComponent<Dog>();
		var crow = Place("wheatAnimals", 15f, 3f, 1).GetComponent<Crow>();
		Run("wait 4");
		Assert.True(Get<bool>(dog, "aggro"));
		Assert.True(Get<bool>(crow, "hasFlown"));
	}

	[Theory]
	[InlineData(false, 5f)]
	[InlineData(true, 2f)]
	public void TheAlligatorLatchesOnUntilItDropsOff(bool shield, float seconds)
	{
		StartRun();
		if (shield) car.ApplyPickup(Pickup.PickupType.SHIELD, 10f);
		var mission = Watch(MissionGoal.ALLIGATOR);
		var alligator = Place("waterObjs", 20f, 2f, 1).GetComponent<Alligator>();
		for (int i = 0; i < 180 && car.GetComponent<FixedJoint>() == null; i++) Host.Frame();
		Assert.Same(Get<Rigidbody>(alligator, "mouthRigidbody"), car.GetComponent<FixedJoint>().connectedBody);
		Assert.Equal(1, mission.goalProgress);
		Run("wait " + (seconds - 0.2f));
		Assert.NotNull(car.GetComponent<FixedJoint>());
		Run("wait 0.4");
		Assert.Null(car.GetComponent<FixedJoint>());
	}

	[Fact]
	public void PickupsAddACoinAKeyAndAShieldThatRunsOut()
	{
		StartRun();
		Place("coinObj", 10f);
		Place("keyObj", 12f);
		Place("pickupObjs", 14f);
		Run("wait 1.2");
		Assert.Equal(1, GameData.gamePlayCoins);
		Assert.Equal(301, GameData.coinCount);
		Assert.Equal("1", Shown("CoinsText"));
		Assert.Equal(4, GameData.keyCount);
		Assert.True(car.HasShield());
		var meter = Get<Image>(Find<PowerupUIElement>(), "meter");
		Assert.Equal("SHIELDMeter", meter.transform.parent.name);
		Run("wait 3");
		Assert.InRange(meter.fillAmount, 0.4f, 0.7f);
		Run("wait 3");
		Assert.False(car.HasShield());
		Assert.Equal(0f, meter.fillAmount);
		NoScriptErrors();
	}

	[Fact]
	public void TheCoinDoublerCountsEachCoinTwice()
	{
		GameData.coinDouble = 1;
		StartRun();
		Place("coinObj", 10f);
		Run("wait 1");
		Assert.Equal(2, GameData.gamePlayCoins);
		Assert.Equal(302, GameData.coinCount);
	}

	[Fact]
	public void AShieldKeepsTheSpeedAndHoldsTheTornadoInACrash()
	{
		StartRun();
		Place("pickupObjs", 10f);
		Run("wait 1");
		var crash = CrashInto(Place("hayObjs", 15f).GetComponent<Obstacle>());
		Assert.InRange(crash[0], 0.95f, 1.05f);
		Assert.InRange(crash[1], 0f, 0.5f);
	}

	[Theory]
	[InlineData(1, 8f)]
	[InlineData(9, 12f)]
	public void AShieldLastsForItsLevel(int level, float seconds)
	{
		GameData.shieldLevel = level;
		StartRun();
		Place("pickupObjs", 10f);
		for (int i = 0; i < 120 && !car.HasShield(); i++) Host.Frame();
		Run("wait " + (seconds - 0.2f));
		Assert.True(car.HasShield());
		Run("wait 0.4");
		Assert.False(car.HasShield());
	}

	[Fact]
	public void TheMagnetPullsInCoinsBesideTheCar()
	{
		StartRun();
		Place("pickupObjs", 10f, 0f, 2);
		Run("wait 1");
		Assert.True(Get<bool>(car, "hasMagnet"));
		Place("coinObj", 15f, 8f);
		Run("wait 1.5");
		Assert.Equal(1, GameData.gamePlayCoins);
		Run("wait 4");
		Assert.False(Get<bool>(car, "hasMagnet"));
	}

	[Fact]
	public void TheRocketFliesTheCarOverTheTrackPastAirCoins()
	{
		StartRun();
		Place("pickupObjs", 10f, 0f, 1);
		Run("wait 1.5");
		Assert.True(Pickup.playerInAir);
		Assert.Contains(Object.FindObjectsOfType<Pickup>(), p => p.name == "AirCoin(Clone)");
		var node = Get<TrackNode>(car, "curNode");
		var track = node.GetPointOnSpline(node.GetProgressAlong(car.transform.position), out node);
		Assert.InRange(car.transform.position.y - track.y, 3f, 5f);
		Run("wait 5.5");
		Assert.False(Pickup.playerInAir);
		Assert.False(Get<bool>(car, "hasRocket"));
	}
}
