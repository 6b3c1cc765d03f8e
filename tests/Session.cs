// Starts the game through the start's own builders, with its own prefs file, and types commands.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Session
{
	/// <summary>
	/// A new file name per session, so one session's saved prefs never reach another.
	/// </summary>
	public readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".txt");

	public Session(bool start = true)
	{
		// Set before Program.Start, so the game started below sees this session's file.
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", PrefsFile);
		// Logging stays quiet unless DEBUGLOG is set to any value.
		Host.Quiet = Environment.GetEnvironmentVariable("DEBUGLOG") == null;
		Host.OnLog = null;
		Host.Reset();
		// Statics are reset before the seed is set and the game starts.
		FreshStatics();
		UnityEngine.Random.SetSeed(1);
		if (start) Program.Start();
	}

	// The errors the game logs from now on.
	public static System.Collections.Generic.List<string> Errors()
	{
		var errors = new System.Collections.Generic.List<string>();
		// This replaces any earlier handler, so only the newest list collects, and errors logged
		// before the call are missed.
		Host.OnLog = (kind, text) => { if (kind == "Error") errors.Add(text); };
		return errors;
	}

	// Each game starts as a new process would: the game's static fields back to their first values.
	static System.Collections.Generic.List<(System.Reflection.FieldInfo field, object value, object[] items)> firstStatics;

	static void FreshStatics()
	{
		// On the first call, which comes before any Program.Start, values are only recorded.
		if (firstStatics == null)
		{
			firstStatics = new();
			foreach (var type in typeof(Zigfrak).Assembly.GetTypes())
			{
				if (type.ContainsGenericParameters) continue;
				foreach (var field in type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
				{
					// Constants cannot be set, so they are skipped.
					if (field.IsLiteral) continue;
					var value = field.GetValue(null);
					// Contents are copied because a reset that keeps the same collection object
					// must also undo changes made inside it.
					object[] items = value is System.Collections.IDictionary d ? Entries(d)
						: value is System.Collections.IList l ? new System.Collections.ArrayList(l).ToArray() : null;
					firstStatics.Add((field, value, items));
				}
			}
			return;
		}
		foreach (var (field, value, items) in firstStatics)
		{
			// Fixed-size lists, such as arrays, are overwritten in place, because Clear and Add
			// would throw on them.
			if (value is System.Collections.IDictionary d && !d.IsReadOnly) { d.Clear(); foreach (System.Collections.DictionaryEntry e in items) d[e.Key] = e.Value; }
			else if (value is System.Collections.IList l && l.IsFixedSize) for (int i = 0; i < items.Length; i++) l[i] = items[i];
			else if (value is System.Collections.IList list) { list.Clear(); foreach (var item in items) list.Add(item); }
			// Readonly fields keep their object, and only the contents restored above change.
			if (!field.IsInitOnly) field.SetValue(null, value);
		}
	}

	static object[] Entries(System.Collections.IDictionary d)
	{
		var entries = new System.Collections.ArrayList();
		for (var e = d.GetEnumerator(); e.MoveNext();) entries.Add(e.Entry);
		return entries.ToArray();
	}

	// Runs the commands, one a line, and returns what they printed.
	public string Do(params string[] commands)
	{
		var output = new StringWriter();
		// Every command writes to one writer, so the outputs join in the order the commands were
		// given.
		foreach (var command in commands) Program.Command(command, output);
		return output.ToString();
	}

	public string Screen() => string.Join("\n", GUIHost.LastFrame);
}
