// Placeholder prefabs: the track's pieces (fences, obstacles, crossings, animals, pickups, the barn) with the
// layers and colliders the game's raycasts and contacts expect, and the characters and vehicles registered in the
// stand-in Resources. Models are blank; menu models carry a TextMesh label so `show` names them.
using System;
using System.Collections.Generic;
using UnityEngine;
using static Placeholders;

public static class Prefabs
{
	/// <summary>
	/// id, the prefab name (which also becomes the object's name) and the display title.
	/// </summary>
	public struct Item
	{
		public string id, prefab, title;
		public Item(string id, string prefab, string title) { this.id = id; this.prefab = prefab; this.title = title; }
	}

	// Starter ids (GameData's defaults, the prize box's first tractor) and a few others, named as LoadedObject's directory names them.
	public static readonly Item[] Characters =
	{
		new Item("character_trucker", "03_Trucker", "Trucker"),
		new Item("character_cowgirl", "02_cowgirl", "Cowgirl"),
		new Item("character_buba", "01_Buba", "Bubba"),
		new Item("character_hillbilly", "04_Hillbilly", "Hillbilly"),
		new Item("character_granny", "07_Granny", "Granny"),
	};
	/// <summary>
	/// Each vehicle becomes two resources, a menu model and a gameplay vehicle. Both are named by
	/// its prefab name.
	/// </summary>
	public static readonly Item[] Vehicles =
	{
		new Item("vehicle_truck", "04_Truck", "Truck"),
		new Item("vehicle_tractor", "02_Tractor", "Tractor"),
		new Item("vehicle_bug", "01_VWBug", "VW Bug"),
		new Item("vehicle_dunebuggy", "03_DuneBuggy", "Dune Buggy"),
		new Item("vehicle_hummer", "Hummer", "Hummer"),
	};

	/// <summary>
	/// LayerMask.NameToLayer gives -1 for a name that is not a defined layer.
	/// </summary>
	public static int L(string layer) { return LayerMask.NameToLayer(layer); }
	/// <summary>
	/// Gives a bit mask as an int. Set converts it when the target field is a LayerMask.
	/// </summary>
	static int Mask(params string[] layers) { return LayerMask.GetMask(layers); }

	/// <summary>
	/// The layer is set before any child is added, so children that Obj makes later copy it.
	/// </summary>
	static GameObject Root(string name, string layer, params Type[] components)
	{
		var g = Prefab(name);
		g.layer = L(layer);
		foreach (var t in components) g.AddComponent(t);
		return g;
	}

	public static BoxCollider Box(GameObject g, Vector3 center, Vector3 size, bool trigger = false)
	{
		var b = g.AddComponent<BoxCollider>();
		b.center = center;
		b.size = size;
		b.isTrigger = trigger;
		return b;
	}

	/// <summary>
	/// The body is kinematic with no gravity, so it moves only where scripts move it.
	/// </summary>
	static Rigidbody Body(GameObject g)
	{
		var rb = g.AddComponent<Rigidbody>();
		rb.isKinematic = true;
		rb.useGravity = false;
		return rb;
	}

	/// <summary>
	/// The TextMesh is what show prints, under this object's name.
	/// </summary>
	static GameObject Label(Transform parent, string name, string text)
	{
		var g = Obj(name, parent);
		g.AddComponent<TextMesh>().text = text;
		return g;
	}

	// ---------- Resources: characters and vehicles ----------

	public static void RegisterResources()
	{
		foreach (var c in Characters) Host.RegisterResource("Prefabs/Characters", Character(c));
		foreach (var v in Vehicles)
		{
			// The menu model is on the Default layer and has LoadedObject only; the gameplay one
			// comes from Car.
			var menu = Root(v.prefab, "Default", typeof(LoadedObject));
			Loaded(menu, v);
			Obj("Model", menu.transform, typeof(MeshRenderer));
			Label(menu.transform, "VehicleModel", v.title);
			// Both resources use the same prefab name but sit under different folders.
			Host.RegisterResource("Prefabs/Vehicles/Menu", menu);
			Host.RegisterResource("Prefabs/Vehicles/Gameplay", Car(v));
		}
	}

