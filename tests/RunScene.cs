// The run's scene for the tests: the game, the track with its blocks and pools, the player's object, the puppy, the camera and the UI a run touches.
using System;
using System.Collections.Generic;
using UnityEngine;
using TorroVex;
using TorroVex.Shop;

/// <summary>
/// Build() makes the scene of one run on top of TestScene.Managers(); Start() starts a run. The
/// block is 20 long, three lanes wide (x -1.2, 0, 1.2), with the layers "Ground", "BonusFruits"
/// (three fruits in the middle lane at z 6, 8, 10), "BonusCoins" (three coins at z 12, 14, 16)
/// and "Obstacle" (a box in the middle lane at z 14), shown by the configurations "Empty"
/// (Relax), "Bonuses" and "Obstacle"; Layout() keeps only some of them.
/// </summary>
public static class RunScene
{
	/// <summary>
	/// Layer indices looked up by name in Build. Elsewhere they are turned into one-bit masks with
	/// 1 &lt;&lt; layer, or put on objects as their layer. Build sets them before building the
	/// player and the track, which read them.
	/// </summary>
	public static int GroundLayer;
	public static int ObstacleLayer;
	public static int BonusLayer;

	/// <summary>
	/// Each call to Build overwrites these fields, so tests always reach the objects of the latest
	/// Build.
	/// </summary>
	public static StrawberryGame Game;
	public static StrawberryTrack Track;
	public static StrawberryWorldData WorldData;
	public static StrawberryEnvData[] Environments;
	public static StrawberryBlocksSet BlocksSet;
	public static StrawberryBlock Block;
	public static StrawberryBlock TutorialBlock;
	public static StrawberryPlayer Player;
	public static StrawberryCharacter Character;
	public static StrawberryPuppy Puppy;
	public static StrawberryCamera PlayerCamera;
	public static StrawberryTutorialManager TutorialManager;
	public static UIManager UI;
	public static UIIngamePage IngamePage;
	public static GameObject SaveMePopup;
	public static UIButton SaveMeBuyButton;
	public static UISaveMeFlash SaveMeFlash;
	public static RuntimeAnimatorController DressController;
	public static RuntimeAnimatorController PuppyController;

	public static GameObject Build()
	{
		return Build(false);
	}

	/// <summary>
	/// The managers object (TestScene.Managers) and the run's objects, awake; the first frame has
	/// not run yet, so pools, layouts and environments may still be changed.
	/// </summary>
	public static GameObject Build(bool ingameTutorial)
	{
		// True is stored as 0 and false as 1. It is written before TestScene.Managers() and before
		// any of the run's objects are made.
		EncryptedPlayerPrefs.SetInt("ingameTutorialActive", ingameTutorial ? 0 : 1);
		GameObject managers = TestScene.Managers();

		GroundLayer = LayerMask.NameToLayer("Ground");
		ObstacleLayer = LayerMask.NameToLayer("Obstacles");
		BonusLayer = LayerMask.NameToLayer("Bonuses");
		// BuildControllers runs before any level can load, since LoadLevel hands out
		// DressController and PuppyController.
		Engine.LevelLoader = LoadLevel;
		BuildControllers();

		// The Game object stays inactive until its player and camera are assigned below, so
		// StrawberryGame wakes only once those are set.
		GameObject gameGO = new GameObject("Game");
		gameGO.SetActive(false);
		Game = gameGO.AddComponent<StrawberryGame>();
		new GameObject("Recipes").AddComponent<StrawberryRecipesManager>();
		BuildTutorialManager();

		// Order matters: the camera and the track read Player, so BuildPlayer runs first.
		BuildPlayer();
		BuildCamera();
		BuildTrack();
		BuildUI();

		Game.player = Player;
		Game.playerCamera = PlayerCamera;
		// Activation wakes each object in this order: game, player, puppy, camera, track, UI. No
		// frame is stepped here.
		gameGO.SetActive(true);
		Player.gameObject.SetActive(true);
		Puppy.gameObject.SetActive(true);
		PlayerCamera.gameObject.SetActive(true);
		Track.gameObject.SetActive(true);
		UI.gameObject.SetActive(true);
		return managers;
	}

