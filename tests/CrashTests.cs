/*
 * Drives the car into obstacles, animals and pickups during a run and checks the car's speed, the
 * tornado's target progress, mission progress and each object's own state afterwards. Most tests
 * place an object ahead with Place, then step single frames with Host.Frame or run typed commands.
 * CrashInto and PickUp sample values before every frame, so when the trigger flips, the samples
 * belong to the frame just before it and the returned differences cover the triggering frame
 * alone. RunWithoutOtherPowerUps strips other power-ups each frame, so a timed power-up runs out
 * on its own clock.
 */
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
		// The values are sampled before each step, so on exit they hold the last frame before the
		// obstacle triggered.
		float speed = 0f, tornado = 0f, progress = 0f;
		// 120 frames cap the wait; the assert below fails the test if the car never reached the
		// obstacle.
		for (int i = 0; i < 120 && !obstacle.Triggered(); i++)
		{
			speed = body.velocity.magnitude;
			tornado = Field<float>(car, "targetTornadoProgress");
			progress = mission == null ? 0 : mission.goalProgress;
			Host.Frame();
		}
		Assert.True(obstacle.Triggered());
		// Worked example: 20 m/s before and 13 after gives 0.65, inside the 0.6–0.7 the hay bale
		// test expects.
		return new[] { body.velocity.magnitude / speed, Field<float>(car, "targetTornadoProgress") - tornado, (mission == null ? 0 : mission.goalProgress) - progress };
	}

	/// <summary>Runs frames for that long, taking away the power-ups the track and its barns lay ahead, so that none
	/// renews the one a test times.</summary>
	static void RunWithoutOtherPowerUps(float seconds)
	{
		// t grows by Host.Step each frame, so this runs about seconds / Host.Step frames.
		for (float t = 0f; t < seconds; t += Host.Step)
		{
			foreach (var p in Object.FindObjectsOfType<Pickup>())
			{
				var type = Field<Pickup.PickupType>(p, "pickupType");
				// Coins and keys stay, since neither adds to a timed power-up.
				if (type != Pickup.PickupType.COIN && type != Pickup.PickupType.KEY) Object.Destroy(p.gameObject);
			}
			Host.Frame();
		}
	}

	/// <summary>Runs frames until the car has picked it up; returns the coins the run gained in that frame.</summary>
	int PickUp(GameObject pickup)
	{
		var p = pickup.GetComponent<Pickup>();
		int coins = 0;
		// Capped at 150 frames; triggered is the pickup's own flag, read by reflection.
		for (int i = 0; i < 150 && !Field<bool>(p, "triggered"); i++)
		{
			// Sampled before the step, so the return covers only the frame that collected the
			// pickup, 1 for a single coin.
			coins = GameData.gamePlayCoins;
			Host.Frame();
		}
		Assert.True(Field<bool>(p, "triggered"));
		return GameData.gamePlayCoins - coins;
	}

	[Fact]
	public void HittingAHayBaleSlowsTheCarBreaksItAndBringsTheTornadoCloser()
	{
		StartRun();
		var mission = Watch(MissionGoal.HAY);
		var hay = Place("hayObjs", 15f).GetComponent<Obstacle>();
		var crash = CrashInto(hay, mission);
		// The crash keeps 60–70% of the speed, moves the tornado's target 7 to 7.5 closer and adds
		// exactly 1 to the hay mission.
		Assert.InRange(crash[0], 0.6f, 0.7f);
		Assert.InRange(crash[1], 7f, 7.5f);
		Assert.Equal(1f, crash[2]);
		// The broken bale is made a free physics body.
		Assert.False(hay.GetComponent<Rigidbody>().isKinematic);
		Run("wait 0.1");
		// A screenshot is taken within 0.1 s of the crash.
		Assert.NotNull(Field<Texture2D>(ScreenshotManager.Instance(), "screenshot"));
		NoScriptErrors();
	}

	[Fact]
	public void AnObstacleSetToTriggerItsParentBreaksTheParentToo()
	{
		StartRun();
		var parent = Place("hayObjs", -10f).GetComponent<Obstacle>(); // behind the car
		var hay = Place("hayObjs", 15f).GetComponent<Obstacle>().Set("triggerParent", true);
		Run("wait 0.1"); // both on the ground first
		// Parented only after both have settled; the parent is behind the car, so only the child's
		// trigger can break it.
		hay.transform.SetParent(parent.transform);
		CrashInto(hay);
		Assert.True(parent.Triggered());
		NoScriptErrors();
	}

	[Fact]
	public void SteeringIntoTheFenceBringsAPostDownWithItsBoards()
	{
		StartRun();
		var mission = Watch(MissionGoal.FENCE);
		FencePost post = null;
		// Steers left 0.2 s at a time, up to 30 times, until some post has triggered.
		for (int i = 0; i < 30 && post == null; i++)
		{
			Run("hold LeftArrow 0.2");
			post = Object.FindObjectsOfType<FencePost>().FirstOrDefault(p => p.Triggered());
		}
		var boards = Field<List<FenceBoard>>(post, "boards");
		Assert.NotEmpty(boards);
		Assert.All(boards, b => Assert.True(b.Triggered()));
		Assert.True(mission.goalProgress >= 1);
	}

	[Fact]
	public void EveryTrainCarHitCountsForTheTrainMission()
	{
		StartRun();
		var mission = Watch(MissionGoal.TRAIN);
		// The train prefab is reached through the current node's train tracks.
		var prefab = Field<GameObject>(Field<Bridge>(Field<TrackNode>(car, "curNode"), "trainTracksObj"), "trainObj");
		// A crossing 25 ahead, across the road. The train stands on its line facing along it, as Bridge.Create sets it,
		// far enough back that its middle car is on the road when the car gets there.
		var at = car.transform.position + TrackNode.forward * 25f;
		RaycastHit ground;
		Assert.True(Physics.Raycast(at + Vector3.up * 50f, Vector3.down, out ground, 100f, LayerMask.GetMask("Track")));
		var across = Vector3.Cross(Vector3.up, TrackNode.forward);
		// Seconds until the car covers the 25 to the crossing, from its forward speed.
		float arrival = 25f / Vector3.Dot(body.velocity, TrackNode.forward);
		// Worked example: at a train speed of 10 and an arrival of 1 s, the train starts at 9 − 10
		// = −1 across and reaches 9 across just as the car gets there.
		var train = Object.Instantiate(prefab, ground.point + across * (9f - Field<float>(prefab.GetComponent<Train>(), "speed") * arrival), Quaternion.LookRotation(across, ground.normal));
		var cars = train.GetComponentsInChildren<Obstacle>();
		Run("wait 2.5");
		int hit = cars.Count(c => c.Triggered());
		// At least one train car must be hit, and the mission counts every hit car.
		Assert.InRange(hit, 1, cars.Length);
		Assert.Equal(hit, mission.goalProgress);
	}

	[Fact]
	public void DrivingIntoABarnFlingsItsDoorsAndDyingInsideBlowsTheRoof()
	{
		StartRun();
		var node = Field<TrackNode>(car, "curNode");
		// On the ground where its doors stand (17 m in from its front), since the road may climb.
		var at = car.transform.position + TrackNode.forward * 30f;
		RaycastHit ground;
		Assert.True(Physics.Raycast(at + TrackNode.forward * 17f + Vector3.up * 50f, Vector3.down, out ground, 100f, LayerMask.GetMask("Track")));
		// The barn's base is set to the ground height under its doors.
		at.y = ground.point.y;
		var barn = Object.Instantiate(Field<Barn>(node, "barnPrefab"), at, Quaternion.LookRotation(TrackNode.forward));
		barn.transform.SetParent(node.nextNode.transform);
		var door = barn.GetComponentInChildren<BarnDoor>().GetComponent<Rigidbody>();
		// Polls in 0.05 s steps, up to 6 s, until a door starts moving.
		for (int i = 0; i < 120 && door.velocity == Vector3.zero; i++) Run("wait 0.05");
		// Flung at 50 along the barn's forward, to three decimal places.
		Assert.Equal(50f, Vector3.Dot(door.velocity, barn.transform.forward), 3);
		Run("wait 0.4");
		Die();
		Assert.True(Field<bool>(barn, "blew"));
	}

	[Fact]
	public void ACowHitByTheCarRagdollsAndCounts()
	{
		StartRun();
		var mission = Watch(MissionGoal.COW);
		var cow = Place("meadowAnimals", 15f);
		// Up to 72 frames for the hit to detach the cow from its parent.
		for (int i = 0; i < 72 && cow.transform.parent != null; i++) Host.Frame();
		Assert.Null(cow.transform.parent);
		var ragdoll = cow.GetComponentInChildren<Rigidbody>();
		Assert.False(ragdoll.isKinematic);
		// The ragdoll is live and moves up faster than the car.
		Assert.InRange(ragdoll.velocity.y - body.velocity.y, 4f, 5.5f);   // the car's speed and a pop of 5 up
		Assert.True(body.velocity.magnitude < 12f);
		Assert.Equal(1, mission.goalProgress);
		NoScriptErrors();
	}

	[Fact]
	public void AnimalsHopAboutBesideTheRoad()
	{
		StartRun();
		// A Car.Slow click first, so the animals are watched while the car comes on more slowly.
		Run("click Car.Slow 1");
		var cows = new[] { Place("meadowAnimals", 30f, 5f), Place("meadowAnimals", 35f, -5f), Place("meadowAnimals", 40f, 5f) };
		Run("wait 0.1");
		var start = cows.Select(c => c.transform.position).ToArray();
		Run("wait 6");
		// Passes if any one of the three moved more than 1 unit in 6 s.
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
		Assert.True(Field<bool>(dog, "aggro"));
		Assert.True(Field<bool>(crow, "hasFlown"));
	}

	[Theory]
	[InlineData(false, 5f)]
	[InlineData(true, 2f)]
	public void TheAlligatorLatchesOnUntilItDropsOff(bool shield, float seconds)
	{
		StartRun();
		// The shield shortens the latch from 5 s to 2 s, as the two cases set.
		if (shield) car.ApplyPickup(Pickup.PickupType.SHIELD, 10f);
		var mission = Watch(MissionGoal.ALLIGATOR);
		var mouth = Field<Rigidbody>(Place("waterObjs", 20f, 2f, 1).GetComponent<Alligator>(), "mouthRigidbody");
		// Latched means the car holds a FixedJoint whose connected body is the alligator's mouth.
		System.Func<bool> latched = () => car.gameObject.GetComponents<FixedJoint>().Any(j => j.connectedBody == mouth);
		int progress = 0;
		for (int i = 0; i < 180 && !latched(); i++)
		{
			progress = mission.goalProgress;
			Host.Frame();
		}
		Assert.True(latched());
		// The mission counts once, in the frame the jaw latches.
		Assert.Equal(progress + 1, mission.goalProgress);
		// Still held 0.2 s before its time is up, gone 0.2 s after.
		Run(Wait(seconds - 0.2f));
		Assert.True(latched());
		Run("wait 0.4");
		Assert.False(latched());
	}

	[Fact]
	public void PickupsAddACoinAKeyAndAShieldThatRunsOut()
	{
		StartRun();
		var pickups = new[] { Place("coinObj", 10f), Place("keyObj", 12f), Place("pickupObjs", 14f) };
		int coins = GameData.coinCount, keys = GameData.keyCount;
		// Exactly one coin gained in the pickup's frame, and the saved coin count rises with it.
		Assert.Equal(1, PickUp(pickups[0]));
		Assert.Equal(coins + 1, GameData.coinCount);
		PickUp(pickups[1]);
		Assert.Equal(keys + 1, GameData.keyCount);
		PickUp(pickups[2]);
		Assert.True(car.HasShield());
		Run("wait 0.1");
		Assert.Equal(GameData.gamePlayCoins.ToString(), Shown("CoinsText"));
		var meter = Field<Image>(Find<PowerupUIElement>(), "meter");
		Assert.Equal("SHIELDMeter", meter.transform.parent.name);
		Run("wait 3");
		// Half full at 3 s and empty by 6 s, so the shield lasts about 6 s here.
		Assert.InRange(meter.fillAmount, 0.4f, 0.6f);
		Run("wait 3");
		Assert.False(car.HasShield());
		Assert.Equal(0f, meter.fillAmount);
		NoScriptErrors();
	}

	[Fact]
	public void AShieldKeepsTheSpeedAndHoldsTheTornadoInACrash()
	{
		StartRun();
		Place("pickupObjs", 10f);
		Run("wait 1");
		var crash = CrashInto(Place("hayObjs", 15f).GetComponent<Obstacle>());
		// With the shield picked up at 10, the bale at 15 leaves the speed within 5% and barely
		// moves the tornado.
		Assert.InRange(crash[0], 0.95f, 1.05f);
		Assert.InRange(crash[1], 0f, 0.5f);
	}

	[Fact]
	public void AShieldLastsForItsLevel()
	{
		GameData.shieldLevel = 9;   // past the last level: the last level's 12 s
		StartRun();
		Place("pickupObjs", 10f);
		// The timing starts only once the shield is on.
		for (int i = 0; i < 120 && !car.HasShield(); i++) Host.Frame();
		// 11.8 s still shielded, 12.2 s not, bracketing the 12 s level.
		RunWithoutOtherPowerUps(11.8f);
		Assert.True(car.HasShield());
		RunWithoutOtherPowerUps(0.4f);
		Assert.False(car.HasShield());
	}

	[Fact]
	public void TheMagnetPullsInCoinsBesideTheCar()
	{
		StartRun();
		Place("pickupObjs", 10f, 0f, 2);
		for (int i = 0; i < 120 && !Field<bool>(car, "hasMagnet"); i++) Host.Frame();
		float start = Time.time;
		// A coin 8 to the side is still collected while the magnet is on.
		Assert.Equal(1, PickUp(Place("coinObj", 15f, 8f)));
		// Runs until 6.2 s after the magnet came on, by which time it must be off.
		RunWithoutOtherPowerUps(start + 6.2f - Time.time);
		Assert.False(Field<bool>(car, "hasMagnet"));
	}

	[Fact]
	public void TheRocketFliesTheCarOverTheTrackPastAirCoins()
	{
		StartRun();
		Place("pickupObjs", 10f, 0f, 1);
		Run("wait 1.5");
		Assert.True(Pickup.playerInAir);
		Assert.Contains(Object.FindObjectsOfType<Pickup>(), p => p.name == "AirCoin(Clone)");
		var node = Field<TrackNode>(car, "curNode");
		var track = node.GetPointOnSpline(node.GetProgressAlong(car.transform.position), out node);
		// Flies 3 to 5 above the track's spline point under the car.
		Assert.InRange(car.transform.position.y - track.y, 3f, 5f);
		Run("wait 5.5");
		Assert.False(Pickup.playerInAir);
		Assert.False(Field<bool>(car, "hasRocket"));
		// After the flight the car comes back down onto the road.
		Assert.True(LandsOnTheRoad());
	}
}
