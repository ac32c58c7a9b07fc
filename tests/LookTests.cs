// Tests of how the run and the shop look (issue 19): the taken effect's tint, the camera's field of
// view, the puppy's turning and the materials shop items share.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using TorroVex;
using Scene = ShopTestScene;

public class RunLookTests
{
	/// <summary>
	/// Every taken bonus shows the effect in its own tint, also when the pooled effect is used again:
	/// the tint is not laid over the tint the effect had last time.
	/// </summary>
	[Fact]
	public void ATakenEffectUsedAgainShowsTheSameTint()
	{
		Color tint = new Color(0.5f, 0.8f, 0.25f, 1.0f);
		RunFeatures.Scene(false, "Bonuses");
		foreach (WorldFruitData fruit in RunScene.WorldData.fruitsData)
			fruit.fruitBonus.GetComponent<StrawberryBonusGfx>().fxColor = tint;
		foreach (NeverendingPoolObject<StrawberryObjects> prefab in RunScene.WorldData.poolObjects)
		{
			if (null != prefab.GetComponent<StrawberryBonusGfx>())
				prefab.GetComponent<StrawberryBonusGfx>().fxColor = tint;
		}
		RunFeatures.Start();

		// Each effect shown is checked, then handed back to its pool as its end would, so the next
		// taken bonus shows it again.
		int shown = 0;
		HashSet<StrawberryPoolObject> instances = new HashSet<StrawberryPoolObject>();
		RunFeatures.RunUntil(delegate
		{
			foreach (StrawberryPoolObject fx in UnityEngine.Object.FindObjectsOfType<StrawberryPoolObject>())
			{
				if (fx.objectType != StrawberryObjects.FxBonusTaken || !fx.IsUsed)
					continue;
				Color color = fx.GetComponent<ParticleSystem>().startColor;
				Assert.Equal(tint.r, color.r, 4);
				Assert.Equal(tint.g, color.g, 4);
				Assert.Equal(tint.b, color.b, 4);
				Assert.Equal(tint.a, color.a, 4);
				shown++;
				instances.Add(fx);
				fx.PoolCollection.Free(fx);
			}
			return shown >= 4;
		}, 20.0f);
		Assert.True(shown >= 4, shown + " effects shown");
		Assert.True(instances.Count < shown, "the effect is used again");
	}

	// A player camera of the run's scene whose screen is width by height (none: the engine's
	// 480x800), its inspector field of view fov, awake.
	static Camera PlayerCamera(int width, int height, float fov)
	{
		GameObject go = new GameObject("PlayerCamera");
		go.SetActive(false);
		Camera camera = go.AddComponent<Camera>();
		if (width > 0)
			camera.targetTexture = new RenderTexture(width, height, 24, RenderTextureFormat.Default);
		camera.fieldOfView = fov;
		go.AddComponent<StrawberryCamera>().player = RunScene.Player;
		go.SetActive(true);
		return camera;
	}

	// The tangent of half the horizontal field of view.
	static float HalfWidth(Camera camera)
	{
		return Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad) * camera.pixelWidth / camera.pixelHeight;
	}

	/// <summary>
	/// The field of view is made for a 2:3 screen: on that screen it is the inspector's, and on any
	/// other the camera sees as wide as it would on a 2:3 one.
	/// </summary>
	[Fact]
	public void TheCameraSeesAsWideAsOnATwoByThreeScreen()
	{
		TestScene.Reset();
		RunScene.Build();
		float reference = Mathf.Tan(60.0f * 0.5f * Mathf.Deg2Rad) * 2.0f / 3.0f;

		Assert.Equal(60.0f, PlayerCamera(640, 960, 60.0f).fieldOfView, 3);
		Camera portrait = PlayerCamera(0, 0, 60.0f);
		Assert.Equal(reference, HalfWidth(portrait), 4);
		Assert.InRange(portrait.fieldOfView, 60.0f, 70.0f);
		Camera landscape = PlayerCamera(1024, 768, 60.0f);
		Assert.Equal(reference, HalfWidth(landscape), 4);
		Assert.InRange(landscape.fieldOfView, 25.0f, 35.0f);
		// Wide fields of view stay below 180 degrees.
		Assert.InRange(PlayerCamera(480, 800, 120.0f).fieldOfView, 120.0f, 180.0f);
	}

	/// <summary>
	/// The running puppy turns towards its way at 90 degrees a second at most: a lane change of the
	/// player turns it over some frames, not at once.
	/// </summary>
	[Fact]
	public void ThePuppyTurnsAtNinetyDegreesASecondAtMost()
	{
		PuppyTests.Scene();
		RunFeatures.Start();
		Engine.RunSeconds(1.0f);
		Transform puppy = RunScene.Puppy.transform;

		float turned = 0.0f;
		float fastest = 0.0f;
		Vector3 facing = puppy.forward;
		RunScene.Swipe(Vector2.left);
		for (int i = 0; i < 90; i++)
		{
			Engine.Step();
			float step = (float)(Math.Acos(Mathf.Clamp(Vector3.Dot(facing, puppy.forward), -1.0f, 1.0f)) * 180.0 / Math.PI);
			float dt = TimeManager.Instance.MasterSource.DeltaTime;
			fastest = Mathf.Max(fastest, step / dt);
			turned += step;
			facing = puppy.forward;
		}
		Assert.True(turned > 5.0f, "turned " + turned);
		Assert.InRange(fastest, 0.0f, 91.0f);
	}
}

