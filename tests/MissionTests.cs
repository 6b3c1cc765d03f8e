using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class MissionTests
{
	readonly ITestOutputHelper o;
	public MissionTests(ITestOutputHelper o) { this.o = o; }

	[Fact]
	public void Scratch()
	{
		var s = new Session();
		Host.Quiet = false;
		Host.OnLog = (k, m) => { if (k != "Log") o.WriteLine(k + ": " + m); };
		s.Do("wait 2", "click Play", "type Ace", "click Commit", "wait 12", "click Accept", "wait 0.5");
		var m = Zigfrak.playerInventory.missions.Cast<Mission>().First();
		o.WriteLine("active " + m.gameObject.active + " subs " + Registrar.current);
		o.WriteLine("mission " + m.name + " state " + m.missionState + " owner " + m.GetItem().owner);
		s.Do("key M", "key PageUp", "key PageUp", "key PageUp", "key PageUp", "wait 0.5", "click Alpha Reach A", "wait 2", "key J", "wait 4");
		o.WriteLine("count " + Zigfrak.playerInventory.GetChargesCount("Survey Data") + " items " + string.Join(",", Zigfrak.playerInventory.Slots().Cast<Item>().Where(i => i).Select(i => i.name + "/" + i.involvesMission)));
		var subs = (System.Collections.Generic.Dictionary<ZigEvent, System.Collections.Generic.List<GameObject>>)typeof(Registrar).GetField("subscribers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Registrar.current);
		o.WriteLine("subs " + string.Join(",", subs[ZigEvent.AddedItemToInventory].Select(g => g.name + ":" + g.active)));
		var d = Zigfrak.playerInventory.GetItem("Survey Data");
		Zigfrak.Throw(ZigEvent.AddedItemToInventory, d.gameObject, Zigfrak.playerInventory.gameObject); o.WriteLine("thrown state " + m.missionState);
		o.WriteLine("state " + m.missionState + " complete " + m.IsComplete(Zigfrak.playerInventory) + " " + m.progressString);
		o.WriteLine(s.Screen());
	}
}
