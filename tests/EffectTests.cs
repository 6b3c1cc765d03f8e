// Mini-games, galaxy generation, the benchmarker, cut scenes and music and
// the item effects, each from the start as a player reaches it.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class EffectTests
{
	// A new pilot in the galaxy, its starter cargo holding the toys; the inventory uses the named ones.
	static Session Arcade(params string[] items)
	{
		var s = new Session();
		s.Do("wait 3", "click Play", "type Max", "click Commit", "wait 12", "click Decline", "key I");
		foreach (var item in items) s.Do("click Use " + item);
		s.Do("key I", "wait 2");
		return s;
	}

	static CombatUnit[] Units() => ((CombatUnit[])Object.FindObjectsOfType(typeof(CombatUnit))).Where(u => u.gameObject.active).ToArray();

	static CombatUnit Raider() => Units().First(u => u.name == "Raider");

	static Item Effect(string name, Inventory on) => ((Item)Resources.Load("items/" + name, typeof(Item))).ApplyEffect(on, 10);

	static int Prizes() => Zigfrak.playerInventory.GetItem(Scenes.Prize) is Item prize && prize ? prize.stackIndex : 0;

	[Fact]
	public void MiniGamesPlayByClicksAndGiveThePrize()
	{
		var s = Arcade("Blackjack Cartridge");
		Assert.Contains("[label] Break Limit: 13", s.Screen());
		for (int round = 0; round < 3; round++) s.Do("click Stand", "wait 8");
		Assert.Equal(1, Prizes());
		// The next game starts a new set of rounds, with no second prize.
		s.Do("click Stand", "wait 8");
		Assert.Contains("[label] Round: 2", s.Screen());
		Assert.Equal(1, Prizes());

		s.Do("key I", "click Blackjack", "click Abort", "click Use Roshambo Cartridge", "key I", "wait 2");
		for (int round = 0; round < 3; round++) s.Do("click (image Rock)", "wait 4");
		Assert.Contains("[label] Round: 3", s.Screen());
		Assert.Equal(2, Prizes());

		s.Do("key I", "click Roshambo", "click Abort", "click Use StarFinder Cartridge", "key I", "wait 2");
		for (int tries = 0; tries < 20 && Prizes() < 3; tries++) s.Do(StarFinderMove(s.Screen()), "wait 1");
		Assert.Equal(3, Prizes());

		// Musical Memory: listen to the tones, then press their cells (the grid's buttons, in order).
		s.Do("click Decline", "key I", "click StarFinder", "click Abort", "click Use Musical Memory Cartridge", "key I");
		for (int round = 0; round < 2; round++)
		{
			AudioSource.HostLog.Clear();
			s.Do("wait 3.5");
			foreach (var tone in AudioSource.HostLog.Where(l => l.StartsWith("PlayOneShot Tone ")).ToList())
				s.Do("click " + s.Screen().Split('\n').Where(l => l.StartsWith("[button] (blank") || l == "[button] (image Marker)").ElementAt(int.Parse(tone.Substring(17))).Substring(9));
		}
		s.Do("wait 2");
		Assert.Equal(4, Prizes());
	}

	// One player's move on the 3x3 board with one star: the cells (a hidden "(blank n)" button, a
	// "*" flag or a revealed count) follow the board's box; the star is where every count agrees.
	static string StarFinderMove(string screen)
	{
		var lines = screen.Split('\n');
		var cells = lines.SkipWhile(l => l != "[box] StarFinder").Skip(1).Take(9).ToArray();
		if (cells.Length < 9) return "wait 1";
		bool Near(int a, int b) => a != b && System.Math.Abs(a / 3 - b / 3) <= 1 && System.Math.Abs(a % 3 - b % 3) <= 1;
		var hidden = Enumerable.Range(0, 9).Where(i => cells[i].StartsWith("[button] (blank")).ToList();
		var stars = Enumerable.Range(0, 9).Where(p => cells[p].StartsWith("[button]") && Enumerable.Range(0, 9).All(c => !cells[c].StartsWith("[label] ") || int.Parse(cells[c].Substring(8)) == (Near(c, p) ? 1 : 0))).ToList();
		string Click(int cell) => "click " + cells[cell].Substring(9);
		if (cells.Contains("[button] *")) return Click(hidden[0]);
		if (stars.Count == 1) return lines.Contains("[button] Flag") ? "click Flag" : Click(stars[0]);
		return Click(hidden.FirstOrDefault(i => !stars.Contains(i), hidden[0]));
	}

	// The field kit's toys, used from the inventory, apply their effects and powerups or bring
	// their items.
	[Fact]
	public void FieldKitEffectsWorkWhenUsedFromTheInventory()
	{
		var s = Arcade("Overcharge Cell", "Flashlight", "Oracle Orb", "Distress Buoy", "Holo Projector", "Signal Flare", "EMP Charge");
		Assert.Equal(2f, Zigfrak.playerUnit.GetDamageMultiplier());
		Assert.True(Zigfrak.playerTD.IsUnitDisabled() && Raider().td.IsUnitDisabled());
		var flashlight = Zigfrak.playerInventory.GetItem("Flashlight");
		Assert.True(flashlight.light.enabled && flashlight.GetComponent<Flashlight>().child.GetComponent<LineRenderer>().enabled);
		var orb = s.Do("wait 3.5", "screen");
		Assert.Contains("[label] A voice speaks:", orb);
		Assert.Contains("[label] \"The far reach remembers.\"", orb);
		var later = s.Do("wait 2", "screen");
		Assert.Contains("[label] Mayday from Max's buoy!", later);
		Assert.Contains("[label] Preparing to launch Holoships...", later);
		Assert.Equal(2, Units().Count(u => u.name == "Holoship"));

		s.Do("wait 10", "key I", "click Use Flashlight", "click Use Mirror Projector", "key I");
		Assert.True(Zigfrak.playerInventory.GetItem("Flare Casing")); // the flare burnt out
		Assert.False(flashlight.light.enabled || Zigfrak.playerTD.IsUnitDisabled());
		Assert.Equal(1f, Zigfrak.playerUnit.GetDamageMultiplier());
		s.Do("wait 5");
		Assert.Equal(2 * Zigfrak.playerTD.baseHealth, Units().Single(u => u.name == "Evil Max").td.baseHealth);
	}

	// The plasma burn (a weapon's debuff) ticks its share of the hit; the medic drone uses its
	// nanites by itself once the hull is low, and they restore it.
	[Fact]
	public void DamageOverTimeTicksAndHealOverTimeRestores()
	{
		var s = Arcade();
		var td = Zigfrak.playerTD;
		var burn = Effect("Plasma Burn", Zigfrak.playerInventory);
		burn.SetEffectInfo(6000, td, td);
		float full = td.health;
		s.Do("wait 0.1");
		Assert.Equal("Suffering around 300 damage to health every 1.0 seconds.", burn.description); // 6000 x 0.5 over 10 s
		Assert.InRange(full - td.health, 225, 300); // a tick hits for 75% to 100%
		s.Do("wait 3");
		Assert.True(td.health < full * 0.9f);
		s.Do("key I", "click Use Medic Drone Kit", "key I", "wait 1");
		Assert.False(Zigfrak.playerInventory.GetItem("Medic Drone")); // used by itself below 90%
		Assert.Contains(Zigfrak.playerInventory.effects, e => e && e.name == "Nanite Repair");
		s.Do("wait 7");
		Assert.DoesNotContain(burn, Zigfrak.playerInventory.effects); // expired after its 10 s
		float burnt = td.health;
		s.Do("wait 2");
		Assert.True(td.health > burnt);
	}

	// The kill switch plays dead (untargetable and disabled) for its time, or until the ship collides;
	// a stealth field taken aboard goes into the cloak port, and using it (as its toolbar slot does)
	// cloaks the hull and hides it, using it again shows it, and a bump ends it too; the cloak
	// emitter's field holds the ship cloaked (and dark) for its time, or until a bump.
	[Fact]
	public void KillSwitchAndStealthFieldHideTheShipUntilTheyEndOrItCollides()
	{
		var s = Arcade("Kill Switch");
		Assert.False(Zigfrak.playerTA.targetable);
		Assert.True(Zigfrak.playerTD.IsUnitDisabled());
		s.Do("wait 3");
		Assert.True(Zigfrak.playerTA.targetable && !Zigfrak.playerTD.IsUnitDisabled());
		s.Do("key I", "click Use Kill Switch", "key I", "wait 0.5");
		Assert.False(Zigfrak.playerTA.targetable);
		Zigfrak.player.SendMessage("OnCollisionEnter", (Collision)null); // a bump ends it
		s.Do("wait 0.1");
		Assert.True(Zigfrak.playerTA.targetable && !Zigfrak.playerTD.IsUnitDisabled());

		var field = Item.Spawn("Stealth Field");
		Zigfrak.playerInventory.AddItem(field);
		s.Do("wait 0.5");
		Assert.Same(field, Zigfrak.playerUnit.cloakPort.item);
		bool Cloaked() => Zigfrak.player.renderer.materials[0].name.StartsWith("Cloak") && !Zigfrak.playerTA.targetable;
		s.Do("hold Space", "wait 0.2", "release Space", "wait 3"); // the first shot fits the turrets
		var turret = Zigfrak.player.GetComponentsInChildren<MeshRenderer>().First(r => r.transform != Zigfrak.player);
		var turretMaterials = turret.materials;
		foreach (bool cloaked in new[] { true, false, true })
		{
			field.ConsumeFromInventory(Zigfrak.playerInventory);
			s.Do("wait 0.2");
			Assert.Equal(cloaked, Cloaked());
		}
		Assert.Contains(Zigfrak.playerInventory.effects, e => e && e.name == "Stealth Field!");
		Zigfrak.player.SendMessage("OnCollisionEnter", (Collision)null);
		s.Do("wait 0.2");
		Assert.False(Cloaked());
		Assert.Equal(turretMaterials, turret.materials); // each mesh gets its own materials back

		s.Do("key I", "click Use Cloak Emitter", "key I", "wait 1");
		Assert.True(Cloaked() && Zigfrak.playerTD.IsUnitDisabled());
		s.Do("wait 4");
		Assert.False(Cloaked() || Zigfrak.playerTD.IsUnitDisabled());
		s.Do("key I", "click Use Cloak Emitter", "key I", "wait 1");
		Assert.True(Cloaked());
		Zigfrak.player.SendMessage("OnCollisionEnter", (Collision)null);
		s.Do("wait 0.2");
		Assert.False(Cloaked() || Zigfrak.playerTD.IsUnitDisabled());
	}

	// The swarm launcher's missile splits short of the raider (the one hated target) into four
	// warheads, each a quarter of its damage, that go for it and hit it; the missile is spent.
	[Fact]
	public void SwarmMissileSplitsIntoWarheadsThatHitTheRaider()
	{
		var s = Arcade();
		var raider = Raider();
		float hull = raider.td.health + raider.td.shield;
		s.Do("key I", "click Equip Swarm Launcher", "click Equip in Weapon Port 2", "key I", "key N", "wait 1", "hold Space", "wait 0.1");
		var warheads = ((TakeDamage[])Object.FindObjectsOfType(typeof(TakeDamage))).Where(t => t.name == "Swarm Warhead").ToArray();
		Assert.Equal(4, warheads.Length);
		var missile = warheads[0].transform.parent.Cast<Transform>().Single(t => t.name == "Swarm Carrier").GetComponent<TakeDamage>();
		Assert.False(missile.gameObject.active || missile.health > 0);
		Assert.All(warheads, w => Assert.Equal((missile.damageValue / 4, raider.transform), (w.damageValue, w.GetComponent<TargetAcquire>().combatTarget)));
		s.Do("release Space", "wait 0.5");
		Assert.DoesNotContain(warheads, w => w.gameObject.active); // spent on the raider
		Assert.True(raider.td.health + raider.td.shield < hull - 4 * warheads[0].damageValue * 0.75f);
	}

	// The detonator's signal arms the remote charge in range (the one carried here), which counts
	// down and blows up around the ship.
	[Fact]
	public void DetonatorArmsTheRemoteChargeThatThenExplodes()
	{
		var s = Arcade("Detonator");
		var charge = Zigfrak.playerInventory.GetItem("Remote Charge").GetComponent<Timebomb>();
		Assert.True(charge.isArmed);
		Assert.Contains("Carrying Bomb! Remote Charge (Detonation in ", s.Screen());
		float hull = Zigfrak.playerTD.health + Zigfrak.playerTD.shield;
		s.Do("wait 4");
		Assert.False(charge);
		Assert.InRange(hull - Zigfrak.playerTD.health - Zigfrak.playerTD.shield, 700, 2000); // 1000 to 2000, 75% to 100% of it
	}

	// The spore canister's mass infection hands the raider (a Xenoid) the symbioid virus, which
	// turns it Symbioid.
	[Fact]
	public void MassInfectionGivesTheVirusThatTurnsTheRaiderSymbioid()
	{
		var s = Arcade("Spore Canister");
		var raider = Raider();
		s.Do("wait 4");
		Assert.True(raider.inventory.GetItem("Symbioid Virus"));
		Assert.Equal(("Infected Raider", Faction.Symbioid), (raider.name, raider.ta.faction));
		Assert.Contains(StatusConsole.messages, m => m.text == "Raider becomes infected by");
	}

	// The tractor beam and the mining laser, used with the raider as the combat target, pull it in
	// and burn it; then a weapon's hit debuffs on it, dealt by the player: a sure disable, a push away
	// from the dealer, a cascade that spreads the plasma burn to hated units around, a splash that
	// passes over loot.
	[Fact]
	public void TractorMiningLaserAndHitDebuffsOnTheRaider()
	{
		var s = Arcade();
		var raider = Raider();
		float Gap() => Vector3.Distance(raider.transform.position, Zigfrak.player.position);
		float gap = Gap();
		s.Do("key N", "key I", "click Use Tractor Beam", "key I", "wait 3");
		Assert.True(Gap() < gap - 500);
		s.Do("key I", "click Use Tractor Beam", "click Use Mining Laser", "key I", "wait 0.5");
		Assert.Contains(raider.inventory.effects, e => e && e.description == "Suffering around 333 damage to health every 1.0 seconds.");
		Assert.Contains(Zigfrak.playerInventory.effects, e => e && e.name == "Cooldown: Mining Laser");
		Effect("Stasis Charge", raider.inventory).SetEffectInfo(100, Zigfrak.playerTD, raider.td);
		Effect("Impact Charge", raider.inventory).SetEffectInfo(100, Zigfrak.playerTD, raider.td);
		Effect("Plasma Cascade", raider.inventory).SetEffectInfo(1000, Zigfrak.playerTD, raider.td);
		float shield = raider.td.shield + raider.td.health;
		s.Do("wait 0.1");
		Assert.True(raider.td.IsUnitDisabled());
		var away = (raider.transform.position - Zigfrak.player.position).normalized;
		Assert.True(Vector3.Angle(raider.rigidbody.velocity, away) < 25);
		Assert.Equal(2000, raider.inventory.effects.Single(e => e && e.name == "Plasma Burn").GetComponent<DamageHitInfo>().amount); // the laser's and the cascade's, merged
		var errors = Session.Errors();
		s.Do("key I", "click Jettison Remote Charge", "key I"); // loot, which the splash passes over
		Effect("Plasma Splash", raider.inventory);
		s.Do("wait 2");
		Assert.True(raider.td.shield + raider.td.health < shield - 500);
		Assert.Empty(errors);
	}

	// The holo recording's transmission is a cut scene whose music outranks the galaxy's.
	[Fact]
	public void ACutScenePlaysWithItsMusicAndIsSkippedAndTheShipHums()
	{
		var s = new Session(start: false);
		PlayerPrefs.Reload();
		PlayerPrefs.SetInt("zigfrak.options.announceMusicTracks", 1);
		PlayerPrefs.Save();
		Program.Start();
		s.Do("wait 3", "click Play", "type Max", "click Commit", "wait 6");
		Assert.Contains(StatusConsole.messages, m => m.text == "Song: Nebula Drift");
		Assert.Contains(StatusConsole.messages, m => m.text == "Artist: The House Band");
		var hum = Zigfrak.player.GetComponent<AmbientSound>().audioSource;
		Assert.True(hum.loop && hum.isPlaying && hum.clip.name == Scenes.EngineHum);
		var galaxyMusic = MusicBox.current;

		s.Do("click Decline", "key I", "click Use " + Scenes.HoloRecording, "key I", "click Accept", "wait 2");
		Assert.Contains("[label] Incoming Transmission", s.Screen());
		Assert.False(Zigfrak.player.gameObject.active);
		Assert.Equal((251, "Briefing Theme"), (MusicBox.current.priority, MusicBox.current.audio.clip.name));
		Assert.True(!galaxyMusic || galaxyMusic.fade);
		Assert.Contains(StatusConsole.messages, m => m.text == "Song: Briefing Theme");

		s.Do("click esc: skip", "wait 1");
		Assert.DoesNotContain("Incoming Transmission", s.Screen());
		Assert.True(Zigfrak.player.gameObject.active && !CutScene.current && MusicBox.current.fade);
		Assert.True(hum.isPlaying);
	}

	// No caller in the game (the editor's tool), so through the start's builder.
	[Fact]
	public void GalaxyMakerPlacesStarsPlanetsAndStationsAndTheNamerNamesThemByTheMap()
	{
		new Session();
		var galaxy = Scenes.GenerateGalaxy().transform;
		Assert.Equal(new[] { "Azure", "Ember", "Verdant" }, galaxy.Cast<Transform>().Select(t => t.name).OrderBy(n => n));
		var ember = galaxy.Cast<Transform>().First(t => t.name == "Ember");
		var bodies = ember.Cast<Transform>().Select(t => t.GetComponent<Nameplate>()).OrderBy(p => p.name).ToArray();
		Assert.Equal(new[] { "Cinder Prime", "Cinder Secundus", Scenes.StationBody + " 1" }, bodies.Select(p => p.name));
		Assert.Equal(new[] { NameplateType.Planet, NameplateType.Planet, NameplateType.Station }, bodies.Select(p => p.type));
		Assert.All(bodies, p => Assert.Same(ember.GetComponent<Nameplate>(), p.parentPlate));
		Assert.Single(galaxy.GetComponentsInChildren<Nameplate>(), p => p.type == NameplateType.Station);
	}

	// The marks are timed with Begin/End as a script would (nothing in the game calls them).
	[Fact]
	public void BenchmarkerTableInADebugBuildSortsByTheClickedHeader()
	{
		System.Environment.SetEnvironmentVariable("DEBUG_BUILD", "1");
		try
		{
			var s = new Session();
			s.Do("wait 3", "click Play", "type Max", "click Commit", "wait 4");
			Benchmarker.Begin("Alpha"); System.Threading.Thread.Sleep(30); Benchmarker.End("Alpha");
			for (int i = 0; i < 3; i++) { Benchmarker.Begin("Beta"); Benchmarker.End("Beta"); }
			string Rows() { s.Do("wait 0.6"); return string.Join(" ", s.Screen().Split('\n').Where(l => l == "[label] Alpha" || l == "[label] Beta").Take(2)); }
			Assert.Equal("[label] Alpha [label] Beta", Rows());
			Assert.Contains("[button] Count", s.Screen());
			s.Do("click Count");
			Assert.Equal("[label] Beta [label] Alpha", Rows());
			s.Do("click Name");
			Assert.Equal("[label] Alpha [label] Beta", Rows());
		}
		finally { System.Environment.SetEnvironmentVariable("DEBUG_BUILD", null); Host.DebugBuild = false; }
	}

	[Fact]
	public void BlackjackCountsAcesHighWithinTheLimitAndRoshamboWraps()
	{
		var game = new GameObject("Blackjack").AddComponent<Blackjack>();
		var hand = (List<int>)typeof(Blackjack).GetField("playerHand", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
		int Value(params int[] cards) { hand.Clear(); hand.AddRange(cards); return game.HandValue(BlackjackPlayer.Player); }
		Assert.Equal(13, Value(0, 1));      // ace + two: the ace counts 11
		Assert.Equal(11, Value(0, 12));     // ace + king: the ace stays 1
		Assert.Equal(20, Value(11, 25));    // queen and king count 10

		var roshambo = new GameObject("Roshambo").AddComponent<Roshambo>();
		Assert.Equal(RoshamboPlayer.Human, roshambo.Judge((int)RoshamboChoice.Rock, (int)RoshamboChoice.Paper));
		Assert.Equal(RoshamboPlayer.Computer, roshambo.Judge((int)RoshamboChoice.Rock, (int)RoshamboChoice.Scissors));
		Assert.Equal(RoshamboPlayer.Human, roshambo.Judge((int)RoshamboChoice.Scissors, (int)RoshamboChoice.Rock));
		Assert.Equal(RoshamboPlayer.None, roshambo.Judge((int)RoshamboChoice.Paper, (int)RoshamboChoice.Paper));
	}
}
