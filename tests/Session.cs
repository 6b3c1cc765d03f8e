// Starts the game through the start's own builders, with its own prefs file, and types commands.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Session
{
	public readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".txt");

	public Session(bool start = true)
	{
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", PrefsFile);
		Host.Quiet = true;
		if (start) Program.Start();
	}

	// Runs the commands, one a line, and returns what they printed.
	public string Do(params string[] commands)
	{
		var output = new StringWriter();
		foreach (var command in commands) Program.Command(command, output);
		return output.ToString();
	}

	public string Screen() => string.Join("\n", GUIHost.LastFrame);
}