	static LoadedObject Loaded(GameObject g, Item item)
	{
		// prefab is set to null through Set so that Fill leaves it empty. title and description
		// are plain strings assigned directly; Fill never touches strings.
		var lo = g.GetComponent<LoadedObject>().Set("id", item.id).Set("prefab", null);
		lo.title = item.title;
		lo.description = item.title;
		return lo;
	}

	static GameObject Character(Item c)
	{
		// The character root is on the Default layer with Animator, LoadedObject and Character.
		// Its model sits under a Main_CTRL rig child.
		var g = Root(c.prefab, "Default", typeof(Animator), typeof(LoadedObject), typeof(Character));
		Loaded(g, c);
		var rig = Obj("Main_CTRL", g.transform);
		Obj("Body", rig.transform, typeof(MeshRenderer));
		Label(g.transform, "CharacterModel", c.title);
		return g;
	}

	/// <summary>The gameplay vehicle: LoadedObject and Car on a Player-layer body with its box, wheels,
	/// the characters that can ride it (Car keeps the selected one), camera marks and engine sounds.</summary>
	static GameObject Car(Item v)
	{
		// The root is on the Player layer. Every child made below through Obj copies that layer.
		var g = Root(v.prefab, "Player", typeof(LoadedObject));
		Loaded(g, v);
		// The body is dynamic, unlike Body's kinematic one. Door hinges connect to it, so it must
		// exist before Door runs.
		g.AddComponent<Rigidbody>();
		// The body box is 2×3×4, centred 0.8 below the pivot, so it spans y −2.3 to 0.7.
		Box(g, new Vector3(0f, -0.8f, 0f), new Vector3(2f, 3f, 4f));
		var wheels = new List<WheelCollider>();
		// The first two positions are at z +1.3 (front) and the last two at z −1.3. Their order in
		// wheels is what frontWheels and driveWheels pick from below.
		foreach (var w in new[] { new Vector3(-0.9f, -1.6f, 1.3f), new Vector3(0.9f, -1.6f, 1.3f), new Vector3(-0.9f, -1.6f, -1.3f), new Vector3(0.9f, -1.6f, -1.3f) })
		{
			var wg = Obj("Wheel", g.transform, typeof(WheelCollider));
			wg.transform.localPosition = w;
			wheels.Add(wg.GetComponent<WheelCollider>());
			var model = Obj("WheelModel", wg.transform, typeof(MeshRenderer), typeof(AudioSource));
			var screech = model.GetComponent<AudioSource>();
			screech.clip = AudioClip.Create("TireScreech", 44100, 1, 44100, false);
			screech.loop = true;
			// wheels[wheels.Count - 1] is the collider added in this same pass, so each model is
			// bound to its own wheel.
			model.AddComponent<WheelModel>().Set("wheelCollider", wheels[wheels.Count - 1]).Set("tireScreech", screech);
		}
		var characters = Obj("Characters", g.transform);
		foreach (var c in Characters)
		{
			// Each character gets one copy, all on the same local seat, under a single Characters
			// parent.
			var cg = Obj(c.prefab, characters.transform, typeof(Animator), typeof(LoadedObject), typeof(Character));
			cg.transform.localPosition = new Vector3(-0.4f, 0.2f, 0.2f);
			Loaded(cg, c);
			Obj("Body", cg.transform, typeof(MeshRenderer));
		}
		Obj("Body", g.transform, typeof(MeshRenderer));
		// −1 makes the left door and +1 the right door.
		foreach (float side in new[] { -1f, 1f }) Door(g, side);
		var centerOfMass = Obj("CenterOfMass", g.transform);
		centerOfMass.transform.localPosition = new Vector3(0f, -1f, 0f);
		var cameraStart = Obj("CameraStart", g.transform);
		cameraStart.transform.localPosition = new Vector3(0f, 8f, -18f);
		var cameraFollow = Obj("CameraFollow", g.transform);
		cameraFollow.transform.localPosition = new Vector3(0f, 5f, -11f);
		g.AddComponent<Car>()
			.Set("verticalOffset", 3f)
			.Set("frontWheels", new[] { wheels[0], wheels[1] })
			.Set("driveWheels", new[] { wheels[2], wheels[3] })
			.Set("maxSteerAngle", 30f).Set("driveTorque", 200f).Set("steerRate", 90f).Set("maxDriveTorque", 800f)
			.Set("maxPitch", 15f).Set("maxRoll", 15f).Set("maxYaw", 30f).Set("extraTurnForceMultiplier", 1.5f)
			.Set("centerOfMass", centerOfMass.transform)
			.Set("characters", characters)
			.Set("cameraStartTransform", cameraStart.transform)
			.Set("cameraFollowTransform", cameraFollow.transform)
			.Set("engineLoop", Obj("EngineLoop", g.transform, typeof(AudioSource)).GetComponent<AudioSource>())
			.Set("impactSound", Obj("ImpactSound", g.transform, typeof(AudioSource)).GetComponent<AudioSource>());
		return g;
	}