	/// <summary>
	/// Keeps only the block configurations of these names (before the first block is built).
	/// </summary>
	public static void Layout(params string[] confNames)
	{
		// The block's own order is kept, not the argument order. Layout("Obstacle", "Empty")
		// leaves [Empty, Obstacle]. Names matching no configuration are ignored, and no names at
		// all leave none. Only Block is filtered; TutorialBlock keeps all eight configurations.
		List<NeverendingBlockConf> kept = new List<NeverendingBlockConf>();
		foreach (NeverendingBlockConf conf in Block.data.configurations)
		{
			if (Array.IndexOf(confNames, conf.name) > -1)
				kept.Add(conf);
		}
		Block.data.configurations = kept.ToArray();
	}

	/// <summary>
	/// Starts a run as the start page does (the in-game page shown, then StartGame) and runs frames
	/// until the character runs; with the start scene, until it has ended.
	/// </summary>
	public static void Start(bool withStartScene)
	{
		// The in-game page is shown before StartGame, the same order the start page uses.
		UI.GoToPage("IngamePage");
		Game.StartGame(withStartScene);
		// If the run is not running straight within 600 frames, this returns without error, so the
		// test itself has to check the state.
		RunUntilRunning(600);
	}

	public static void Start()
	{
		Start(false);
	}

	public static void RunUntilRunning(int maxFrames)
	{
		// Each Step is one frame. The loop stops on the first frame where the game is running and
		// the character is in RunningStraight.
		for (int i = 0; i < maxFrames; i++)
		{
			Engine.Step();
			if (Game.IsRunning() && Character.GetState() == StrawberryCharacter.State.RunningStraight)
				return;
		}
	}

	/// <summary>
	/// A swipe of 80 pixels from the screen's middle (direction (0,1) is up), over three frames.
	/// </summary>
	public static void Swipe(Vector2 direction)
	{
		// With a 1024×768 screen, from is (512, 384). Direction (1, 0) gives to = (592, 384) and a
		// moved delta of (80, 0). The direction is not normalized, so (0, 2) swipes 160 pixels.
		Vector2 from = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
		Vector2 to = from + direction * 80.0f;
		Engine.SetTouches(new Touch(0, from, Vector2.zero, TouchPhase.Began));
		Engine.Step();
		Engine.SetTouches(new Touch(0, to, to - from, TouchPhase.Moved));
		Engine.Step();
		Engine.SetTouches(new Touch(0, to, Vector2.zero, TouchPhase.Ended));
		Engine.Step();
		// Clearing the touches after the Ended frame keeps later frames from seeing any touch.
		Engine.SetTouches();
	}

	/// <summary>
	/// An inactive prefab for a pool of the world data (add components, then AddPoolObject).
	/// </summary>
	public static StrawberryPoolObject PoolPrefab(StrawberryObjects kind)
	{
		// The prefab is named after the enum value and left inactive, so components added to it
		// later are not woken.
		GameObject go = new GameObject(kind.ToString());
		go.SetActive(false);
		StrawberryPoolObject obj = go.AddComponent<StrawberryPoolObject>();
		obj.objectType = kind;
		return obj;
	}

	public static void AddPoolObject(StrawberryPoolObject prefab)
	{
		// Array.Resize makes a new array, so the result must be assigned back to
		// WorldData.poolObjects for the addition to take effect.
		NeverendingPoolObject<StrawberryObjects>[] objects = WorldData.poolObjects;
		Array.Resize(ref objects, objects.Length + 1);
		objects[objects.Length - 1] = prefab;
		WorldData.poolObjects = objects;
	}

	/// <summary>
	/// A new layer of the normal block, its root under the block; returns the root.
	/// </summary>
	public static Transform AddLayer(string layerName)
	{
		// The new layer's index is its position in layers; with the four default layers, the first
		// added layer gets 4. LayerRoot stores that same index. No configuration includes the
		// layer until AddConfiguration names it.
		string[] layers = Block.data.layers;
		Array.Resize(ref layers, layers.Length + 1);
		layers[layers.Length - 1] = layerName;
		Block.data.layers = layers;
		return LayerRoot(Block.transform, layerName, layers.Length - 1);
	}

