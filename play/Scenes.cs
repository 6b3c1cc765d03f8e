// The scenes and resources the game loads, each built in code with the fields a scene or prefab would hold.
// Art and sound are blank placeholders: blank textures, silent clips, a blank skin.
using UnityEngine;

public static partial class Scenes
{
	public static void Register()
	{
		RegisterTitle();
		RegisterShipyard();
		RegisterGalaxy();
		RegisterFlight();
		RegisterMissions();
		RegisterEffects();
	}

	static partial void RegisterTitle();
	static partial void RegisterShipyard();
	static partial void RegisterGalaxy();
	static partial void RegisterFlight();
	static partial void RegisterMissions();
	static partial void RegisterEffects();

	public static GUISkin Skin() => new GUISkin { name = "Blank Skin" };

	public static Texture2D Blank(string name = "Blank") => new Texture2D(4, 4) { name = name };

	public static AudioClip Silent(string name = "Silence") => new AudioClip(name, 1f);

	// A new GameObject with the given components, fields to be set by the caller.
	public static GameObject Make(string name, params System.Type[] components)
	{
		var go = new GameObject(name);
		foreach (var type in components) go.AddComponent(type);
		return go;
	}
}