	/// <summary>A door of the vehicle on its hinge to the body, with the sound it makes at either limit; the right
	/// one is hinged the other way.</summary>
	static void Door(GameObject car, float side)
	{
		var g = Obj(side < 0f ? "DoorLeft" : "DoorRight", car.transform, typeof(Rigidbody), typeof(HingeJoint), typeof(AudioSource));
		// x equals side, putting each door one unit to the left or right of the body.
		g.transform.localPosition = new Vector3(side, 0f, 0.6f);
		var hinge = g.GetComponent<HingeJoint>();
		// Connects to the Rigidbody that Car added to the vehicle root.
		hinge.connectedBody = car.GetComponent<Rigidbody>();
		// The door swings between 0 and 70 degrees.
		hinge.limits = new JointLimits { min = 0f, max = 70f };
		// reverse is true only for the right door (side +1).
		g.AddComponent<CarDoor>().Set("hingeJoint", hinge).Set("audioSource", g.GetComponent<AudioSource>()).Set("reverse", side > 0f);
	}

	// ---------- track pieces ----------

	static T Obstacle<T>(string name, MissionGoal goal, float slow, Vector3 size, bool snap = true, bool playerTriggered = true) where T : Obstacle
	{
		// The root is on the Obstacle layer with a kinematic body.
		var g = Root(name, "Obstacle");
		Body(g);
		// The box sits on the pivot. For example, the hay bale's size (2, 3.5, 1.5) gives centre y
		// 1.75, so it spans y 0 to 3.5.
		var col = Box(g, new Vector3(0f, size.y / 2f, 0f), size);
		// intersectionMask covers the Obstacle layer, the same layer this root is on.
		return g.AddComponent<T>()
			.Set("playerTriggered", playerTriggered).Set("snapToSurface", snap)
			.Set("surfaceMask", Mask("Track", "Water")).Set("slowingFactor", slow).Set("missionGoalType", goal)
			.Set("intersectionCollider", col).Set("intersectionMask", Mask("Obstacle"));
	}

	static GameObject Obstacle(string name, MissionGoal goal, float slow, Vector3 size, bool playerTriggered = true)
	{
		// snapToSurface is always true here, and the fifth argument is playerTriggered. In the
		// generic form, the fifth argument is snap.
		return Obstacle<Obstacle>(name, goal, slow, size, true, playerTriggered).gameObject;
	}

	// Set dressing: no collider, instantiated directly.
	static GameObject Dressing(string name)
	{
		var g = Root(name, "Default");
		Obj("Model", g.transform, typeof(MeshRenderer));
		return g;
	}