	public static void AddConfiguration(string confName, int flags, params string[] layerNames)
	{
		// Conf resolves names through the block data's layer list, so a layer must already exist
		// (AddLayer) before a configuration names it.
		NeverendingBlockConf[] confs = Block.data.configurations;
		Array.Resize(ref confs, confs.Length + 1);
		confs[confs.Length - 1] = Conf(Block.data, confName, flags, layerNames);
		Block.data.configurations = confs;
	}

	/// <summary>
	/// A pick-up on a layer of a block: its trigger, shadow and placeholder for a visual of kind.
	/// </summary>
	public static StrawberryBonus AddBonus(Transform layerRoot, StrawberryBonus.Type type, StrawberryObjects visual, Vector3 localPosition)
	{
		// The object is named "Bonus" plus the type, for example "BonusCoin". The SphereCollider
		// and StrawberryPlaceholder are not added here; they are read from the object after
		// StrawberryBonus is added.
		GameObject go = new GameObject("Bonus" + type);
		go.layer = BonusLayer;
		go.transform.parent = layerRoot;
		go.transform.localPosition = localPosition;
		StrawberryBonus bonus = go.AddComponent<StrawberryBonus>();
		bonus.type = type;
		// One-bit mask of the ground layer, the same layer the block's Floor is put on.
		bonus.shadowGround = 1 << GroundLayer;
		bonus.shadow = Child(go.transform, "Shadow").transform;
		SphereCollider sphere = go.GetComponent<SphereCollider>();
		// The sphere is centred on the bonus. At localPosition y 0.5 with radius 0.5, it spans y 0
		// to 1 above the layer root, resting on the floor's top face.
		sphere.isTrigger = true;
		sphere.radius = 0.5f;
		go.GetComponent<StrawberryPlaceholder>().objectType = visual;
		return bonus;
	}

	// ---- the track ----

	static void BuildTrack()
	{
		// Inactive until Build activates it, after Player and the world, environment and block
		// data are all assigned.
		GameObject go = new GameObject("Track");
		go.SetActive(false);
		Track = go.AddComponent<StrawberryTrack>();
		Track.player = Player;
		Track.timedBonuses = new StrawberryTrack.TimedBonus[0];
		Track.butterfliesGround = 1 << GroundLayer;

		WorldData = ScriptableObject.CreateInstance<StrawberryWorldData>();
		WorldData.structuresMaterial = new Material();
		WorldData.trailMaterial = new Material();
		// One fruit entry per FruitType value. Each gets its own prefab, and all of them are of
		// the BonusFruit kind.
		FruitType[] fruits = (FruitType[])Enum.GetValues(typeof(FruitType));
		WorldData.fruitsData = new WorldFruitData[fruits.Length];
		for (int i = 0; i < fruits.Length; i++)
		{
			WorldData.fruitsData[i] = new WorldFruitData();
			WorldData.fruitsData[i].fruitType = fruits[i];
			WorldData.fruitsData[i].fruitBonus = BonusVisual(StrawberryObjects.BonusFruit);
		}
		// The pool starts empty and then receives three prefabs: the coin visual, the bonus-taken
		// effect and the butterflies. Fruit visuals live in fruitsData instead.
		WorldData.poolObjects = new NeverendingPoolObject<StrawberryObjects>[0];
		AddPoolObject(BonusVisual(StrawberryObjects.BonusCoin));
		StrawberryPoolObject fx = PoolPrefab(StrawberryObjects.FxBonusTaken);
		fx.gameObject.AddComponent<ParticleSystem>();
		AddPoolObject(fx);
		StrawberryPoolObject butterflies = PoolPrefab(StrawberryObjects.Butterflies);
		butterflies.gameObject.AddComponent<Animation>();
		butterflies.gameObject.AddComponent<StrawberryButterflies>().clip = "fly";
		AddPoolObject(butterflies);
		Track.worlds = new NeverendingWorldData<StrawberryWorld, StrawberryEnv, StrawberryObjects>[] { WorldData };

		// One environment asset per StrawberryEnv value, with its id and name taken from the enum
		// value. They are exposed in Environments so tests can change them before the first frame.
		StrawberryEnv[] envs = (StrawberryEnv[])Enum.GetValues(typeof(StrawberryEnv));
		Environments = new StrawberryEnvData[envs.Length];
		for (int i = 0; i < envs.Length; i++)
		{
			Environments[i] = ScriptableObject.CreateInstance<StrawberryEnvData>();
			Environments[i].id = envs[i];
			Environments[i].name = envs[i].ToString();
		}
		Track.environments = Environments;

		Block = BuildBlock();
		TutorialBlock = BuildTutorialBlock();
		BlocksSet = ScriptableObject.CreateInstance<StrawberryBlocksSet>();
		// Both blocks go into a single set, with the normal block first.
		BlocksSet.blocks = new GameObject[] { Block.gameObject, TutorialBlock.gameObject };
		Track.blocks = new NeverendingBlocksSet<StrawberryWorld, StrawberryEnv, StrawberryBlockData>[] { BlocksSet };
	}

