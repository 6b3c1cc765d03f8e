// Scene 1, the shipyard: the pilot panel and the slot's ships on a turntable (CharacterMenu), their
// stats, rename and paint. The title loads it over itself; Exit and Import in the galaxy load it alone.
using UnityEngine;

public static partial class Scenes
{
	public const string SecondShip = "Courier";

	static partial void RegisterShipyard()
	{
		ShipyardShips();
		Host.RegisterScene(1, "Shipyard", () =>
		{
			var camera = Make("Main Camera", typeof(Camera), typeof(oatHDR), typeof(MotionBlur), typeof(BlurEffect), typeof(FadeInOut), typeof(AudioListener));
			camera.GetComponent<FadeInOut>().fadeOutTexture = Blank("Fade");

			var menu = Make("Character Menu", typeof(AudioSource), typeof(CharacterMenu)).GetComponent<CharacterMenu>();
			menu.fallbackUnit = ShipPrefabs();
			menu.mySkin = Skin();
			menu.mouseOverBeep = Silent("Mouse Over");
			menu.mouseDownBeep = Silent("Mouse Down");
			menu.infoTexture = Blank("Info");
		});
	}

	// A second hull for the shipyard (a captured ship is kept under its profile's name): the starter
	// profile copied, with its own name, stats and paint textures.
	public static UnitProfile ShipyardShips()
	{
		if (Resources.Load("UnitProfile/" + SecondShip, typeof(UnitProfile)) is UnitProfile built) return built;
		var starter = ShipPrefabs();
		Host.BeginPrefab();
		var profile = (UnitProfile)Object.Instantiate(starter);
		profile.name = SecondShip;
		profile.GetComponent<MeshFilter>().sharedMesh = new Mesh { name = SecondShip };
		profile.GetComponent<TextureSet>().textures = new[] { Blank("Courier Hull 1"), Blank("Courier Hull 2"), Blank("Courier Hull 3") };
		profile.thumbnail = Blank(SecondShip);
		profile.mass = 25;
		profile.baseHealth = 8000;
		profile.baseShield = 1200;
		profile.thrusterPositions = new[] { new Vector3(-6, 0, -25), new Vector3(6, 0, -25) };
		Host.EndPrefab();
		Host.RegisterResource("UnitProfile/" + SecondShip, profile.gameObject);
		return profile;
	}
}
