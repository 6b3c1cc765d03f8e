using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class FlightScratch
{
	readonly ITestOutputHelper o;
	public FlightScratch(ITestOutputHelper o) { this.o = o; }

	[Fact]
	public void Pause()
	{
		var s = new Session();
		Host.OnLog = (k, m) => { if (k != "Log") o.WriteLine(Time.time + " " + k + ": " + string.Join("|", m.Split((char)10).Take(4))); };
		s.Do("wait 3", "click Play", "type Ace", "click Commit", "wait 4");
		o.WriteLine("== esc"); o.WriteLine(s.Do("key Escape", "screen"));
		o.WriteLine("scale " + Time.timeScale + " subs " + string.Join(",", SubtitleConsole.messages.Select(m => m.text)));
		PlayerPrefs.Reload();
		o.WriteLine("xp " + PlayerPrefs.GetInt("player.0.metric.Experience") + " tb8 " + PlayerPrefs.GetString("player.0.toolbar.8"));
		o.WriteLine("== options"); o.WriteLine(s.Do("click Game Options", "screen"));
		o.WriteLine("== esc"); o.WriteLine(s.Do("key Escape", "screen"));
		o.WriteLine("== commands"); o.WriteLine(s.Do("click Commands Menu", "screen"));
		o.WriteLine("== hide"); o.WriteLine(s.Do("click Hide Commands", "screen"));
		o.WriteLine("== resume"); o.WriteLine(s.Do("click Resume Game", "screen"));
		o.WriteLine("scale " + Time.timeScale);
		o.WriteLine("== quit"); o.WriteLine(s.Do("key Escape", "click Save and Quit", "screen"));
		o.WriteLine("quit " + Host.QuitRequested);
	}
}