	static StrawberryPoolObject BonusVisual(StrawberryObjects kind)
	{
		StrawberryPoolObject obj = PoolPrefab(kind);
		obj.gameObject.AddComponent<StrawberryBonusGfx>();
		return obj;
	}

	static StrawberryBlock NewBlock(string dataName, string[] layers)
	{
		// Inactive, like the other prefabs, so components added later are not woken.
		GameObject go = new GameObject(dataName);
		go.SetActive(false);
		StrawberryBlockData data = ScriptableObject.CreateInstance<StrawberryBlockData>();
		data.name = dataName;
		data.layers = layers;
		StrawberryBlock block = go.AddComponent<StrawberryBlock>();
		block.data = data;
		block.anchors = new Transform[] { Child(go.transform, "Anchor").transform };
		// The anchor at z 20 is what makes the block 20 long.
		block.anchors[0].localPosition = new Vector3(0, 0, 20);

		// Ground is index 0, so every layers array passed here must start with "Ground", as both
		// callers' arrays do.
		Transform ground = LayerRoot(go.transform, "Ground", 0);
		GameObject floor = Child(ground, "Floor");
		floor.layer = GroundLayer;
		BoxCollider box = floor.AddComponent<BoxCollider>();
		// The box spans x -2 to 2, covering the lanes at -1.2, 0 and 1.2. It spans z 0 to 20, the
		// block's length, and y -1 to 0, so its top face is at y 0.
		box.center = new Vector3(0, -0.5f, 10);
		box.size = new Vector3(4, 1, 20);
		return block;
	}

	static StrawberryBlock BuildBlock()
	{
		// The order of these names fixes the indices 0–3 passed to LayerRoot below; the two must
		// match.
		StrawberryBlock block = NewBlock("Block_Meadow", new string[] { "Ground", "BonusFruits", "BonusCoins", "Obstacle" });

		Transform fruits = LayerRoot(block.transform, "BonusFruits", 1);
		Transform coins = LayerRoot(block.transform, "BonusCoins", 2);
		for (int i = 0; i < 3; i++)
		{
			// When i is 2, the fruit sits at z 10 and the coin at z 16. The coin at z 14 shares
			// its place with the barrier, but they belong to different configurations (Bonuses and
			// Obstacle).
			AddBonus(fruits, StrawberryBonus.Type.Fruit, StrawberryObjects.BonusFruit, new Vector3(0, 0.5f, 6 + 2 * i));
			AddBonus(coins, StrawberryBonus.Type.Coin, StrawberryObjects.BonusCoin, new Vector3(0, 0.5f, 12 + 2 * i));
		}

		Transform obstacleLayer = LayerRoot(block.transform, "Obstacle", 3);
		GameObject obstacle = Child(obstacleLayer, "Barrier");
		obstacle.transform.localPosition = new Vector3(0, 0, 14);
		obstacle.layer = ObstacleLayer;
		// Only an evade up is listed as valid for this obstacle.
		obstacle.AddComponent<StrawberryObstacle>().validEvadeMoves = new StrawberryCharacter.Evade[] { StrawberryCharacter.Evade.Up };
		BoxCollider box = obstacle.AddComponent<BoxCollider>();
		// The box is 1 wide, spans y 0 to 1, and in the block spans z 13.75 to 14.25.
		box.center = new Vector3(0, 0.5f, 0);
		box.size = new Vector3(1, 1, 0.5f);
		obstacle.AddComponent<StrawberryObstacleFx>().obstacleFx = Child(obstacle.transform, "Fx").AddComponent<ParticleSystem>();

		StrawberryBlockData data = block.data;
		// Only Empty carries the Relax flag; the other two have no flags.
		data.configurations = new NeverendingBlockConf[] {
			Conf(data, "Empty", (int)StrawberryBlockFlags.Relax, "Ground"),
			Conf(data, "Bonuses", 0, "Ground", "BonusFruits", "BonusCoins"),
			Conf(data, "Obstacle", 0, "Ground", "Obstacle")
		};
		return block;
	}