	/// <summary>An animal: a trigger on its root (what the car hits, what other animals steer clear of), a
	/// ragdoll body below it, and the hop transform.</summary>
	static T Animal<T>(string name, MissionGoal goal, float slow, Vector3 size) where T : Animal
	{
		// The root is on the AnimalTrigger layer and carries a full-size trigger.
		var g = Root(name, "AnimalTrigger");
		var col = Box(g, new Vector3(0f, size.y / 2f, 0f), size, true);
		var body = Obj("Body", g.transform);
		// Obj copied AnimalTrigger from the root, so the body's layer is replaced afterwards.
		body.layer = L("Animals");
		var rb = Body(body);
		// The box is 80% of size but still centred at the full half height. For Cow (1.5, 3, 2.5),
		// that gives a 1.2×2.4×2 box at y 1.5.
		Box(body, new Vector3(0f, size.y / 2f, 0f), size * 0.8f);
		var hop = Obj("Model", g.transform, typeof(MeshRenderer));
		return g.AddComponent<T>()
			.Set("snapToSurface", true).Set("surfaceMask", Mask("Track", "Water"))
			.Set("slowingFactor", slow).Set("mainRigidbody", rb).Set("missionGoalType", goal)
			.Set("movementCastMask", Mask("Obstacle")).Set("hopTransform", hop.transform)
			.Set("hopDist", 1.5f).Set("hopSpeed", 2f)
			.Set("intersectionCollider", col).Set("intersectionMask", Mask("Obstacle"))
			.Set("waterRipple", null).Set("creatorNode", null);
	}

	static GameObject Pickup(string name, Pickup.PickupType type, bool air)
	{
		// Coins go on the Coins layer; keys and power-ups go on Pickups.
		var g = Root(name, type == global::Pickup.PickupType.COIN ? "Coins" : "Pickups");
		// The trigger is 2×3×2, centred at y 1.5, so it spans from the ground to a height of 3.
		var col = Box(g, new Vector3(0f, 1.5f, 0f), new Vector3(2f, 3f, 2f), true);
		var model = Obj("Model", g.transform, typeof(MeshRenderer));
		model.transform.localPosition = new Vector3(0f, 1.5f, 0f);
		g.AddComponent<Pickup>()
			.Set("pickupType", type).Set("pickupTransform", model.transform)
			.Set("durations", new[] { 6f, 8f, 10f, 12f }).Set("airPickup", air)
			.Set("intersectionCollider", col).Set("intersectionMask", Mask("Obstacle"));
		return g;
	}

	static BridgeComponent Piece(string name)
	{
		var g = Root(name, "Default");
		Obj("Model", g.transform, typeof(MeshRenderer));
		var end = Obj("End", g.transform);
		// The End marker is one unit forward of the piece's pivot. It is set as endTransform.
		end.transform.localPosition = Vector3.forward;
		return g.AddComponent<BridgeComponent>().Set("endTransform", end.transform);
	}

	static Bridge Bridge(string name, GameObject train, GameObject coin)
	{
		var g = Root(name, "Track", typeof(MeshCollider));
		// A blocker prefab is made for every bridge, but it is passed as blockerObj only when a
		// train is given.
		var blocker = Root(name + "Blocker", "Ignore Raycast", typeof(InvisibleWall));
		Box(blocker, Vector3.zero, Vector3.one, true);
		return g.AddComponent<Bridge>()
			.Set("pillars", new[] { Piece("Pillar") }).Set("boards", new[] { Piece("Board") }).Set("frames", new[] { Piece("Frame") })
			.Set("endPoint", Dressing(name + "End"))
			.Set("trainObj", train).Set("blockerObj", train != null ? blocker.GetComponent<InvisibleWall>() : null)
			.Set("coinObj", coin);
	}

	static GameObject Train()
	{
		var g = Root("Train", "Obstacle", typeof(Train));
		g.GetComponent<Train>().Set("horn", Obj("Horn", g.transform, typeof(AudioSource)).GetComponent<AudioSource>());
		for (int i = 0; i < 3; i++)
		{
			var car = Obj("TrainCar", g.transform);
			// Three cars, 9 apart: z 0, −9 and −18.
			car.transform.localPosition = new Vector3(0f, 0f, -9f * i);
			Body(car);
			var col = Box(car, new Vector3(0f, 2f, 0f), new Vector3(3f, 4f, 8f));
			// Each car is its own Obstacle. intersectionMask 0 converts to a LayerMask with no
			// layers.
			car.AddComponent<Obstacle>()
				.Set("playerTriggered", true).Set("slowingFactor", 1f).Set("missionGoalType", MissionGoal.TRAIN)
				.Set("intersectionCollider", col).Set("intersectionMask", 0);
			Obj("Wheel", car.transform, typeof(Wheel));
		}
		return g;
	}