public class ShopLookTests : ShopTestBase
{
	Material body;
	Material eyes;
	Texture2D texture;
	static readonly Color BodyRim = new Color(0.9f, 0.6f, 0.3f, 1.0f);
	static readonly Color EyesRim = new Color(0.2f, 0.4f, 0.8f, 1.0f);

	// Every dress has two renderers, their materials the same for all dresses and both with the
	// same texture.
	void ShareMaterials()
	{
		texture = new Texture2D(4, 4);
		texture.mipMapBias = 0.5f;
		body = new Material();
		body.mainTexture = texture;
		body.SetColor("_RimColor", BodyRim);
		eyes = new Material();
		eyes.mainTexture = texture;
		eyes.SetColor("_RimColor", EyesRim);

		Action<string> load = Engine.LevelLoader;
		Engine.LevelLoader = delegate(string level)
		{
			load(level);
			AddRenderers();
		};
		AddRenderers();
	}

	void AddRenderers()
	{
		foreach (StrawberryShopItem item in UnityEngine.Object.FindObjectsOfType<StrawberryShopItem>())
		{
			if (item.type != TorroVex.Shop.ItemType.Dress || item.GetComponentsInChildren<Renderer>(true).Length > 0)
				continue;
			TestScene.Child(item.transform, "Body").AddComponent<MeshRenderer>().sharedMaterial = body;
			TestScene.Child(item.transform, "Eyes").AddComponent<MeshRenderer>().sharedMaterial = eyes;
		}
	}

	void AssertGameLook()
	{
		Assert.Equal(BodyRim, body.GetColor("_RimColor"));
		Assert.Equal(EyesRim, eyes.GetColor("_RimColor"));
		Assert.Equal(0.5f, texture.mipMapBias);
	}

	void AssertShopLook()
	{
		Assert.Equal(Color.black, body.GetColor("_RimColor"));
		Assert.Equal(Color.black, eyes.GetColor("_RimColor"));
		Assert.Equal(-1.0f, texture.mipMapBias);
	}

	/// <summary>
	/// The dresses in the shop, and the player's own, show the shop's look on the materials they
	/// share while the shop is open, and leave them as they were when it closes.
	/// </summary>
	[Fact]
	public void SharedMaterialsGetTheirLookBackWhenTheShopCloses()
	{
		ShareMaterials();
		Scene.Coins = 600;
		Scene.OpenShop();
		AssertShopLook();

		Scene.Find("ShopElements/RightAnchor/RightButton").Release();
		Engine.Run(10);
		Assert.Equal("dress_strawberry_02", Scene.player.GetComponentInChildren<StrawberryShopItem>().id);
		AssertShopLook();

		// Bought, the dress is worn and the dresses are laid out again.
		Scene.Find("ShopElements/CenterAnchor/BuyButton").Release();
		Engine.Run(10);
		Assert.True(StrawberryDataLoader.Instance.GetDressFromId("dress_strawberry_02").equipped);
		AssertShopLook();

		Scene.UI.GoToPage("StartPage");
		Engine.Run(10);
		AssertGameLook();
	}

	/// <summary>
	/// Items set up for the shop one after the other, and let go of in either order: the shared
	/// materials keep the shop's look until the last lets go, then get their own back.
	/// </summary>
	[Fact]
	public void ItemsSharingMaterialsLetThemGoInAnyOrder()
	{
		ShareMaterials();
		StrawberryShopItem first = Item("First");
		StrawberryShopItem second = Item("Second");

		first.SetupForStartScene();
		second.SetupForStartScene();
		AssertShopLook();
		second.EndStartScene();
		AssertShopLook();
		first.EndStartScene();
		AssertGameLook();

		first.SetupForStartScene();
		second.SetupForStartScene();
		first.EndStartScene();
		AssertShopLook();
		second.EndStartScene();
		AssertGameLook();

		// A second setup before the end of the first one keeps the game look too.
		first.SetupForStartScene();
		first.SetupForStartScene();
		first.EndStartScene();
		AssertGameLook();
	}

	StrawberryShopItem Item(string name)
	{
		GameObject go = new GameObject(name);
		StrawberryShopItem item = go.AddComponent<StrawberryShopItem>();
		item.type = TorroVex.Shop.ItemType.Dress;
		AddRenderers();
		return item;
	}
}