	/// <summary>
	/// The tutorial block: one configuration per prompt (Tutorial1..Tutorial8), never chosen at
	/// random (their difficulty range is above any player's).
	/// </summary>
	static StrawberryBlock BuildTutorialBlock()
	{
		StrawberryBlock block = NewBlock("Block_Tutorial", new string[] { "Ground" });
		NeverendingBlockConf[] confs = new NeverendingBlockConf[8];
		for (int i = 0; i < confs.Length; i++)
		{
			confs[i] = Conf(block.data, "Tutorial" + (i + 1), 0, "Ground");
			// Minimum and maximum are both 101, so each of these configurations has a single
			// difficulty value.
			confs[i].minDifficulty = confs[i].maxDifficulty = 101;
		}
		block.data.configurations = confs;
		return block;
	}

	static NeverendingBlockConf Conf(StrawberryBlockData data, string confName, int flags, params string[] layerNames)
	{
		NeverendingBlockConf conf = new NeverendingBlockConf();
		conf.name = confName;
		conf.flags = flags;
		// Each name becomes the index the block data reports for it, in the given order.
		conf.layers = new int[layerNames.Length];
		for (int i = 0; i < layerNames.Length; i++)
			conf.layers[i] = data.GetLayerIndex(layerNames[i]);
		return conf;
	}

	static Transform LayerRoot(Transform block, string layerName, int index)
	{
		GameObject go = Child(block, layerName);
		// The index given must be the name's position in the block data's layers, as the callers
		// pass it.
		go.AddComponent<StrawberryBlockObject>().blockLayer = index;
		return go.transform;
	}

	// ---- the player, the puppy, the camera ----

	static void BuildPlayer()
	{
		GameObject go = new GameObject("Player");
		go.SetActive(false);
		// Tagged "Player" and inactive until Build activates it. The Rigidbody, CapsuleCollider
		// and StrawberryCharacter are not added here; they are read after StrawberryPlayer is
		// added.
		go.tag = "Player";
		go.AddComponent<TrackData>();
		Player = go.AddComponent<StrawberryPlayer>();
		Character = go.GetComponent<StrawberryCharacter>();
		// Freezing rotation keeps the capsule upright when it is pushed sideways.
		go.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;
		CapsuleCollider capsule = go.GetComponent<CapsuleCollider>();
		// With height 1.6 and centre y 0.8, the capsule spans y 0 to 1.6, so its bottom sits at
		// the player's origin on the floor's top face.
		capsule.height = 1.6f;
		capsule.radius = 0.3f;
		capsule.center = new Vector3(0, 0.8f, 0);
		Character.groundMask = 1 << GroundLayer;
		Character.forces = new Vector2(200.0f, 10.0f);
		Character.maxAccelerations = new Vector2(600.0f, 40.0f);
		Character.lateralBounce = 20.0f;
		Character.lateralRebound = 20.0f;
		Character.extraGravity = -20.0f;
		// Matches the layer given to the Barrier in BuildBlock.
		Player.obstaclesMask = 1 << ObstacleLayer;
		Player.shadow = Child(go.transform, "Shadow").transform;

		go.AddComponent<StrawberryInputs>();
		StrawberryPlayerFX fx = go.AddComponent<StrawberryPlayerFX>();
		fx.footsTrail = Child(go.transform, "FootsTrail").AddComponent<TrailRenderer>();
		fx.hitFX = Child(go.transform, "HitFX").AddComponent<ParticleSystem>();
		fx.landingFX = Child(go.transform, "LandingFX").AddComponent<ParticleSystem>();
		go.AddComponent<StrawberryPlayerSounds>();

		GameObject puppyGO = new GameObject("Puppy");
		puppyGO.SetActive(false);
		puppyGO.tag = "Puppy";
		// The start position equals playerLocalTarget. With the new Player at the origin, the
		// puppy therefore begins on its target.
		puppyGO.transform.position = new Vector3(1, 0, -1);
		Puppy = puppyGO.AddComponent<StrawberryPuppy>();
		Puppy.player = Player;
		Puppy.shadow = Child(puppyGO.transform, "Shadow").transform;
		Puppy.playerLocalTarget = new Vector3(1, 0, -1);
		Puppy.maxVelocity = 20.0f;
		Puppy.maxAcceleration = 60.0f;
		Puppy.fxBark = Child(puppyGO.transform, "FxBark").AddComponent<ParticleSystem>();
		// Player and puppy reference each other.
		Player.puppy = Puppy;
	}

