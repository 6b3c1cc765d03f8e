// The scenes and resources the game loads, each built in code with the fields a scene or prefab would hold.
using UnityEngine;

public static partial class Scenes
{
	public static void Register()
	{
	}
}