	static Barn Barn(GameObject coin, GameObject[] pickups, GameObject chicken, GameObject pig, GameObject cow, GameObject sheep,
		FencePost post, FenceBoard board, GameObject hay, GameObject wagon)
	{
		var g = Root("Barn", "Default", typeof(Animator));
		var building = Obj("Building", g.transform);
		// The building stands 22 units forward of the barn root.
		building.transform.localPosition = new Vector3(0f, 0f, 22f);
		Obj("Roof", building.transform, typeof(MeshRenderer));
		var trigger = Obj("BarnTrigger", building.transform);
		// The trigger's layer replaces the Default layer copied from the building.
		trigger.layer = L("BarnTrigger");
		Box(trigger, new Vector3(0f, 4f, 0f), new Vector3(12f, 8f, 10f), true);
		var doors = new List<HingeJoint>();
		// Two doors at x −1.5 and +1.5, 5 units in front of the building's centre, on the Obstacle
		// layer.
		foreach (float x in new[] { -1.5f, 1.5f })
		{
			var door = Obj("Door", building.transform);
			door.layer = L("Obstacle");
			door.transform.localPosition = new Vector3(x, 0f, -5f);
			// The doors' Rigidbodies are not kinematic but use no gravity.
			door.AddComponent<Rigidbody>().useGravity = false;
			Box(door, new Vector3(0f, 2f, 0f), new Vector3(3f, 4f, 0.3f));
			doors.Add(door.AddComponent<HingeJoint>());
			door.AddComponent<BarnDoor>();
		}
		// Three posts per row at z 4, 9 and 14. The left, middle and right rows sit at x −7, 0 and
		// 7.
		Transform[] Row(string side, float x)
		{
			var r = new Transform[3];
			for (int i = 0; i < 3; i++)
			{
				r[i] = Obj("Post" + side + i, g.transform).transform;
				r[i].localPosition = new Vector3(x, 0f, 4f + 5f * i);
			}
			return r;
		}
		var jump = Obj("Jump", g.transform);
		jump.transform.localPosition = new Vector3(0f, 0f, 12f);
		// The jump object starts inactive.
		jump.SetActive(false);
		var pickupPosition = Obj("PickupPosition", g.transform);
		pickupPosition.transform.localPosition = new Vector3(0f, 0f, 14f);
		return g.AddComponent<Barn>()
			.Set("barnTransform", building.transform).Set("doorHinges", doors.ToArray())
			.Set("fencePostOptions_left", Row("L", -7f)).Set("fencePostOptions_middle", Row("M", 0f)).Set("fencePostOptions_right", Row("R", 7f))
			.Set("fencePostPrefabs", new[] { post }).Set("fenceBoardPrefabs", new[] { board })
			.Set("coinPrefab", coin).Set("jump", jump).Set("pickupPrefabs", pickups).Set("pickupPosition", pickupPosition.transform)
			.Set("chickenPrefab", chicken).Set("pigPrefab", pig).Set("cowPrefab", cow).Set("sheepPrefab", sheep)
			.Set("hayPrefab", hay).Set("wagonPrefab", wagon)
			.Set("sideRamps_left", new[] { Obj("RampLeft", g.transform) }).Set("sideRamps_right", new[] { Obj("RampRight", g.transform) });
	}

	/// <summary>Gives the scene's first track node its prefabs (made once per Register): what CreateNext copies
	/// to every node after it.</summary>
	public static void TrackPieces(TrackNode node)
	{
		// The pieces are made on the first call and shared by later calls until Forget clears
		// them.
		if (pieces == null) pieces = MakePieces();
		// Each key names a TrackNode field. Because Set records it, Fill leaves it as given,
		// including debugObj, which stays null.
		foreach (var kv in pieces) node.Set(kv.Key, kv.Value);
	}