	static void BuildCamera()
	{
		GameObject go = new GameObject("PlayerCamera");
		go.SetActive(false);
		// The Camera component is added before StrawberryCamera.
		go.AddComponent<Camera>();
		PlayerCamera = go.AddComponent<StrawberryCamera>();
		PlayerCamera.player = Player;
	}

	/// <summary>
	/// The states and transitions of the dress's and the puppy skin's animator controllers that a
	/// run goes through.
	/// </summary>
	static void BuildControllers()
	{
		RuntimeAnimatorController c = new RuntimeAnimatorController();
		// Each state takes a name and a length. The evades and the butterfly start and end return
		// by exit transitions, not by triggers.
		c.AddState("Idle", 1.0f);
		c.AddState("StartScene1", 1.0f);
		c.AddState("Running", 0.6f);
		c.AddState("EvadeLeft", 0.3f);
		c.AddState("EvadeRight", 0.3f);
		c.AddState("EvadeDown", 0.6f);
		c.AddState("Airborne", 1.0f);
		c.AddState("ObstacleHit", 1.0f);
		c.AddState("ButterflyStart", 0.5f);
		c.AddState("ButterflyLoop", 1.0f);
		c.AddState("ButterflyEnd", 0.5f);
		c.AddTransition("Idle", "Running", "StartRunning", 0.1f);
		c.AddTransition("StartScene1", "Running", "StartRunning", 0.1f);
		c.AddTransition(null, "ObstacleHit", "ObstacleHitTrigger", 0.05f);
		foreach (string from in new string[] { "Running", "EvadeDown", "Airborne" })
		{
			c.AddTransition(from, "EvadeLeft", "EvadeLeftTrigger", 0.1f);
			c.AddTransition(from, "EvadeRight", "EvadeRightTrigger", 0.1f);
		}
		c.AddTransition("Running", "EvadeDown", "EvadeDownTrigger", 0.1f);
		// The bool OnGround moves Running to Airborne when false and back to Running when true.
		c.AddTransition("Running", "Airborne", "OnGround", false, 0.1f);
		c.AddTransition("Airborne", "Running", "OnGround", true, 0.1f);
		c.AddExitTransition("EvadeLeft", "Running", 0.8f, 0.1f);
		c.AddExitTransition("EvadeRight", "Running", 0.8f, 0.1f);
		c.AddExitTransition("EvadeDown", "Running", 0.9f, 0.1f);
		c.AddExitTransition("ButterflyStart", "ButterflyLoop", 0.9f, 0.1f);
		c.AddTransition("ButterflyLoop", "ButterflyEnd", "JumpOffButterflyTrigger", 0.1f);
		c.AddExitTransition("ButterflyEnd", "Running", 0.9f, 0.1f);
		DressController = c;

		// The puppy skin's controller has fewer states and is only given to "puppy_" levels.
		c = new RuntimeAnimatorController();
		c.AddState("Idle", 1.0f);
		c.AddState("StartScene1", 1.0f);
		c.AddState("Running", 0.5f);
		c.AddState("Jumping", 0.6f);
		c.AddState("Landing", 0.3f);
		c.AddTransition("Idle", "Running", "StartRunning", 0.1f);
		c.AddTransition("StartScene1", "Running", "StartRunning", 0.1f);
		c.AddTransition("Running", "Jumping", "JumpTrigger", 0.1f);
		c.AddExitTransition("Landing", "Running", 0.9f, 0.1f);
		PuppyController = c;
	}

