// The rules the jobs rest on, built the game's way (GameObjects with the game's components in a scene
// builder) and driven frame by frame.
using System;
using UnityEngine;
using Xunit;

public class RuleTests
{
	static void Scene(Action build)
	{
		new Session(start: false);
		Host.Reset();
		Host.RegisterScene(0, "Rules", build);
		Host.LoadScene(0);
	}

	static GameObject Receiver(ZigEvent eventName)
	{
		var go = new GameObject(eventName + " Receiver");
		var d = go.AddComponent<DestroyOnSingleEvent>();
		d.eventName = eventName;
		d.destroyMethod = DestroyMethod.RecycleObject;
		return go;
	}

	// An instant event reaches its subscriber in the same call; queued ones wait
	// for the hub's LateUpdate, and every queued event goes out in that one frame.
	[Fact]
	public void EventHubDeliversInstantAtOnceAndTheWholeQueueInOneFrame()
	{
		Zigfrak.throwQueue.Clear();
		Zigfrak.subQueue.Clear();
		var queued = new[] { ZigEvent.Docked, ZigEvent.Undocked, ZigEvent.UsedItem, ZigEvent.CapturedShip };
		GameObject instant = null;
		var receivers = new GameObject[queued.Length];
		Scene(() =>
		{
			new GameObject("Registrar").AddComponent<Registrar>();
			var cam = Scenes.Make("Camera", typeof(Camera), typeof(AudioListener));
			var game = new GameObject("Game").AddComponent<Zigfrak>();
			game.mainCamera = game.systemCamera = game.galaxyCamera = cam.camera;
			game.listener = cam.GetComponent<AudioListener>();
			instant = Receiver(ZigEvent.EnteredSystem);
			for (int i = 0; i < queued.Length; i++) receivers[i] = Receiver(queued[i]);
		});
		Host.Step();

		Zigfrak.Throw(ZigEvent.EnteredSystem, null, null);
		Assert.False(instant.active);

		foreach (var e in queued) Zigfrak.Throw(e, null, null);
		Assert.All(receivers, r => Assert.True(r.active));
		Host.Step();
		Assert.All(receivers, r => Assert.False(r.active));
	}

	// The pool hands back the same copy, placed, named and reset, so its timer runs again.
	[Fact]
	public void PoolHandsBackTheSameCopyReset()
	{
		Scene(() => { });
		Host.BeginPrefab();
		var prefab = new GameObject("Spark");
		prefab.AddComponent<DeactivationTimer>().defaultTTL = 1;
		Host.EndPrefab();

		var first = Recycler.Activate(prefab.transform, Vector3.zero, Quaternion.identity);
		Host.Run(1.5f);
		Assert.False(first.gameObject.active);

		var again = Recycler.Activate(prefab.transform, new Vector3(5, 0, 0), Quaternion.identity);
		Assert.Same(first, again);
		Assert.True(again.gameObject.active);
		Assert.Equal("Spark", again.name);
		Assert.Equal(new Vector3(5, 0, 0), again.position);
		Host.Run(1.5f);
		Assert.False(again.gameObject.active);
	}

	// A target 1000 ahead crossing at 100/s, a 500/s shot: 100²t² + 1000² = 500²t².
	[Fact]
	public void InterceptOfACrossingTarget()
	{
		VelocityCalculator vc = null;
		Scene(() =>
		{
			var target = Scenes.Make("Target", typeof(Rigidbody));
			target.transform.position = new Vector3(0, 0, 1000);
			target.rigidbody.velocity = new Vector3(100, 0, 0);
			vc = Scenes.Make("Gun", typeof(VelocityCalculator)).GetComponent<VelocityCalculator>();
			vc.targetTransform = target.transform;
			vc.targetRigidbody = target.rigidbody;
			vc.bulletVelocityMagnitude = 500;
		});
		vc.Compute();
		float t = Mathf.Sqrt(1000f * 1000f / (500f * 500f - 100f * 100f));
		Assert.Equal(t, vc.time, 2);
		Assert.Equal(100 * t, vc.interceptPosition.x, 0);
		Assert.Equal(1000f, vc.interceptPosition.z, 1);
		Assert.Equal(new Vector3(-100, 0, 0), vc.relativeVelocity);
	}

	// 600 XP at level 1 (threshold 225) gives level 2 (threshold 500) with 375 left over.
	[Fact]
	public void LevelUpCarriesTheLeftoverAgainstTheNewThreshold()
	{
		KillCount kc = null;
		Scene(() => kc = Scenes.Make("Pilot", typeof(KillCount)).GetComponent<KillCount>());
		kc.AddMetric(Metric.Experience, 600);
		Assert.Equal(2, kc.GetMetric(Metric.Level));
		Assert.Equal(375, kc.GetMetric(Metric.Experience));
		Assert.Equal(500, kc.xpForLevel);
	}

	// A status line written while the GUI is hidden keeps its age until the GUI shows again.
	[Fact]
	public void StatusLineWaitsWhileTheGuiIsHidden()
	{
		Scene(() => Scenes.Make("Status Console", typeof(StatusConsole)).GetComponent<StatusConsole>().ttl = 1);
		try
		{
			Zigfrak.hideGUI = true;
			StatusConsole.Write("Held line");
			Host.Run(3);
			Assert.Contains(StatusConsole.messages, m => m.text == "Held line");
			Zigfrak.hideGUI = false;
			Host.Run(1.5f);
			Assert.DoesNotContain(StatusConsole.messages, m => m.text == "Held line");
		}
		finally { Zigfrak.hideGUI = false; }
	}
}