	static Dictionary<string, object> pieces;
	public static void Forget() { pieces = null; }

	static Dictionary<string, object> MakePieces()
	{
		// false here is snap: fence posts and boards do not snap to the surface but stay
		// player-triggered.
		var post = Obstacle<FencePost>("FencePost", MissionGoal.FENCE, 0.2f, new Vector3(0.4f, 3f, 0.4f), false);
		var tallPost = Obstacle<FencePost>("TallFencePost", MissionGoal.FENCE, 0.2f, new Vector3(0.4f, 4f, 0.4f), false);
		var board = Obstacle<FenceBoard>("FenceBoard", MissionGoal.FENCE, 0.1f, new Vector3(0.1f, 0.6f, 1f), false);
		// The board's collider is recentred on its pivot instead of sitting on it.
		board.GetComponent<BoxCollider>().center = Vector3.zero;

		var hay = Obstacle("HayBale", MissionGoal.HAY, 0.35f, new Vector3(2f, 3.5f, 1.5f));
		var wagon = Obstacle("Wagon", MissionGoal.WAGON, 0.5f, new Vector3(2.5f, 3.5f, 4f));
		// A Load child carries a ModularPiece with probability 0.5.
		Obj("Load", wagon.transform).AddComponent<ModularPiece>().Set("probability", 0.5f);
		var sign = Obstacle("Sign", MissionGoal.SIGN, 0.2f, new Vector3(1f, 3.5f, 0.3f));
		var tree = Obstacle("AppleTree", MissionGoal.APPLETREE, 0.5f, new Vector3(2f, 5f, 2f));
		// The crown is 4 units up and carries a WindWaver.
		Obj("Crown", tree.transform, typeof(WindWaver)).transform.localPosition = new Vector3(0f, 4f, 0f);
		var corn = Obstacle("Corn", MissionGoal.CORN, 0.1f, new Vector3(1f, 3.5f, 1f));
		// false here is playerTriggered, for the rock and the windmill.
		var rock = Obstacle("Rock", MissionGoal.NONE, 0.4f, new Vector3(2f, 3f, 2f), false);
		var windmill = Obstacle("Windmill", MissionGoal.NONE, 0.8f, new Vector3(3f, 8f, 3f), false);
		var trainSign = Obstacle("TrainSign", MissionGoal.SIGN, 0.3f, new Vector3(0.5f, 3.5f, 0.5f));
		var trainCrossing = Obstacle("TrainCrossing", MissionGoal.SIGN, 0.4f, new Vector3(1f, 4f, 0.5f));
		var trainDing = Dressing("TrainDing");
		trainDing.AddComponent<AudioSource>();
		GameObject grass = Dressing("Grass"), flowers = Dressing("Flowers"), bush = Dressing("Bush"), reeds = Dressing("Reeds");

		var cow = Animal<Animal>("Cow", MissionGoal.COW, 0.6f, new Vector3(1.5f, 3f, 2.5f)).gameObject;
		var sheep = Animal<Animal>("Sheep", MissionGoal.SHEEP, 0.4f, new Vector3(1f, 2.5f, 1.5f)).gameObject;
		var pig = Animal<Animal>("Pig", MissionGoal.PIG, 0.4f, new Vector3(1f, 2.5f, 1.5f)).gameObject;
		var chicken = Animal<Animal>("Chicken", MissionGoal.CHICKEN, 0.1f, new Vector3(0.8f, 2.5f, 0.8f)).gameObject;
		var rabbit = Animal<Animal>("Rabbit", MissionGoal.RABBIT, 0.1f, new Vector3(0.8f, 2.5f, 0.8f)).gameObject;
		var frog = Animal<Animal>("Frog", MissionGoal.FROG, 0.1f, new Vector3(0.8f, 2.5f, 0.8f)).gameObject;
		// The frog's ripple is a separate prefab with DestroyAfter set to 1.
		frog.GetComponent<Animal>().Set("waterRipple", Root("WaterRipple", "Default").AddComponent<DestroyAfter>().Set("after", 1f));
		var dog = Animal<Dog>("Dog", MissionGoal.DOG, 0.3f, new Vector3(1f, 2.5f, 1.5f))
			.Set("aggroHopDist", 3f).Set("aggroHopSpeed", 4f).Set("aggroHopHeight", 0.5f).Set("aggroBigPauseProb", 0.1f).gameObject;
		var crow = Animal<Crow>("Crow", MissionGoal.CROW, 0.1f, new Vector3(0.8f, 2.5f, 0.8f));
		// The Animation gets no clip here; Fill gives it a half-second blank one.
		crow.Set("flyAnim", Obj("Wings", crow.transform, typeof(Animation)).GetComponent<Animation>());
		var alligator = Animal<Alligator>("Alligator", MissionGoal.ALLIGATOR, 0.5f, new Vector3(1.2f, 2.5f, 3f));
		var mouth = Obj("Mouth", alligator.transform);
		mouth.transform.localPosition = new Vector3(0f, 0.5f, 1.5f);
		// The mouth has its own kinematic body, apart from the alligator's main body.
		alligator.Set("mouthRigidbody", Body(mouth)).Set("mouthTransform", mouth.transform)
			.Set("ripples", Obj("Ripples", alligator.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>());

		var coin = Pickup("Coin", global::Pickup.PickupType.COIN, false);
		var airCoin = Pickup("AirCoin", global::Pickup.PickupType.COIN, true);
		var key = Pickup("Key", global::Pickup.PickupType.KEY, false);
		// The same three power-ups go to the barn and to pickupObjs.
		var powerups = new[] { Pickup("Shield", global::Pickup.PickupType.SHIELD, false), Pickup("Rocket", global::Pickup.PickupType.ROCKET, false), Pickup("Magnet", global::Pickup.PickupType.MAGNET, false) };

		// The water root is on the Water layer, which every surfaceMask above includes.
		var water = Root("Water", "Water", typeof(MeshFilter), typeof(MeshCollider), typeof(Water));
		water.AddComponent<ExpandMeshBounds>().Set("expansionFactor", 2f);
		// The barn is built last because it takes the coin, the power-ups, four animals and the
		// fence, hay and wagon prefabs made above.
		var barn = Barn(coin, powerups, chicken, pig, cow, sheep, post, board, hay, wagon);

		return new Dictionary<string, object>
		{
			{ "fencePostObj", new[] { post } }, { "tallFencePostObj", tallPost }, { "fenceBoardObj", new[] { board } },
			{ "waterObj", water.GetComponent<Water>() }, { "bridgeObj", Bridge("RiverBridge", null, coin) },
			{ "insideObjs", new[] { hay, wagon, sign, hay } }, { "outsideObjs", new[] { rock, tree } },
			{ "waterObjs", new[] { reeds, alligator.gameObject, frog } }, { "cornObj", corn }, { "rockObjs", new[] { rock } },
			{ "windmillObj", windmill }, { "trainTracksObj", Bridge("TrainTracks", Train(), null) },
			{ "trainSignObj", trainSign }, { "trainCrossingObj", trainCrossing },
			{ "insideSetDressings", new[] { grass, flowers } }, { "outsideSetDressings", new[] { grass, bush, flowers } },
			{ "largeObjs", new[] { tree } }, { "hayObjs", new[] { hay } }, { "debugObj", null },
			{ "meadowAnimals", new[] { cow, sheep, pig, dog, chicken } },
			{ "meadowObjs", new[] { grass, flowers, bush, grass, flowers, bush, grass, hay } },
			{ "wheatAnimals", new[] { rabbit, crow.gameObject, chicken } },
			{ "airCoinObj", airCoin }, { "coinObj", coin }, { "pickupObjs", powerups }, { "keyObj", key },
			{ "haySetDressings", new[] { grass } }, { "trainDingObj", trainDing }, { "barnPrefab", barn }, { "treePrefab", tree },
		};
	}
}