	/// <summary>
	/// The engine's part for the scenes loaded additively: a dress (tagged "PlayerDress") or, for
	/// the "puppy_" ids, a puppy skin (tagged "PuppySkin").
	/// </summary>
	static void LoadLevel(string levelName)
	{
		// Any name starting with "puppy_" becomes a skin; every other name becomes a dress.
		bool puppy = levelName.StartsWith("puppy_");
		GameObject go = new GameObject(levelName);
		// Kept inactive while its children and components are added, then activated last, so they
		// all exist when its components wake.
		go.SetActive(false);
		go.tag = puppy ? "PuppySkin" : "PlayerDress";
		// Both kinds get a "head" child. Dresses also get "finger_R_1" and three particle effects.
		Child(go.transform, "head");
		go.AddComponent<Animator>().runtimeAnimatorController = puppy ? PuppyController : DressController;
		go.AddComponent<StrawberryShopItem>().type = puppy ? ItemType.PuppySkin : ItemType.Dress;
		if (puppy)
		{
			go.AddComponent<StrawberryPuppySkin>();
		}
		else
		{
			StrawberryDress dress = go.AddComponent<StrawberryDress>();
			Child(go.transform, "finger_R_1");
			dress.starsFX = Child(go.transform, "StarsFX").AddComponent<ParticleSystem>();
			dress.footFX_L = Child(go.transform, "FootFX_L").AddComponent<ParticleSystem>();
			dress.footFX_R = Child(go.transform, "FootFX_R").AddComponent<ParticleSystem>();
		}
		go.SetActive(true);
	}

	static void BuildTutorialManager()
	{
		// Inactive while its prefab fields are filled in, then activated once they are all set.
		GameObject go = new GameObject("TutorialManager");
		go.SetActive(false);
		TutorialManager = go.AddComponent<StrawberryTutorialManager>();
		TutorialManager.handPrefab = Prefab("Hand");
		TutorialManager.linePrefab = Prefab("Line");
		TutorialManager.arrowPrefab = Prefab("Arrow");
		// Only the arrow prefab gets a SpriteRenderer, holding a new Sprite.
		TutorialManager.arrowPrefab.AddComponent<SpriteRenderer>().sprite = new Sprite();
		TutorialManager.arrowKeysPrefab = Prefab("ArrowKeys");
		go.SetActive(true);
	}

	// ---- the UI ----

