// The start: plays the Unity player's part. Registers the scenes and resources the game loads,
// loads scene 0, runs frames and takes typed commands from standard input, one a line.
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
	public const float SettleSeconds = 0.1f;

	public static void Main(string[] args)
	{
		Start();
		string line;
		while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			if (!Command(line, Console.Out)) break;
		}
	}

	// Registers the builders and loads scene 0, as the player does at launch. A user's home has
	// Documents and Pictures (Export, Import, the mission exporter and screenshots use them).
	public static void Start()
	{
		foreach (var folder in new[] { "Documents", "Pictures" })
			System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), folder));
		Host.Reset();
		Scenes.Register();
		Host.LoadScene(0);
		Host.Step();
	}

	// Runs one typed command; false when the game should stop.
	public static bool Command(string line, System.IO.TextWriter output)
	{
		int space = line.IndexOf(' ');
		string verb = space < 0 ? line : line.Substring(0, space);
		string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
		switch (verb)
		{
		case "screen":
			foreach (var drawn in GUIHost.LastFrame) output.WriteLine(drawn);
			output.WriteLine("--");
			return true;
		case "click":
			GUIHost.Click(rest);
			Host.Step();
			if (GUIHost.LastClickMissed) output.WriteLine("(nothing to click: " + rest + ")");
			break;
		case "type": GUIHost.Type(rest); break;
		case "key":
			if (Key(rest) == KeyCode.Backspace) GUIHost.Backspace();
			Input.PressKey(Key(rest));
			break;
		case "hold": Input.SetKey(Key(rest), true); break;
		case "release": Input.SetKey(Key(rest), false); break;
		case "axis":
			var parts = rest.Split(' ');
			Input.SetAxis(string.Join(" ", parts, 0, parts.Length - 1), Number(parts[parts.Length - 1]));
			break;
		case "slider":
			var slider = rest.Split(' ');
			GUIHost.SetSlider(int.Parse(slider[0]), Number(slider[1]));
			break;
		case "mouse":
			var xy = rest.Split(' ');
			Input.SetMousePosition(new Vector3(Number(xy[0]), Number(xy[1]), 0));
			break;
		case "generate":
			foreach (var plate in Scenes.GenerateGalaxy().GetComponentsInChildren<Nameplate>())
				output.WriteLine(plate.type + " " + plate.name + (plate.parentPlate ? " (" + plate.parentPlate.name + ")" : ""));
			return true;
		case "wait": Host.Run(Number(rest)); return !Host.QuitRequested;
		case "quit": Application.Quit(); Host.Run(1f); return false;
		default: output.WriteLine("unknown command: " + verb); return true;
		}
		Host.Run(SettleSeconds);
		return !Host.QuitRequested;
	}

	static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

	static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
}
