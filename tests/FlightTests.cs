using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

class Scr { public string Do(params string[] c) { var w = new System.IO.StringWriter(); foreach (var x in c) Program.Command(x, w); return w.ToString(); } public string Screen() => string.Join("\n", GUIHost.LastFrame); }
public class FlightTests
{
	readonly ITestOutputHelper o;
	public FlightTests(ITestOutputHelper o) { this.o = o; }

	[Fact]
	public void Scratch()
	{
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", System.IO.Path.GetTempFileName()); Host.Quiet = true; Program.Start();
		var s = new Scr();
		Host.OnLog = (k, m) => { if (k != "Log") o.WriteLine(Time.time + " " + k + ": " + string.Join("|", m.Split((char)10).Take(6))); };
		s.Do("wait 3", "click Play", "type Ace", "click Commit", "wait 4");
		var p = Zigfrak.player;
		CombatUnit R() => UnityEngine.Object.FindObjectsOfType(typeof(CombatUnit)).Cast<CombatUnit>().FirstOrDefault(u => u.originalName == Scenes.Raider);
		void Show(string what) {
			var r = R();
			o.WriteLine($"   cam pos={Camera.main.transform.position} fwd={Camera.main.transform.forward} playerScreen={Camera.main.WorldToScreenPoint(p.position)} shipFwd={p.forward}");
			o.WriteLine($"{what}: t={Time.time} pos={p.position} vel={p.rigidbody.velocity} hp={Zigfrak.playerTD.health}/{Zigfrak.playerTD.shield}");
			if (r) o.WriteLine($"   raider {r.name} active={r.gameObject.active} pos={r.transform.position} vel={r.rigidbody.velocity} hp={r.td.health}/{r.td.shield} screen={Camera.main.WorldToScreenPoint(r.transform.position)} tgt={r.ta.combatTarget}");
			if (Gunner.projectiles) foreach (Transform b in Gunner.projectiles) if (b.gameObject.active) o.WriteLine($"   proj {b.name} pos={b.position} vel={b.rigidbody?.velocity} td={b.GetComponent<TakeDamage>()?.damageValue} dealer={b.GetComponent<TakeDamage>()?.dealer} trig={b.collider?.isTrigger} bounds={b.collider?.bounds.size}");
			o.WriteLine($"   player target={Zigfrak.playerTA.target} combat={Zigfrak.playerTA.combatTarget}");
		}
		for (int i = 0; i < 3; i++) { s.Do("wait 1"); Show("w"); }
		s.Do("key N"); Show("N");
		s.Do("hold Space");
		for (int i = 0; i < 3; i++) { s.Do("wait 0.2"); Show("fire"); }
		s.Do("release Space");
		for (int i = 0; i < 4; i++) { s.Do("wait 1"); Show("w"); }
		o.WriteLine(s.Screen());
	}
}