	static void BuildUI()
	{
		// Inactive until Build activates it, after the run's other objects.
		GameObject go = new GameObject("UI");
		go.SetActive(false);
		UI = go.AddComponent<UIManager>();
		go.AddComponent<UIDatas>();

		GameObject root = Child(go.transform, "UIRoot");
		root.AddComponent<UIRoot>();
		root.AddComponent<StrawberryInterfaceSounds>();

		// The start page is left active and the reward page inactive. The in-game page stays
		// inactive until Start calls GoToPage.
		Child(go.transform, "StartPage").AddComponent<UIPage>();
		Child(go.transform, "RewardPage").AddComponent<UIPage>().gameObject.SetActive(false);

		GameObject ingame = Child(go.transform, "IngamePage");
		ingame.SetActive(false);
		ingame.AddComponent<UIPage>();
		// Child creates the missing steps of the path. That is why the FindChild calls just below
		// find "HUDTopRight/Score" and "HUDTopRight/Coins".
		Child(ingame.transform, "HUDTopRight/Score/tfScoreValue").AddComponent<UITextField>();
		Child(ingame.transform, "HUDTopRight/Score/ScoreIcon").AddComponent<SpriteRenderer>();
		Child(ingame.transform, "HUDTopRight/Coins/tfCoinsValue").AddComponent<UITextField>();
		ingame.transform.FindChild("HUDTopRight/Score").gameObject.AddComponent<Animation>();
		ingame.transform.FindChild("HUDTopRight/Coins").gameObject.AddComponent<Animation>();
		GameObject countdown = Child(ingame.transform, "Countdown");
		countdown.SetActive(false);
		Child(countdown.transform, "tfCountdown").AddComponent<UITextField>();
		countdown.AddComponent<UICountdown>();
		Child(ingame.transform, "Loading");
		// UIIngamePage is added only after the HUD, countdown and loading children exist.
		IngamePage = ingame.AddComponent<UIIngamePage>();
		IngamePage.pauseButton = Child(ingame.transform, "PauseButton").AddComponent<UIButton>();
		// Releasing the pause button calls Signal_OnPauseRelease on the in-game page, by name.
		IngamePage.pauseButton.onReleaseEvent.AddTarget(ingame, "Signal_OnPauseRelease");

		// The popup is inactive, with a 1.8-long "notification" clip, and flagged as the save-me
		// notification.
		SaveMePopup = Child(go.transform, "NotifySaveMe");
		SaveMePopup.SetActive(false);
		SaveMePopup.AddComponent<Animation>().clip = Clip("notification", 1.8f);
		UINotification notification = SaveMePopup.AddComponent<UINotification>();
		notification.isSaveMe = true;
		UISaveMe saveMe = SaveMePopup.AddComponent<UISaveMe>();
		saveMe.tfSaveMePrice = Child(SaveMePopup.transform, "tfPrice").AddComponent<UITextField>();
		saveMe.barFill = Child(SaveMePopup.transform, "BarFill").AddComponent<UINineSlice>();
		SaveMeBuyButton = Child(SaveMePopup.transform, "BuyButton").AddComponent<UIButton>();
		// Releasing the buy button calls Signal_OnBuyRelease on the popup, by name.
		SaveMeBuyButton.onReleaseEvent.AddTarget(SaveMePopup, "Signal_OnBuyRelease");

		// Both cake notices use the same clip and UINotification as the save-me popup, without the
		// save-me flag or its price and bar.
		foreach (string cakeNotice in new string[] { "NotifyCakeAlmostAvail", "NotifyCakeAvail" })
		{
			GameObject notice = Child(go.transform, cakeNotice);
			notice.SetActive(false);
			notice.AddComponent<Animation>().clip = Clip("notification", 1.8f);
			notice.AddComponent<UINotification>();
		}

		GameObject inApp = Child(go.transform, "SaveMeInAppPopup");
		inApp.SetActive(false);
		// Adding the popup to the stack calls Signal_OnShopPopup on it, by name.
		inApp.AddComponent<UIPopup>().onAddToStack.AddTarget(inApp, "Signal_OnShopPopup");
		inApp.AddComponent<UISaveMeInAppPopup>();
		ShopTestScene.BuildInAppPage(ShopTestScene.Page(go, "InAppPage"));

		// Its clip calls AnimEvent_OnSaveMe halfway, as the flash's animation does.
		GameObject flash = Child(go.transform, "SaveMeFlash");
		flash.AddComponent<SpriteRenderer>();
		AnimationClip flashClip = Clip("saveme_flash", 1.0f);
		AnimationEvent evt = new AnimationEvent();
		// 0.5 into a clip of length 1.0.
		evt.time = 0.5f;
		evt.functionName = "AnimEvent_OnSaveMe";
		flashClip.AddEvent(evt);
		flash.AddComponent<Animation>().clip = flashClip;
		// Unlike the popups, the flash object is never set inactive here.
		SaveMeFlash = flash.AddComponent<UISaveMeFlash>();
		SaveMeFlash.fx = Child(flash.transform, "Fx").AddComponent<ParticleSystem>();
	}

	// ---- helpers ----

	static AnimationClip Clip(string clipName, float length)
	{
		// Sets only a name and a length; no curves are added.
		AnimationClip clip = new AnimationClip();
		clip.name = clipName;
		clip.length = length;
		return clip;
	}

	static GameObject Prefab(string prefabName)
	{
		// Inactive so prefabs made from it are not woken while they are set up.
		GameObject go = new GameObject(prefabName);
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// The child at path ("a/b/c"), made where missing.
	/// </summary>
	static GameObject Child(Transform parent, string path)
	{
		return TestScene.Child(parent, path);
	}
}
