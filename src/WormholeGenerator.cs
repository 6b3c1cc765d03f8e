/*
 * Opens a wormhole behind the player's ship when this item is used. OnEvent checks that the player
 * is undocked and that the spot 50000 units behind the ship is clear. It then picks a destination
 * (a random area of the current galaxy, one of destinationNames, or the current jump target) and
 * spawns the wormhole through Recycler, naming and tinting it. Finally it throws the ship backward
 * into the wormhole and shows a cooldown effect. Each failure path calls ClearLastUsedTime, so a
 * failed use costs no cooldown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class WormholeGenerator : MonoBehaviour {
	Item item;
	Vector3 startPosition;
	Vector3 targetPosition;

	public Transform wormhole;
	/// <summary>
	/// Lifetime handed to the wormhole's Shrink, or used as a Recycler deactivation delay when it
	/// has none; zero or less with no Shrink leaves the wormhole active.
	/// </summary>
	public int ttl = 38;

	public string[] destinationNames;
	public GalaxyName galaxyName;

	public Color color = Color.white;
	public bool randomDestination;

	public void Awake() {
		item = transform.GetComponent<Item>();
		Zigfrak.Sub(ZigEvent.UsedItem, gameObject);
	}

	public void OnEvent(RegistrarEvent @event) {
		if(@event.eventName != ZigEvent.UsedItem)
			return;
		if(!@event.obj1)
			return;
		var go = @event.obj1;
		if(go.transform != transform)
			return;
		if(Zigfrak.playerDock.dockingState != DockingState.None) {
			SubtitleConsole.Write("Can't create wormhole while docked.", Zigfrak.game.yellow);
			item.ClearLastUsedTime();
			return;
		}
		startPosition = Zigfrak.player.position;
		// The negative forward vector puts the spawn point 50000 units behind the owner, matching
		// the backward impulse at the end.
		targetPosition = startPosition + item.owner.forward * -50000.0F;
		var warning = false;
		// The probe radius is the diagonal of the owner's collider bounds; every overlapping
		// collider on the camera's layers blocks the spawn and writes the message once.
		foreach(var col in Physics.OverlapSphere(targetPosition, item.owner.collider.bounds.size.magnitude, Zigfrak.game.mainCamera.cullingMask)) {
			SubtitleConsole.Write("Wormhole failed: Solid object in the way.", Zigfrak.game.yellow);
			warning = true;
		}
		if(warning) {
			item.ClearLastUsedTime();
			return;
		}
		Transform go2 = null;
		if(wormhole)
			go2 = wormhole;
		else
			go2 = Zigfrak.game.wormholePrefab;
		var wormholeComponent = go2.GetComponent<Wormhole>();
		if(!wormholeComponent) {
			SubtitleConsole.Write("Wormhole failed: No wormhole available (bug?)", Zigfrak.game.red);
			item.ClearLastUsedTime();
			return;
		}
		Transform tar = null;
		// Random mode forces the current galaxy and resolves a random key of
		// PositionManager.areaIndex to a jump target.
		if(randomDestination) {
			galaxyName = Zigfrak.currentGalaxy;
			if(PositionManager.areaIndex == null) {
				SubtitleConsole.Write("Wormhole failed: No destinations available.", Zigfrak.game.red);
				item.ClearLastUsedTime();
				return;
			}
			var list = new List<string>(PositionManager.areaIndex.Keys);
			if(list.Count == 0) {
				SubtitleConsole.Write("Wormhole failed: No destinations available.", Zigfrak.game.red);
				item.ClearLastUsedTime();
				return;
			}
			tar = PositionManager.current.LookupJumpTarget(list[UnityEngine.Random.Range(0, list.Count)]);
			list.Clear();
			list = null;
		} else {
			if(destinationNames == null || destinationNames.Length == 0) {
				// With no configured names, the player's selected jump target is used unless it is
				// the place they were last at.
				var jumpTarget = PositionManager.current.JumpTarget();
				if(jumpTarget && jumpTarget != PositionManager.current.lastTarget)
					tar = jumpTarget;
			}
		}
		// Only a resolved target can match the last target.
		if(tar && tar == PositionManager.current.lastTarget) {
			SubtitleConsole.Write("Wormhole failed: You are already there.", Zigfrak.game.yellow);
			item.ClearLastUsedTime();
			return;
		}
		if(destinationNames.Length == 0 && !tar) {
			SubtitleConsole.Write("Wormhole failed: No jump target selected.", Zigfrak.game.yellow);
			item.ClearLastUsedTime();
			return;
		}
		if(destinationNames.Length != 0 && !tar)
			tar = PositionManager.current.LookupJumpTarget(destinationNames[UnityEngine.Random.Range(0, destinationNames.Length)]);
		// An unresolved target only fails inside the current galaxy; for another galaxy the
		// wormhole carries destinationNames[0] unresolved.
		if(!tar && galaxyName == Zigfrak.currentGalaxy) {
			SubtitleConsole.Write("Wormhole failed: Jump target not found.", Zigfrak.game.yellow);
			item.ClearLastUsedTime();
			return;
		}
		if(tar && PositionManager.BlockedByScenario(tar.name)) {
			item.ClearLastUsedTime();
			return;
		}
		// GalaxyName.None stands for the current galaxy.
		var currentGalaxy = galaxyName;
		if(currentGalaxy == GalaxyName.None)
			currentGalaxy = Zigfrak.currentGalaxy;
		var gameObject2 = Recycler.Activate(go2, targetPosition, Quaternion.identity);
		gameObject2.name = go2.name;
		var shrink = gameObject2.GetComponent<Shrink>();
		if(shrink)
			shrink.ttl = ttl;
		wormholeComponent = gameObject2.GetComponent<Wormhole>();
		wormholeComponent.galaxyName = currentGalaxy;
		if(randomDestination) {
			wormholeComponent.destinationNames = new [] { tar.name };
			gameObject2.name = "Unstable Wormhole";
			SubtitleConsole.Write("An unstable wormhole appears...", color);
		} else if(destinationNames.Length != 0 && !tar) {
			wormholeComponent.destinationNames = new [] { destinationNames[0] };
			// Inserts a space before each inner capital of the enum name, so FarReach becomes Far
			// Reach.
			string galaxyName = Regex.Replace(currentGalaxy.ToString(), "(\\B[A-Z])", " $1");
			gameObject2.name = gameObject2.name + "\n[" + galaxyName + "]";
			SubtitleConsole.Write("A wormhole to " + galaxyName + " appears...", color);
		} else if(tar) {
			wormholeComponent.destinationNames = new [] { tar.name };
			gameObject2.name = gameObject2.name + "\n[" + tar.name + "]";
			SubtitleConsole.Write("A wormhole to " + tar.name + " appears...", color);
		}
		// The tint uses the same color at one-eighth alpha; alpha is restored afterwards so later
		// messages use the full color.
		color.a = 0.125F;
		foreach(Transform child in gameObject2) {
			if(!child.renderer)
				continue;
			var mat = child.renderer.material;
			if(mat.HasProperty("_TintColor"))
				mat.SetColor("_TintColor", color);
		}
		color.a = 1.0F;
		// Velocity is zeroed first so the impulse gives the same backward speed whatever the
		// ship's prior motion.
		item.owner.rigidbody.velocity = Vector3.zero;
		item.owner.rigidbody.AddForce(item.owner.forward * -250000.0F, ForceMode.Impulse);
		Zigfrak.Flash();
		Zigfrak.Bloom();
		if(!shrink && ttl > 0)
			Recycler.Deactivate(gameObject2.gameObject, ttl);

		// Shows the remaining cooldown as a non-debuff effect on the player's inventory, using the
		// item's image.
		var effect = Zigfrak.game.genericEffect.ApplyEffect(Zigfrak.playerInventory, item.CooldownRemaining(), "Cooldown: " + name);
		effect.description = string.Empty;
		effect.timeToLive = item.CooldownRemaining();
		effect.isDebuff = false;
		effect.image = item.image;
		return;
	}
}
