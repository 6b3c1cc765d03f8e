/*
 * Tracks a game object's hull and shield and resolves what happens when it is hit or destroyed.
 * Hits arrive through HandleCollision or TakeDamageFromSource. These scale the damage by
 * difficulty, level, crits and damage type, pass it through armor and shield items, add hate to
 * the victim's hate list and call Explode at zero health. A coroutine ticking once per second
 * regenerates shield and then hull out of combat, and runs the player's last-chance countdown.
 * Explode awards XP from the hate list, scatters debris and loot, pushes nearby rigidbodies,
 * leaves a wreck and recycles the object. Awake records the starting values that ResetStates
 * restores when the object is reused.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class TakeDamage : MonoBehaviour {
	public Transform explosionPrefab;
	public Transform wreckPrefab;
	/// <summary>
	/// Inspector value captured in Awake, so ResetStates can put wreckPrefab back after it has been
	/// changed during play.
	/// </summary>
	private Transform originalWreckPrefab;
	public bool changeWreckName = true;
	public Transform[] fingerPrefabs;
	public Transform lootBoxPrefab;
	/// <summary>
	/// Shader property names for the shield overlay material: the tint colour and the scrolling
	/// texture offset.
	/// </summary>
	public static string tintColorKey="_TintColor";
	public static string offsetKey="_Offset";
	private static string tdKey="td";
	private static string transformKey="transform";
	private static string trailName="Trail";
	/// <summary>
	/// Starting hull, copied by ResetStates only when the object has no KillCount component; with
	/// one, ResetStates calls KillCount.UpdateHealth instead.
	/// </summary>
	public float baseHealth = 5000000;
	public float maxHealth;
	public float health;
	public float baseShield=0;
	public float maxShield;
	public float shield;
	public bool hasShieldPort=false;
	/// <summary>
	/// Components whose mitigation, resistance type and depletion effects LoseShield and
	/// LoseArmorDurability apply; when null, damage reaches the pools without mitigation.
	/// </summary>
	public Shield hasShield;
	public Armor hasArmor;
	/// <summary>
	/// Earliest time the shield depletion effect may fire again; LoseShield pushes it 60 seconds
	/// ahead each time it fires.
	/// </summary>
	private float nextShieldDepletionEffect = 0;
	/// <summary>
	/// Projectiles never regenerate, are never critted, give no XP or loot, and are removed quietly
	/// when they die off screen.
	/// </summary>
	public bool isProjectile=false;
	private bool wasProjectile;
	/// <summary>
	/// Impact explosives deal explosionDamage instead of damageValue and zero their own health on a
	/// hit, so the next slow tick explodes them.
	/// </summary>
	public bool explodeOnImpact=false;
	public bool specialPrefabLoot=false;
	public bool degrade=false;

	//Explosion-related properties
	public float wreckTTL=120;
	public float damageValue=0;

	/// <summary>
	/// Range and force drive the push applied in Explode; explosionDamage is only used as the
	/// impact damage in HandleCollision.
	/// </summary>
	public float explosionRange = 2500;
	public float explosionDamage = 2500;
	public float explosionForce = 2500;

	/// <summary>
	/// Transform credited for damage this object deals. ResetStates points it at the object itself,
	/// and a hit whose source shares the target's dealer is ignored.
	/// </summary>
	public Transform dealer;
	private Transform myTransform;
	private Rigidbody myRigidbody;
	private Transform lastDealer;
	private KillCount myKillCount;
	public TargetAcquire ta;
	public TargetAcquire dealerTA;
	public TakeDamage dealerTD;

	/// <summary>
	/// Scale for the debris and loot pieces Explode scatters: mineables get between half and one
	/// and a half times this, other objects between zero and half.
	/// </summary>
	public int numFingers = 18;
	/// <summary>
	/// Time of the last damaging hit; InCombat and RecentlyInCombat fall back to it when there is
	/// no TargetAcquire.
	/// </summary>
	public float lastHit;
	public Color shieldColor;
	private Material shieldMat;
	private float shieldOffset;
	/// <summary>
	/// Until this time the unit counts as disabled and does not regenerate; TakeDamageFromSource
	/// sets it when hull falls below 35%.
	/// </summary>
	public float disabledTimer = 0;
	public bool isCrippled;
	public bool mineable;
	/// <summary>
	/// When set, the damage handlers clamp health to a floor of 10 instead of 0.
	/// </summary>
	public bool unkillable;

	private CombatUnit unit;
	public DamageType damageType;
	private DamageType originalDamageType;
	public Item debuff;
	public float debuffChance;
	public float baseDebuffChance=0.50F;
	public float baseCritChance=0.15F;
	/// <summary>
	/// Read from the attacking object: the chance per hit of a 1.5x critical against a target that
	/// is not a projectile.
	/// </summary>
	public float critChance;
	private static Vector3 shakeVector=new Vector3(2.5f,2.5f,2.5f);
#pragma warning disable 0618

	/// <summary>
	/// Set by the first real explosion; Explode and both damage handlers then do nothing until
	/// ResetStates clears it.
	/// </summary>
	bool exploded;
	/// <summary>
	/// Text passed to TakeDamageLite when that call kills the player; the death message shows it
	/// before any dealer name.
	/// </summary>
	string destroyedBy = string.Empty;
	Transform destroyedByDealer;
	Transform destroyedByProjectile;

	public string originalName;
	public bool missionLootOnly=false;
	private bool wasMissionLootOnly;

	public bool logDamage=false;
	/// <summary>
	/// Radius in world units around the dying object inside which loot, packs, debris and boxes are
	/// placed.
	/// </summary>
	public static int lootSphereDistance=250;
	/// <summary>
	/// Inventory items only drop as pickups while TargetAcquire.pickups holds fewer than this many.
	/// </summary>
	public static int maxPickups=100;
	
	private static Zigfrak game;
	
	private static string destroyedText=" Destroyed";
	private static string criticalHitText="Crit!";
	public static string criticalHitStyle="Critical Hit";
	public static string hitStyle="Hit";
	
	bool berserk=false;
	float berserkTimer=0;

	//Last chance mechanic is used when the player's health is at zero
	bool lastChance;
	/// <summary>
	/// lastChanceTimer is the absolute end of the window and lastChanceWindow its length.
	/// lastChanceDuration is the remaining fuel in seconds: it drains 1 per slow tick while active
	/// and refills 0.5 per tick afterwards, never below 10 once refilling. Example: starting with
	/// 20 and surviving 8 ticks leaves 12, which takes 16 ticks to refill.
	/// </summary>
	float lastChanceTimer;
	float lastChanceWindow;
	public static float maxLastChanceDuration=20;
	public static float resetLastChanceDuration=10;
	float lastChanceDuration=maxLastChanceDuration;
	public static string[] lastChanceMessages=new string[]{
	"Kill or die!", "Your life flashes before your eyes...", "To the last I grapple with thee...", "From hell's heart I stab at thee...",
	"Kill or be killed!", "So, this is how it ends...", "Frak or get frakked!", "Just... one... last... kill!", "Your ship is falling apart...",
	"The hull of your ship crumbles...", "Your ship is venting atmosphere...", "The end is near.", "You will become a dead space pilot.",
	"No... not like this!", "It is very cold in space...", "You're not gonna make it!", "The piper's calling you to join him...",
	"Don't worry, it'll all be over soon...", "This is gonna be close...", "Hold on, let me get some popcorn...", "Hope you're wearing clean underwear...",
	"Mama said there'd be days like this...", "You feel your life slipping away...", "Fear accompanies the possibility of death...",
	"This is gonna sting...", "You are so screwed...", "It'll take a miracle...", "Cutting it a little close, aren't you?",
	"Your fate rests on a razor's edge...", "Today is a good day to die...", "This is what happens...", "Prepare to meet your maker...",
	"It burns with the power of shark!", "May you die well...", "See you in the next life...", "Well, you had a good run...",
	"You die soon!", "Wake up... time to die!", "It's the final countdown!"
	};
	/// <summary>
	/// Effect item applied to the player's inventory for the window; ClearLastChance and
	/// ResetStates recycle it.
	/// </summary>
	Item lastChanceEffect;

	/// <summary>
	/// Pulses between two shades per damage type. PingPong with length 1 moves the blend from 0 to
	/// 1 and back every two seconds of real time. Before the game singleton exists it returns
	/// white.
	/// </summary>
	public static Color DamageColor(DamageType thisType){
		if(!Zigfrak.game)
			return Color.white;
		Color retn=new Color();
		switch(thisType){
			case DamageType.Kinetic:retn=Color.Lerp(Color.white,Zigfrak.game.red,Mathf.PingPong(Time.realtimeSinceStartup,1));break;
			case DamageType.Thermal:retn=Color.Lerp(Zigfrak.game.yellow,Zigfrak.game.orange,Mathf.PingPong(Time.realtimeSinceStartup,1));break;
			case DamageType.Electro:retn=Color.Lerp(Zigfrak.game.cyan,Zigfrak.game.blue,Mathf.PingPong(Time.realtimeSinceStartup,1));break;
			case DamageType.Nuclear:retn=Color.Lerp((Color.gray+Zigfrak.game.green)*0.5f,(Zigfrak.game.green+Color.white)*0.5f,Mathf.PingPong(Time.realtimeSinceStartup,1));break;
			case DamageType.Strange:retn=Color.Lerp(Zigfrak.game.indigo,Zigfrak.game.magenta,Mathf.PingPong(Time.realtimeSinceStartup,1));break;
			default:
				retn=Zigfrak.game.red;
				break;
		}
		return retn;
	}
	public virtual void Awake() {
		// Strips a trailing "(Clone)", so code that reads originalName gets the prefab name.
		originalName=Regex.Replace(name,@"\(Clone\)$","");
		// Saves the inspector values of fields that change during play, so ResetStates can restore
		// them.
		originalDamageType=damageType;
		originalWreckPrefab=wreckPrefab;
		wasProjectile=isProjectile;
		wasMissionLootOnly=missionLootOnly;
		ResetStates();
	}
	/// <summary>
	/// Refills the shield and clears every combat, explosion, berserk and last-chance flag; Awake
	/// calls it once before first use.
	/// </summary>
	public virtual void ResetStates() {
		lastHit=disabledTimer=0;
		myTransform=transform;
		myRigidbody=myTransform.rigidbody;
		myKillCount=myTransform.GetComponent<KillCount>();
		// With a KillCount, hull values come from its UpdateHealth; otherwise the base fields are
		// copied. The shield is filled to maxShield in both cases.
		if(myKillCount)
			myKillCount.UpdateHealth();
		else{
			maxHealth=baseHealth;
			health=baseHealth;
			maxShield=baseShield;
		}
		shield=maxShield;
		ta=myTransform.GetComponent<TargetAcquire>();
		// The shield overlay is the third material slot; it starts with a black tint.
		if(renderer && renderer.materials!=null && renderer.materials.Length>2)
			shieldMat=renderer.materials[2];
		if(shieldMat)
			shieldMat.SetColor(TakeDamage.tintColorKey, Color.black);
		// A fresh object deals damage on its own behalf. The dealer comparisons in HandleCollision
		// and TakeDamageFromSource depend on these fields.
		dealer=myTransform;
		dealerTA=ta;
		dealerTD=this;
		exploded=false;
		// Only objects already given a CombatUnit through SetCombatUnit are made targetable again
		// here.
		if(ta && unit)
			ta.targetable=true;
		damageType=originalDamageType;
		unkillable=false;
		degrade=false;
		missionLootOnly=wasMissionLootOnly;
		isProjectile=wasProjectile;
		wreckPrefab=originalWreckPrefab;
		destroyedBy=string.Empty;
		destroyedByDealer=null;
		destroyedByProjectile=null;
		berserk=false;
		berserkTimer=0;
		lastChance=false;
		lastChanceTimer=0;
		lastChanceDuration=maxLastChanceDuration;
		if(lastChanceEffect){
			lastChanceEffect.Recycle();
			lastChanceEffect=null;
		}
	}
	/// <summary>
	/// Calls _SlowUpdate once per second. OnEnable starts a fresh loop each time, because Unity
	/// stops coroutines when the object is deactivated.
	/// </summary>
	IEnumerator SlowUpdate(){
		for(;;){
			yield return new WaitForSeconds(1);
			_SlowUpdate();
		}
	}
	public virtual void OnEnable(){
		StartCoroutine(SlowUpdate());
	}
	/// <summary>
	/// Scrolls the shield texture offset from 0 to 1 every 2.5 seconds and eases the tint toward a
	/// target. The target is black with no shield or above 97.5%, a cyan-tinted glow scaled by the
	/// shield fraction while recharging out of combat, and a shieldColor glow otherwise. Using
	/// Time.deltaTime as the lerp factor moves the tint a frame-dependent fraction per call.
	/// </summary>
	public virtual void AnimateShields(){
		if(!shieldMat && renderer!=null && renderer.materials!=null && renderer.materials.Length>2)
			shieldMat=renderer.materials[2];
		if(shieldMat && shieldMat.HasProperty(TakeDamage.tintColorKey)){
			shieldOffset=Mathf.Lerp(0,1,(Time.time%2.5f)/2.5f);
			shieldMat.SetFloat(TakeDamage.offsetKey,shieldOffset);
			if(maxShield==0){
				shieldMat.SetColor(TakeDamage.tintColorKey,Color.black);
				return;
			}else if(!InCombat() && shield<=maxShield*0.975f){
				shieldMat.SetColor(TakeDamage.tintColorKey,Color.Lerp(shieldMat.GetColor(TakeDamage.tintColorKey),Color.Lerp(shieldMat.GetColor(TakeDamage.tintColorKey),Color.cyan+shieldColor,shield/maxShield),Time.deltaTime));
			}else if(shield>maxShield*0.975f){
				shieldMat.SetColor(TakeDamage.tintColorKey,Color.Lerp(shieldMat.GetColor(TakeDamage.tintColorKey),Color.black,Time.deltaTime));
			}else
				shieldMat.SetColor(TakeDamage.tintColorKey,Color.Lerp(shieldMat.GetColor(TakeDamage.tintColorKey),Color.Lerp(Color.black,shieldColor,shield/maxShield),Time.deltaTime));
		}else if(renderer && renderer.materials!=null && renderer.materials.Length>2){
			shieldMat=renderer.materials[2];
		}
	}
	private void _SlowUpdate(){
		// Exploded or inactive objects skip the tick; the game reference is cached on first use.
		if(exploded || !gameObject.active)
			return;
		if(!game)
			game=Zigfrak.game;
		if(degrade){
			// Lerp with t=1 returns the end value, so a degrading object drops to zero health at
			// once and explodes at the end of this same call.
			health=Mathf.Lerp((float)health,(float)0,1);
		}else if(!mineable && !isProjectile && !explodeOnImpact && !specialPrefabLoot && !InCombat() && !lastChance && Time.time>disabledTimer){
			//If there is no danger, regenerate shield or health at respective rates
			float delta=0;
			// Regeneration runs only for ordinary objects out of combat, outside last chance and
			// past disabledTimer. The shield refills first, and the hull heals only once the
			// shield is full. Without a Shield component the rates are 5% of maxShield and 0.5% of
			// maxHealth per tick: a 400-point shield regains 20 per second and refills in 20
			// seconds.
			float orig_health=health;
			float orig_shield=shield;
			if(shield<maxShield){
				if(hasShield)
					delta=maxShield*hasShield.regeneration;
				else
					delta=maxShield*0.05f;
				// A negative rate from the Shield component becomes 1 point per tick; a rate of
				// exactly zero stays zero.
				if(delta<0)
					delta=1;
				shield+=delta;
				if(shield>maxShield)
					shield=maxShield;
			} else if (health<maxHealth){
				if(hasShield)
					delta=maxHealth*hasShield.healthRegeneration;
				else
					delta=maxHealth*0.005f;
				if(delta<0)
					delta=1;
				health+=delta;
				if(health>maxHealth)
					health=maxHealth;
			}
			// Player status messages only, skipped when health was already zero.
			if(this==Zigfrak.playerTD && orig_health!=0)
				CompareHealthThreshold(orig_health,orig_shield);
		}
		//Last chance mechanic for player only at moment
		if(this==Zigfrak.playerTD){
			// Once the window expires without a rescue, Explode falls through to the real
			// explosion, because it only defers while the timer is running. ClearLastChance then
			// resets the flags and refills health and shield.
			if(lastChance && Time.time>=lastChanceTimer){
				Explode();
				ClearLastChance();
				return;
			}else if (!lastChance && lastChanceDuration<maxLastChanceDuration){
				// Regenerate LC fuel while not actively using
				lastChanceDuration=Mathf.Clamp(lastChanceDuration+0.5f,resetLastChanceDuration,maxLastChanceDuration);
			}else if(lastChance && lastChanceDuration>0){
				// Deplete fuel while actively using
				lastChanceDuration=Mathf.Clamp(lastChanceDuration-1,0,maxLastChanceDuration);
				FadeInOut fadeScript=Zigfrak.game.mainCamera.GetComponent<FadeInOut>();
				// The fade tint goes from red to black with the elapsed fraction of the window.
				fadeScript.color=Color.Lerp(Color.red,Color.black,1-(lastChanceTimer-Time.time)/lastChanceWindow);
				fadeScript.alpha=0.75F;
			}
		}
		// Any path that leaves health at zero ends here within a second. This includes impact
		// explosives that zeroed their own health.
		if(health<=0)
			Explode();
	}
	/// <summary>
	/// Counts as in combat for 2.5 seconds after the TargetAcquire combat timer, or after lastHit
	/// when there is none. A zero timestamp never counts.
	/// </summary>
	public virtual bool InCombat(){
		return ((ta && ta.combatTimer>0 && Time.time<ta.combatTimer+2.5)||(!ta && lastHit>0 && Time.time<lastHit+2.5)==true);
	}
	/// <summary>
	/// Same test with a 12.5 second window.
	/// </summary>
	public virtual bool RecentlyInCombat(){
		return ((ta && ta.combatTimer>0 && Time.time<ta.combatTimer+12.5f)||(!ta && lastHit>0 && Time.time<lastHit+12.5)==true);
	}
	// Safely recycle this target without explosion
	public virtual void GoAway(){
		// Projectiles are only deactivated. Units are recycled through their CombatUnit, except
		// the player's ship, which is left in place. Anything else is removed from targeting and
		// deactivated.
		if(isProjectile)
			Recycler.Deactivate(gameObject);
		else if(unit){
			if(transform!=Zigfrak.player)
				unit.Recycle();
		}else{
			if(ta)
				TargetAcquire.RemoveTarget(ta);
			Recycler.Deactivate(gameObject);
		}
	}
	public virtual void Explode(){
		if(exploded)
			return;
		// For the player, the first Explode starts last chance instead, and further calls during
		// the window return at once. Only a call after the window ends, from _SlowUpdate, reaches
		// the real explosion.
		if(transform==Zigfrak.player){
			if(lastChance && Time.time<lastChanceTimer)
				return;
			if(!lastChance){				//Goes to last chance mode if Explode is called and lastChance is not true
				lastChance=true;
				// The window equals the remaining fuel, so back-to-back last chances get shorter
				// until the fuel refills.
				lastChanceTimer=Time.time+lastChanceDuration;
				lastChanceWindow=lastChanceDuration;
				SubtitleConsole.Clear();
				SubtitleConsole.isAlert=true;
				SubtitleConsole.Write("LAST CHANCE!",Color.white);
				SubtitleConsole.Write(lastChanceMessages[UnityEngine.Random.Range(0,lastChanceMessages.Length)],Zigfrak.game.orange);
				lastChanceEffect=Zigfrak.game.lastChanceEffect.ApplyEffect(Zigfrak.playerInventory,lastChanceDuration);
				Zigfrak.Ring();
				Zigfrak.Bloom();
				Zigfrak.Shake(8,shakeVector,shakeVector,25,25,0.5F);
				return;
			}
		}
		// Set before any effects, so a nested call reaching Explode again returns at the first
		// check.
		exploded=true;
		if(ta)
			ta.targetable=false;
		if(transform==Zigfrak.player){
			SubtitleConsole.isAlert=true;
			// The death message prefers TakeDamageLite's text, then a generic line when no dealer
			// is known, then dealer and projectile names when they differ, else the dealer alone.
			if(destroyedBy!=string.Empty){
				SubtitleConsole.Write("Your ship was destroyed by "+destroyedBy,Zigfrak.game.red);
				Debug.Log(("Info: Player killed by "+destroyedBy)+" at "+Time.realtimeSinceStartup);
			}else if(!destroyedByDealer){
				SubtitleConsole.Write("Your ship has been destroyed!",Zigfrak.game.red);
				Debug.Log("Info: Player was killed at "+Time.realtimeSinceStartup);
			}else if(destroyedByDealer){
				if(destroyedByProjectile && destroyedByDealer!=destroyedByProjectile){
					SubtitleConsole.Write("Destroyed by "+destroyedByDealer.name+"'s "+destroyedByProjectile.name+"!",Zigfrak.game.red);
					Debug.Log(("Info: Player killed by "+destroyedByDealer.name+"'s "+destroyedByProjectile.name)+" at "+Time.realtimeSinceStartup);
				}else{
					SubtitleConsole.Write("Your ship was destroyed by "+destroyedByDealer.name+"!",Zigfrak.game.red);
					Debug.Log("Info: Player killed by dealer \""+destroyedByDealer.name+"\" at "+Time.realtimeSinceStartup);
				}
			}
			Zigfrak.Throw(ZigEvent.Died,Zigfrak.player.gameObject,null);
			ContinueGame.OnDeath();
		}
		// A non-player object with no main camera, or already inactive, is removed without effects
		// or loot.
		if(transform!=Zigfrak.player)
			if(!Camera.main || !gameObject.active){
				GoAway();
				return;
			}
		
		Vector3 localPosition,vec;
		int i=0;
		float delta=0;
		float val=0;
		bool isBoss=false;
		if(unit && unit.isBoss)
			isBoss=true;
		// When the dead object shares the player's faction, its MissionLoot is handled for the
		// player and no XP is awarded.
		if(ta && ta.faction==Zigfrak.playerTA.faction){
			MissionLoot[] loot=GetComponents<MissionLoot>();
			for(;i<loot.Length;i++)
				loot[i].HandleLoot(Zigfrak.player,transform);
		}else if(ta && ta.hateList!=null){
			// Keys are copied into a list so both passes can look entries up by key, skipping any
			// that are gone. The first pass sums hate from active attackers only.
			float hated=0;
			float totalHated=0;
			TargetInfo targetInfo=new TargetInfo();
			float relativeThreat=0;
			float delta2=0;
			bool lootScaled=false;
			List<Transform> keys=new List<Transform>(ta.hateList.Keys);
			foreach(Transform key in keys){
				if(!key || !key.gameObject.active)
					continue;
				if(!ta.hateList.ContainsKey(key))
					continue;
				targetInfo=(TargetInfo)ta.hateList[key];
				hated=targetInfo.hated;
				totalHated+=hated;
			}
			foreach(Transform key in keys){
				if(!ta.hateList.ContainsKey(key))
					continue;
				targetInfo=(TargetInfo)ta.hateList[key];
				hated=targetInfo.hated;
				if(!key)
					continue;
				if(targetInfo.kc && targetInfo.td){
					// playerKill is true if the dead object's dealer is the player or this hate
					// entry is the player. Setting isBoss here is what enables packs, loot tables,
					// inventory drops and wreck contents for ordinary targets the player kills.
					bool playerKill=(dealerTA && dealerTA.transform==Zigfrak.player) || key==Zigfrak.player;
					if(playerKill)
						isBoss=true;
					// XP per attacker: relativeThreat compares the dead dealer's pools with the
					// attacker's, clamped to 0.5–2. delta2 is the attacker's hate share times 2.5,
					// capped at 1, so a 40% share earns full credit. The base is 40 plus 1.5 per
					// level above 1. Example: level 11 gives 55; a 20% share (0.5) and equal pools
					// (1) give 27.5, floored to 27, capped at 2% of xpForLevel and cut to a tenth
					// for mineables.
					relativeThreat=(dealerTD.maxHealth+dealerTD.maxShield)*1.00F/((targetInfo.td.maxShield+targetInfo.td.maxHealth)*1.00F);
					relativeThreat=Mathf.Clamp(relativeThreat,0.50F,2.0F);
					delta2=Mathf.Clamp((float)targetInfo.hated*1.00F/totalHated*2.5F,0,1);
					float exp=40+1.5F*(targetInfo.kc.GetMetric(Metric.Level)-1);
					if(playerKill && !isProjectile){
						float xp2=((delta2*relativeThreat)*exp);
						float xpMax=targetInfo.kc.xpForLevel*0.02f;
						if(xp2>xpMax)
							xp2=xpMax;
						if(mineable)
							xp2*=0.100F;
						CombatConsole.Write(name+destroyedText,game.red,transform);
						xp2=Mathf.Floor(xp2);
						if(xp2==0){
							StatusConsole.Write(name+destroyedText,game.green);
						}else if(targetInfo.kc.GetMetric(Metric.Level)>=KillCount.levelCap){
							int credits=KillCount.TradeCreditsForXP((int)xp2);
							StatusConsole.Write(name+destroyedText+" (+"+String.Format(InventoryUI.numberFormat,credits)+" Trade Credits)",game.green);
						}else{
							StatusConsole.Write(name+destroyedText+" (+"+String.Format(InventoryUI.numberFormat,xp2)+" XP)",game.green);
						}
						int scored=targetInfo.kc.AddKill((int)xp2,playerKill,name);
						// Scoring a kill during the attacker's own last chance rescues it:
						// ClearLastChance refills its health and shield.
						if(targetInfo.td.LastChance()){
							SubtitleConsole.Clear();
							SubtitleConsole.isAlert=true;
							SubtitleConsole.Write("Last Chance: Survived!",Zigfrak.game.green);
							targetInfo.td.ClearLastChance();
						}
						Zigfrak.Throw(ZigEvent.DestroyedTarget,key.gameObject,gameObject);
						// Items in minmaxDrops drop based on the count AddKill returns: always at
						// or above maxDrops, and with 50% chance from minDrops up. They are
						// scattered as a pickup or added to the player's inventory, and recycled
						// if the inventory rejects them.
						if(Item.minmaxDrops.ContainsKey(name)){
							Item thisMinMaxItem=(Item)Item.minmaxDrops[name];
							if(scored>=thisMinMaxItem.maxDrops || (scored>=thisMinMaxItem.minDrops && UnityEngine.Random.value<0.5F)){
								if(thisMinMaxItem.pickupContainer){
									vec=transform.position+UnityEngine.Random.insideUnitSphere*(float)TakeDamage.lootSphereDistance;
									Transform thisContainer=Pickup.Spawn(thisMinMaxItem,vec);
								}else{
									Item thisItem=Item.Spawn(thisMinMaxItem.name);
									if(!Zigfrak.playerInventory.AddItem(thisItem))
										thisItem.Recycle();
								}
							}
						}
					}
					// lootScaled limits MissionLoot handling to once per explosion, even when
					// several hate entries count as player kills.
					if(playerKill && !lootScaled){
						MissionLoot[] loot=GetComponents<MissionLoot>();
						for(int k=0;k<loot.Length;k++){
							loot[k].HandleLoot(key,transform);
						}
						lootScaled=true;
					}
				}
			}
		}
		Quaternion q=myTransform.rotation;
		Vector3 tPos=myTransform.position;
		// A projectile that dies off screen, or behind or within 1 unit of the camera, is removed
		// without explosion effects.
		if(Camera.main && isProjectile){
			Vector3 isVisible=Camera.main.WorldToScreenPoint(tPos);
			bool isVisible2=true;
			if((isVisible.x<0) || (isVisible.x>=Screen.width))
				isVisible2=false;
			else if((isVisible.y<0) || (isVisible.y>=Screen.height))
				isVisible2=false;
			else if(isVisible.z<1)
				isVisible2=false;
			if(!isVisible2){
				GoAway();
				return;
			}
		}
		// The camera follows the explosion if it was tracking this object; the effect lasts 8
		// seconds for objects and 1.5 for projectiles.
		if(explosionPrefab){
			Transform exp=Recycler.Activate(explosionPrefab,tPos,q);
			exp.name=explosionPrefab.name;
			if(Gunner.projectiles)
				exp.parent=Gunner.projectiles;
			if(game.cameraController.target==transform)
				game.cameraController.target=exp;
			delta=(!isProjectile ? 8f : 1.5f);
			Recycler.Deactivate(exp.gameObject,delta);
		}
		// The loop runs while i is below val, so a fractional count rounds up. With numFingers 18,
		// mineables scatter 9 to 27 pieces and other objects 0 to 9.
		if(fingerPrefabs!=null && numFingers>0 && fingerPrefabs.Length>0){
			val=0;
			if(mineable){
				val=numFingers*0.500F;
				val+=numFingers*UnityEngine.Random.value;
			}else{
				val=numFingers*0.500F*UnityEngine.Random.value;
			}
			i=0;
			for(;i<val;i++){
				vec=tPos+UnityEngine.Random.insideUnitSphere*(float)TakeDamage.lootSphereDistance;
				Quaternion fingerRotation=UnityEngine.Quaternion.LookRotation(vec-tPos);
				// The modulo keeps the index in range when Random.value returns exactly 1.
				Transform finger=(Transform)fingerPrefabs[(int)((UnityEngine.Random.value*fingerPrefabs.Length)%fingerPrefabs.Length)];
				Transform lootInstance=null;
				Item thisItem=(Item)finger.GetComponent(typeof(Item));
				// Prefabs carrying an Item become pickups lasting 300 s, unless missionLootOnly is
				// set. Interactable prefabs also last 300 s; anything else is debris gone in 5 to
				// 10 s.
				if(thisItem && !missionLootOnly){
					lootInstance=Pickup.Spawn(thisItem,vec);
					Recycler.Deactivate(lootInstance.gameObject,300);
				}else if(finger.GetComponent<Interactable>()){
					lootInstance=Recycler.Activate(finger,vec,fingerRotation);
					Recycler.Deactivate(lootInstance.gameObject,300);
					lootInstance.localScale=finger.localScale;
				}else{
					lootInstance=Recycler.Activate(finger,vec,fingerRotation);
					Recycler.Deactivate(lootInstance.gameObject,5+UnityEngine.Random.value*5);
					lootInstance.localScale=finger.localScale;
				}
				lootInstance.parent=Gunner.projectiles;
			}
		}
		Item lootItem=null;
		Inventory unitInventory=null;
		Pickup specialPickup=null;
		if(unit)
			unitInventory=unit.inventory;
		if(!isProjectile){
			// Rewards only for bosses or player kills, never projectiles or missionLootOnly
			// objects. A health pack drops if the player is under 50% hull, otherwise a shield
			// pack if under 25% shield; either lasts 60 s.
			if(isBoss && !missionLootOnly){
				// if the player is low on health or shield, drop a pack
				if(Zigfrak.playerTD && Zigfrak.playerTD.health<(Zigfrak.playerTD.maxHealth*0.500F)){
					vec=tPos+UnityEngine.Random.insideUnitSphere*(float)TakeDamage.lootSphereDistance;
					Transform pack=Pickup.Spawn(Zigfrak.game.healthPack,vec);
					Recycler.Deactivate(pack.gameObject,60);
				}else if((Zigfrak.playerTD && Zigfrak.playerTD.shield<(Zigfrak.playerTD.maxShield*0.250F))){
					vec=tPos+UnityEngine.Random.insideUnitSphere*(float)TakeDamage.lootSphereDistance;
					Transform pack=Pickup.Spawn(Zigfrak.game.shieldPack,vec);
					Recycler.Deactivate(pack.gameObject,60);
				}
				if(unit && unit.lazyLootTables!=null){
					for(int k=0;k<unit.lazyLootTables.Length;k++){
						unit.lazyLootTables[k].HandleLoot(transform.position);
					}
				}
				//Drop lootable items at random rates as long as the max pickups limit is not exceeded
				gameObject.SetActiveRecursively(true);
				// The item this object itself represents as a pickup is excluded from the
				// inventory drops below.
				if(specialPrefabLoot)
					specialPickup=GetComponent<Pickup>();
				// Items may drop up to two levels above the player's level.
				int playerLevel=Zigfrak.playerKC.GetMetric(Metric.Level)+2;
				// The inventory is unequipped before its slots are scanned. Drop chances: ammo and
				// unlisted types 50%, weapons and fuel 2.5%, engines 1.25%. Pickups expire after
				// 120 to 180 s. Dropped slots are cleared, so the wreck roll below cannot pick the
				// same item again.
				if(unitInventory && TargetAcquire.pickups.Count<maxPickups){
					unitInventory.UnequipAllItems();
					for(i=0;i<unitInventory.slots.Count;i++){
						lootItem=unitInventory.slots[i];
						if(!lootItem)
							continue;
						if(!lootItem.pickupContainer)
							continue;
						if(!lootItem.isLootable)
							continue;
						if(lootItem.requireLevel>playerLevel)
							continue;
						if(lootItem.name==name)
							continue;
						if(specialPickup && specialPickup.item==lootItem)
							continue;
						delta=0.500F;
						switch(lootItem.type){
							case ItemType.Ammo:delta=0.50F;break;
							case ItemType.Weapon:delta=0.025F;break;
							case ItemType.Fuel:delta=0.025F;break;
							case ItemType.Engine:delta=0.0125F;break;
							default:delta=0.500F;break;
						}
						if(UnityEngine.Random.value>delta)
							continue;
						lootItem.ClearLastUsedTime();
						localPosition=tPos+UnityEngine.Random.insideUnitSphere*(float)lootSphereDistance;
						Transform thisInstance=Pickup.Spawn(lootItem,localPosition);
						Recycler.Deactivate(thisInstance.gameObject,120+UnityEngine.Random.value*60);
						unitInventory.slots[i]=null;
					}
				}
			}
		}
		// The loot box gets a random orientation and no expiry timer here.
		if(lootBoxPrefab){
			vec=tPos+UnityEngine.Random.insideUnitSphere*(float)lootSphereDistance;
			Transform box=Recycler.Activate(lootBoxPrefab,vec,UnityEngine.Quaternion.LookRotation(UnityEngine.Random.insideUnitSphere));
		}
		//Pushed by explosion force
		float range=explosionRange;
		// Every rigidbody whose collider lies within explosionRange, on the main camera's culling
		// layers, gets the same push away from the centre. Distance does not weaken it, and the
		// object's own rigidbody is skipped.
		float expForce=explosionForce;
		Collider[] objectsInRange=Physics.OverlapSphere(tPos,range,game.mainCamera.cullingMask);
		i=0;
		Collider[] current=objectsInRange;
		for(int j=current.Length;i<j;i++){
			if(!current[i])
				continue;
			if(!current[i].rigidbody)
				continue;
			if(myRigidbody && current[i].transform==myRigidbody.transform)
				continue;
			vec=current[i].transform.position-tPos;
			vec.Normalize();
			current[i].rigidbody.AddForce(vec*expForce);
		}
		if(wreckPrefab){
			Transform wreck=Recycler.Activate(wreckPrefab,tPos,q);
			if(changeWreckName)
				wreck.name="Wrecked "+name;
			else
				wreck.name=wreckPrefab.name;
			Interactable wreckInteractive=wreck.GetComponent<Interactable>();
			// Wrecks of bosses and player kills without preset contents get a second roll at half
			// the pickup chances and with no level filter. Chosen items are stored as catalogue
			// entries looked up by originalName. An empty roll marks the wreck used and not
			// interactable.
			if(unitInventory && isBoss && !missionLootOnly){
				if(wreckInteractive)
					if(wreckInteractive.dispenserItems==null || wreckInteractive.dispenserItems.Length==0){
						List<Item> wreckItems=new List<Item>();
						for(i=0;i<unitInventory.slots.Count;i++){
							lootItem=unitInventory.slots[i];
							if(!lootItem)
								continue;
							if(!lootItem.pickupContainer)
								continue;
							if(!lootItem.isLootable)
								continue;
							if(lootItem.name==name)
								continue;
							if(specialPickup && specialPickup.item==lootItem)
								continue;
							delta=0.500F;
							switch(lootItem.type){
								case ItemType.Ammo:delta=0.250F;break;
								case ItemType.Weapon:delta=0.0125F;break;
								case ItemType.Fuel:delta=0.0125F;break;
								case ItemType.Engine:delta=0.0050F;break;
								default:delta=0.500F;break;
							}
							if(UnityEngine.Random.value>delta)
								continue;
							if(Item.items.ContainsKey(lootItem.originalName)){
								Item pickupContainer=(Item)Item.items[lootItem.originalName];
								if(pickupContainer)
									wreckItems.Add(pickupContainer);
								unitInventory.slots[i]=null;
							}
						}
						if(wreckItems.Count==0){
							wreckInteractive.wasUsed=true;
							wreckInteractive.isInteractable=false;
						}else{
							wreckInteractive.wasUsed=false;
							wreckInteractive.isInteractable=true;
							wreckInteractive.dispenserItems=wreckItems.ToArray();
						}
					}
			}else if(wreckInteractive && !wreckInteractive.showNameOnWreck){
				wreckInteractive.wasUsed=true;
				wreckInteractive.isInteractable=false;
			}
			if(Zigfrak.player && Zigfrak.player==transform)
				game.cameraController.target=wreck;
			wreck.transform.parent=Gunner.projectiles;
			// The wreck copies the dead object's scale, mesh and collider shape, so it matches the
			// object it replaces.
			wreck.transform.localScale=myTransform.localScale;
			MeshFilter override1=myTransform.GetComponent<MeshFilter>();
			MeshFilter target1=wreck.GetComponent<MeshFilter>();
			if(override1 && target1)
				target1.mesh=override1.sharedMesh;
			MeshCollider override2=wreck.GetComponent<MeshCollider>();
			MeshFilter override3=myTransform.GetComponent<MeshFilter>();
			if(override3!=null && override2)
				override2.sharedMesh=override3.sharedMesh;
			BoxCollider target2=wreck.GetComponent<BoxCollider>();
			if(target2){
				BoxCollider override4=myTransform.GetComponent<BoxCollider>();
				if(override4!=null){
					target2.center=override4.center;
					target2.size=override4.size;
				}
			}
			// The wreck gets the dead object's mass.
			if(wreck.rigidbody && myRigidbody){
				wreck.rigidbody.mass=myRigidbody.mass;
				// Both forces use VelocityChange, so mass is irrelevant; the wreck takes on the
				// ship's world-space velocity and spin.
				wreck.rigidbody.AddForce(myRigidbody.velocity,ForceMode.VelocityChange);
				wreck.rigidbody.AddTorque(myRigidbody.angularVelocity,ForceMode.VelocityChange);
			}
			if(Gunner.projectiles)
				wreck.parent=Gunner.projectiles;
			// A wreckTTL of zero or less leaves the wreck in place indefinitely; otherwise its
			// deactivation timer is tagged with the prefab name.
			if(wreckTTL>0){
				DeactivationTimer wreckTimer=Recycler.Deactivate(wreck.gameObject,wreckTTL);
				wreckTimer.originalName=wreckPrefab.name;
			}
		}
		GoAway();
	}
	/// <summary>
	/// specialPrefabLoot alone does not pass this trigger filter, although HandleCollision accepts
	/// it.
	/// </summary>
	public virtual void OnTriggerEnter(Collider thisCollider){
		if(!isProjectile && !explodeOnImpact)
			return;
		HandleCollision(thisCollider);
	}
	public virtual void HandleCollision(Collider thisCollider){
		if(!isProjectile && !explodeOnImpact && !specialPrefabLoot)
			return;
		if(!myTransform)
			return;
		// Hits on the own dealer and on colliders without TargetAcquire are ignored. When the
		// dealer has a TargetAcquire, only factions it rates as Hated are damaged.
		if(thisCollider.transform==dealer)
			return;
		TargetAcquire otherTA=thisCollider.GetComponent<TargetAcquire>();
		if(!otherTA)
			return;
		if(otherTA && dealerTA!=null && dealerTA.ReputationForFaction(otherTA.faction)!=Reputation.Hated)
			return;
		float finalDamage=(!explodeOnImpact ? damageValue : explosionDamage);
		TakeDamage otherTD=otherTA.GetTakeDamage();
		if(otherTD!=null){
			if(otherTD.dealer==dealer)
				return;
			// Impact explosives add hate of 1 both ways, so the struck unit and the dealer target
			// each other.
			if(explodeOnImpact || specialPrefabLoot)
				AddHateFromSource(dealerTA,otherTA,otherTD.dealerTD,otherTD.dealer,1);
			if(otherTD.explodeOnImpact || otherTD.specialPrefabLoot)
				AddHateFromSource(otherTA,dealerTA,dealerTD,dealer,1);
			// An impact explosive zeroes its own health and explodes on the next slow tick.
			// specialPrefabLoot objects survive the hit, and plain projectiles explode at once.
			otherTD.TakeDamageFromSource((int)finalDamage,myTransform,DamageScope.HealthAndShield);
			if(explodeOnImpact)
				health=0;
			else{
				if(specialPrefabLoot)
					return;
				Explode();
			}
		}
	}
	/// <summary>
	/// Order matters: scale the damage, validate the source, roll the amount and crit, adjust for
	/// level, add damage-type effects, apply it through armor and shield, clamp, record hate, then
	/// disable, debuff or explode. Damage from an inactive source, or while no player exists, is
	/// dropped.
	/// </summary>
	public virtual void TakeDamageFromSource(int damage,Transform source,DamageScope scope) {
		if(exploded || !gameObject.active)
			return;
		if(source && source.gameObject.active && Zigfrak.player){
			float level=Zigfrak.playerKC.GetMetric(Metric.Level);
			float playerFloor=10;
			// Easy difficulty (0) halves damage to the player and doubles damage to others; hard
			// (2) does the reverse. Below level 10 the player also takes less and deals more: at
			// level 5, 100 damage to the player becomes 56 and 100 to an enemy becomes 250.
			if(transform==Zigfrak.player){
				switch(Options.difficulty){
					case 0:damage=(int)(damage*0.5F);break;
					case 2:damage=(int)(damage*2.0F);break;
				}
				if(level<playerFloor)
					damage=(int)(damage*Mathf.Lerp(0.125f,1,level/playerFloor));
			}else{
				switch(Options.difficulty){
					case 0:damage=(int)(damage*2.0F);break;
					case 2:damage=(int)(damage*0.5F);break;
				}
				if(level<playerFloor)
					damage=(int)(damage*Mathf.Lerp(4,1,level/playerFloor));
			}
			bool crit=false;
			float origHealth=health;
			float origShield=shield;
			// Hits from the same dealer are ignored, so a unit's own projectiles never hurt it. A
			// projectile source is credited to its dealer for hate, targeting and death messages.
			TakeDamage otherTD=source.GetComponent<TakeDamage>();
			// this can happen if we get destroyed by a target without explanation
			if(otherTD==null)
				return;
			if(otherTD.dealer==dealer)
				return;
			Transform thisSource=source;
			if(otherTD.dealer)
				thisSource=otherTD.dealer;
			lastDealer=thisSource;
			if(!lastDealer)
				return;
			if(lastDealer==transform)
				return;
			bool isPlayer=(dealer==Zigfrak.player || thisSource==Zigfrak.player);
			if(damage<1)
				return;
			// The roll keeps 50–100% of the scaled damage. A crit, rolled against the source's
			// critChance, multiplies it by 1.5.
			float delta=damage*0.500F+UnityEngine.Random.value*damage*0.500F;
			if(!isProjectile && !explodeOnImpact){
				if(UnityEngine.Random.value<otherTD.critChance){
					delta*=1.5F;
					crit=true;
					if(isPlayer && Camera.main)
						CombatConsole.Write(criticalHitText,Zigfrak.game.red,transform,criticalHitStyle);
				}
			}
			KillCount otherKC=null;
			if(otherTD.dealerTD)
				otherKC=otherTD.dealerTD.GetKillCount();
			// Level scaling through ReceivedDamage compares the attacker's dealer level with this
			// object's dealer level.
			if(dealerTD && otherKC){
				KillCount thisKC=dealerTD.GetKillCount();
				if(thisKC){
					float dealerLevel=otherKC.GetMetric(Metric.Level);
					float receiverLevel=thisKC.GetMetric(Metric.Level);
					delta=ReceivedDamage(delta,dealerLevel,receiverLevel);
				}
			}
			// A single hit never takes more than a quarter of the player's max health, nor less
			// than 1.
			if(this==Zigfrak.playerTD)
				delta=Mathf.Clamp(delta,1,maxHealth*0.250F);
			// The player's hits add 5 score points, or 25 on a crit.
			if(otherKC && otherKC==Zigfrak.playerKC){
				otherKC.AddMetric(Metric.Hits,1);
				int scoreValue=(!crit ? 5 : 25);
				otherKC.AddScore(scoreValue);
			}		
			// A dealer without a target turns on the attacker, unless it is friendly-typed.
			if((dealerTA && !dealerTA.target && dealerTA.targetType!=TargetType.Friendly))
				dealerTA.SetTarget(thisSource);
			float temp;
			TakeDamage thisTD=otherTD;
			DamageType dtype=thisTD.damageType;
			int damage2=0;
			// Strange becomes Nuclear 12.5%, Electro 12.5%, Thermal 25% or Kinetic 50%. Kinetic
			// adds 10% as extra health-and-shield damage, Thermal 5% to hull only, Electro 10% to
			// shield only, all through TakeDamageLite, which rerolls them to 75–100%. Nuclear
			// scales the hit to 50–150%: any excess over 100% becomes an extra lite hit, otherwise
			// the main hit shrinks.
			if(dtype!=DamageType.None){
				if(dtype==DamageType.Strange){
					temp=UnityEngine.Random.value;
					if(temp<0.125f)
						dtype=DamageType.Nuclear;
					else if (temp<0.25f)
						dtype=DamageType.Electro;
					else if (temp<0.50f)
						dtype=DamageType.Thermal;
					else
						dtype=DamageType.Kinetic;
				}
				if(dtype==DamageType.Kinetic){
					damage2=(int)(delta*0.1f);
					if(damage2>0)
						TakeDamageLite(damage2,DamageScope.HealthAndShield,string.Empty,DamageColor(thisTD.damageType));
				}else if(dtype==DamageType.Thermal){
					damage2=(int)(delta*0.05f);
					if(damage2>0)
						TakeDamageLite(damage2,DamageScope.Health,string.Empty,DamageColor(thisTD.damageType));
				}else if(dtype==DamageType.Electro){
					damage2=(int)(delta*0.100F);
					if(damage2>0)
						TakeDamageLite(damage2,DamageScope.Shield,string.Empty,DamageColor(thisTD.damageType));
				}else if(dtype==DamageType.Nuclear){
					temp=(delta*0.5f+delta*UnityEngine.Random.value);
					if(temp>delta){
						temp-=delta;
						TakeDamageLite((int)temp,DamageScope.HealthAndShield,string.Empty,DamageColor(thisTD.damageType));
					}else
						delta=temp;
				}
			}
			Item thisArmor=null;
			if(unit && unit.armorPort && unit.armorPort.item)
				thisArmor=unit.armorPort.item;
			// Armor items take hull damage and Overshield items take shield damage;
			// LoseArmorDurability returns the mitigated amount, kept in delta. In the combined
			// scope, a negative shield carries its overflow into hull or armor, and the shield is
			// set to zero.
			if(scope==DamageScope.Health){
				if(logDamage)
					print(name+" takes "+delta+" health damage from "+source+" ("+thisSource+")");
				if(thisArmor && thisArmor.type==ItemType.Armor && delta>0)
					delta=LoseArmorDurability(thisArmor,(int)delta,dtype);
				else
					health-=delta;
			}else if(scope==DamageScope.Shield){
				if(logDamage)
					print(name+" takes "+delta+" shield damage from "+source+" ("+thisSource+")");
				if(thisArmor && thisArmor.type==ItemType.Overshield && delta>0)
					delta=LoseArmorDurability(thisArmor,(int)delta,dtype);
				else
					LoseShield((int)delta,dtype);
			}else if(scope==DamageScope.HealthAndShield){
				if(logDamage)
					print(name+" takes "+delta+" health+shield damage from "+source+" ("+thisSource+")");
				if(thisArmor && thisArmor.type==ItemType.Overshield && delta>0)
					delta=LoseArmorDurability(thisArmor,(int)delta,dtype);
				else
					LoseShield((int)delta,dtype);
				if(shield<0){
					if(thisArmor && thisArmor.type==ItemType.Armor && delta>0)
						delta=LoseArmorDurability(thisArmor,(int)shield*-1,dtype);
					else
						health+=shield;
					shield=0;
				}
			}
			// A crit on the player wears out gear: val2 is 750 times the hit's share of max hull
			// plus shield, capped at 750. Each item with durability loses a random 0 to val2 and
			// is destroyed below 1. Example: 100 damage against 1000 total allows up to 75 per
			// item.
			if(crit && unit && unit.transform==Zigfrak.player){
				float delta2=delta/(maxHealth+maxShield);
				float val2=delta2*750;
				if(val2>750)
					val2=750;
				if(unit.shieldPort && unit.shieldPort.item && unit.shieldPort.item.maxDurability!=0){
					Item shieldItem=unit.shieldPort.item;
					shieldItem.durability-=(val2*UnityEngine.Random.value);
					if(shieldItem.durability<1){
						SubtitleConsole.Write("Your "+shieldItem.name+" was destroyed in combat!",Zigfrak.game.red);
						unit.inventory.Unequip(shieldItem);
						unit.inventory.RemoveItem(shieldItem);
						shieldItem.Recycle();
					}
				}
				if(unit.inventory.weaponPorts!=null){
					Component[] weaponPorts=unit.inventory.weaponPorts;
					for(int j=0;j<weaponPorts.Length;j++){
						Item weaponItem=((WeaponPort)weaponPorts[j]).item;
						if(!weaponItem)
							continue;
						if(weaponItem.maxDurability==0)
							continue;
						weaponItem.durability-=(val2*UnityEngine.Random.value);
						if(weaponItem.durability<1){
							SubtitleConsole.Write("Your "+weaponItem.name+" was destroyed in combat!",Zigfrak.game.red);
							unit.inventory.Unequip(weaponItem);
							unit.inventory.RemoveItem(weaponItem);
							weaponItem.Recycle();
						}
					}
				}
				if(unit.inventory.enginePorts!=null){
					Component[] enginePorts=unit.inventory.enginePorts;
					for(int j=0;j<enginePorts.Length;j++){
						Item engineItem=((EnginePort)enginePorts[j]).item;
						if(!engineItem)
							continue;
						if(engineItem.maxDurability==0)
							continue;
						engineItem.durability-=(val2*UnityEngine.Random.value);
						if(engineItem.durability<1){
							SubtitleConsole.Write("Your "+engineItem.name+" was destroyed in combat!",Zigfrak.game.red);
							unit.inventory.Unequip(engineItem);
							unit.inventory.RemoveItem(engineItem);
							engineItem.Recycle();
						}
					}
				}
				if(UnityEngine.Random.value<0.500F){
					if(UnityEngine.Random.value<0.50F)
						Zigfrak.Ring();
					Zigfrak.Bloom();
					Zigfrak.Shake(8,shakeVector,shakeVector,25,25,0.5F);
				}
			}
			// Status messages compare against the values from before this hit.
			if(this==Zigfrak.playerTD && health>0)
				CompareHealthThreshold(origHealth,origShield);
			if(shield<0)
				shield=0;
			if(unkillable && health<10)
				health=10;
			else if(health<0)
				health=0;
			// Only a positive hit refreshes the timestamps that InCombat reads.
			if(delta>0){
				lastHit=Time.time;
				if(ta)
					ta.combatTimer=lastHit;
			}
			// second part of this relates to scoring kills, this is the part that makes things aggro against us
			otherTD=otherTD.dealerTD;
			if(!otherTD)
				return;
			// Hate goes against the attacker's dealer on this object's list, and also on the
			// dealer's list when that is a different TargetAcquire.
			TargetAcquire otherTA2=otherTD.ta;
			if(ta && otherTA2){
				AddHateFromSource(ta,otherTA2,otherTD,thisSource,(int)delta);
			}
			if(dealerTA && otherTA2 && dealerTA!=ta)
				AddHateFromSource(dealerTA,otherTA2,otherTD,thisSource,(int)delta);
			// Damage numbers are shown only when the player is involved as dealer or attacker.
			if(isPlayer){
				if(Camera.main){
					Color c2=DamageColor(thisTD.damageType);
					CombatConsole.Write((int)delta,c2,transform,(!crit ? hitStyle : criticalHitStyle));
				}
			}
			// A hit flashes the shield tint toward yellow, scaled by the remaining shield
			// fraction.
			if(shield>0 && shieldMat){
				Color col=Color.Lerp(Color.black,Color.yellow+shieldColor,(shield/maxShield));
				shieldMat.SetColor(TakeDamage.tintColorKey,col);
			}
			// Below 35% hull, a non-imposter target is disabled for 10 s if it is the player and
			// 30 s otherwise. A new period starts only more than 10 s after the previous one
			// ended, so disables cannot chain back to back.
			if((health/maxHealth)<0.350F)
				if(ta && !ta.isImposter){
					float disableTime=((transform==Zigfrak.player) ? 10.00f : 30.00f);
					if(Time.time>disabledTimer+10)
						disabledTimer=Time.time+disableTime;
				}
			// Crits on units can apply the attacker's debuff, with the attacker's debuffChance.
			if(crit && thisTD.debuff && !isProjectile && unit){
				if(UnityEngine.Random.value<=thisTD.debuffChance){
					Item inst=thisTD.debuff.ApplyEffect(unit.inventory,thisTD.debuff.timeToLive);
					if(inst!=null)
						inst.SetEffectInfo((int)delta,otherTD,this);
					else
						Debug.LogError("BUG? "+thisTD.debuff.name+" for unit "+unit.name+" could not be instantiated",transform);
				}
			}
			// AI units switch to avoiding after taking a crit.
			if(crit && unit && unit.autopilot && unit.transform!=Zigfrak.player)
				unit.autopilot.avoiding=true;
			// When the player dies here, the dealer and projectile are kept for the death message.
			if(!isProjectile && health<=0){
				if(transform==Zigfrak.player){
					destroyedByDealer=thisSource;
					destroyedByProjectile=source;
				}
				Explode();
			}
		}
	}
	/// <summary>
	/// Returns the damage left after armor. Durability falls by the hit's fraction of the matching
	/// pool times mitigation, and a matching resistance type applies mitigation a second time.
	/// Example: 200 damage, maxHealth 1000, mitigation 0.5 gives 100 damage and costs 10% of
	/// maxDurability; with resistance, 50 damage and 5%. Armor that falls below 1 durability is
	/// removed from the unit and recycled.
	/// </summary>
	public virtual int LoseArmorDurability(Item armorItem,int amount,DamageType dtype){
		int retn;
		if(!hasArmor){
			retn=amount;
		}else{
			float delta=0;
			switch(armorItem.type){
				case ItemType.Armor:delta=(amount/maxHealth);break;
				case ItemType.Overshield:delta=(amount/maxShield);break;
			}
			delta*=hasArmor.mitigation;
			amount=(int)(amount*hasArmor.mitigation);
			if(dtype!=DamageType.None && dtype==hasArmor.resistanceType){
				delta*=hasArmor.mitigation;
				amount=(int)(amount*hasArmor.mitigation);
			}
			float value=(armorItem.maxDurability*delta);
			armorItem.durability-=value;
			if(armorItem.durability<1){
				if(hasArmor.depletionEffect)
					hasArmor.ApplyEffect(hasArmor.depletionEffect);
				if(armorItem.owner==Zigfrak.player)
					SubtitleConsole.Write("Your "+armorItem.name+" was destroyed!");
				unit.inventory.Unequip(armorItem);
				unit.inventory.RemoveItem(armorItem);
				armorItem.Recycle();
				unit.armorPort.item=null;
				hasArmor=null;
			}
			retn=amount;
		}
		return retn;
	}
	/// <summary>
	/// Without a Shield component the amount comes straight off. Otherwise mitigation applies,
	/// twice for the resisted type, and a shield crossing from positive to zero fires its depletion
	/// effect at most once per 60 s.
	/// </summary>
	public virtual void LoseShield(int amount,DamageType dtype){
		int origShield;
		if(!hasShield){
			shield-=amount;
			return;
		}
		amount=(int)(amount*hasShield.mitigation);
		if(dtype!=DamageType.None && dtype==hasShield.resistanceType)
			amount=(int)(amount*hasShield.mitigation);
		origShield=(int)shield;
		shield-=amount;
		if(origShield>0 && shield<=0 && hasShield.depletionEffect && UnityEngine.Time.time>nextShieldDepletionEffect){
			hasShield.ApplyEffect(hasShield.depletionEffect);
			nextShieldDepletionEffect=UnityEngine.Time.time+60f;
		}
	}
	/// <summary>
	/// Raises thisTA's hate for thisDealer, creating the entry on first damage and telling the
	/// player when the list is the player's. Damage from the player counts four times, and a
	/// TargetAcquire that rates the source's faction Friendly records nothing.
	/// </summary>
	public static void AddHateFromSource(TargetAcquire thisTA,TargetAcquire sourceTA,TakeDamage sourceTD,Transform thisDealer,int finalDamage){
		if(!sourceTD)
			Debug.LogError("Bug: Tried to add hate without a source",thisTA.transform);
		else if(sourceTD.isProjectile)
			Debug.LogError("Bug: Tried to add hate from a projectile ("+sourceTD.name+")",thisTA.transform);
		else{
			if(sourceTD==Zigfrak.playerTD)
				finalDamage=(int)(finalDamage*4);
			if(thisTA && sourceTA && thisTA.ReputationForFaction(sourceTA.faction)!=Reputation.Friendly){
				TargetInfo targetInfo=new TargetInfo();
				if(thisTA.hateList.ContainsKey(thisDealer))
					targetInfo=(TargetInfo)thisTA.hateList[thisDealer];
				else{
					if(thisTA==Zigfrak.playerTA)
						StatusConsole.Write("Taking damage from "+thisDealer.name+"!",Zigfrak.game.orange);
					targetInfo=new TargetInfo(thisDealer,sourceTD,sourceTA,sourceTD.GetKillCount());
				}
				targetInfo.time=Time.time;
				targetInfo.hated+=finalDamage;
				thisTA.hateList[thisDealer]=(TargetInfo)targetInfo;
			}
		}
	}
	/// <summary>
	/// Lesser damage from side effects, with no crit, level scaling, hate or damage-type rules.
	/// Negative damage heals.
	/// </summary>
	public virtual int TakeDamageLite(int damage,DamageScope scope,string text,Color color){
		int finalDamage=0;
		float origHealth;
		float origShield;
		Item thisArmor;
		if(!exploded && gameObject.active){
			if(damage!=0){
				// During last chance, healing is ignored while positive damage still applies.
				if(!lastChance || damage>=0){
					origHealth=health;
					origShield=shield;
					// 75% plus up to 25% random, each part truncated: 10 damage gives 7 plus 0 to
					// 2, so 7 to 9.
					finalDamage=(int)(finalDamage+damage*0.750F);
					finalDamage=(int)(finalDamage+UnityEngine.Random.value*damage*0.250F);
					if(finalDamage!=0){
						thisArmor=null;
						if(unit && unit.armorPort && unit.armorPort.item)
							thisArmor=unit.armorPort.item;
						if(scope==DamageScope.Health){
							if(logDamage)
								Debug.Log(name+" takes "+finalDamage+" health damage (lite)");
							if(thisArmor && thisArmor.type==ItemType.Armor && finalDamage>0)
								finalDamage=LoseArmorDurability(thisArmor,(int)finalDamage,DamageType.None);
							else
								health-=finalDamage;
						}else if(scope==DamageScope.Shield){
							if(logDamage)
								Debug.Log(name+" takes "+finalDamage+" shield damage (lite)");
							// Shield-only damage against an empty shield does nothing.
							if(shield==0 && finalDamage>0)
								return 0;
							if(thisArmor && thisArmor.type==ItemType.Overshield && finalDamage>0)
								finalDamage=LoseArmorDurability(thisArmor,(int)finalDamage,DamageType.None);
							else
								LoseShield((int)finalDamage,DamageType.None);
						}else if(scope==DamageScope.HealthAndShield){
							if(logDamage)
								Debug.Log(name+" takes "+finalDamage+" health+shield (lite)");
							if(thisArmor && thisArmor.type==ItemType.Overshield && finalDamage>0)
								finalDamage=LoseArmorDurability(thisArmor,(int)finalDamage,DamageType.None);
							else
								LoseShield((int)finalDamage,DamageType.None);
							if(shield<0){
								if(thisArmor && thisArmor.type==ItemType.Armor && finalDamage>0)
									finalDamage=LoseArmorDurability(thisArmor,(int)(shield*-1),DamageType.None);
								else
									health+=shield;
								shield=0;
							}else if(shield>maxShield){
								health+=(shield-maxShield);
								shield=maxShield;
							}
						}
						// Both pools are clamped both ways, because healing also passes through
						// here.
						if(unkillable && health<10)
							health=10;
						else if(health<0)
							health=0;
						else if(health>maxHealth)
							health=maxHealth;
						if(shield<0)
							shield=0;
						else if(shield>maxShield)
							shield=maxShield;
						if(this==Zigfrak.playerTD && health>0)
							CompareHealthThreshold(origHealth,origShield);
						if(finalDamage>0){
							lastHit=Time.time;
							if(ta)
								ta.combatTimer=lastHit;
						}
						if(Camera.main)
							CombatConsole.Write((int)finalDamage,color,transform,"Lesser Hit");
						// The text passed in becomes the player's death reason.
						if(!isProjectile && health<=0 && finalDamage>0){
							if(transform==Zigfrak.player)
								destroyedBy=text;
							Explode();
						}
					}
				}
			}
		}
		// Every path returns 0.
		return 0;
	}
	/// <summary>
	/// Shows at most one message per call, in this order of priority: hull at or below half, shield
	/// at or below a third, shield empty, hull full, shield full.
	/// </summary>
	public virtual void CompareHealthThreshold(float origHealth,float origShield){
		float halfHealth=maxHealth*0.5F;
		float thirdShield=maxShield*0.333F;
		if(origHealth>halfHealth && health<=halfHealth){
			StatusConsole.isAlert=true;
			StatusConsole.Write("Hull failure imminent",Zigfrak.game.yellow);
		}else if(origShield>thirdShield && shield<=thirdShield){
			StatusConsole.isAlert=true;
			StatusConsole.Write("Shield failure imminent",Zigfrak.game.yellow);
		}else if(origShield>0 && shield==0){
			StatusConsole.isAlert=true;
			StatusConsole.Write("Shields have failed",Zigfrak.game.yellow);
		}else if(origHealth<maxHealth && health==maxHealth){
			StatusConsole.Write("Hull integrity fully restored",Zigfrak.game.green);
		}else if(origShield<maxShield && shield==maxShield)
			StatusConsole.Write("Shields fully restored",Zigfrak.game.green);
	}
	/// <summary>
	/// Order matters. No unit means never disabled, crippled means always disabled, and
	/// projectiles, mineables, last chance and the Symbioid faction are exempt. A disabling
	/// scenario or docked slave and small units count as disabled; otherwise disabledTimer decides.
	/// </summary>
	public virtual bool IsUnitDisabled(){
		bool retn;
		if(!unit)
			retn=false;
		else if(isCrippled)
			retn=true;
		else if(isProjectile || mineable)
			retn=false;
		else if(lastChance)
			return false;
		else if(ta && ta.faction==Faction.Symbioid)
			retn=false;
		else if(transform==Zigfrak.player && Mission.scenario && Mission.scenario.disablesUnit)
			retn=true;
		else if(unit && unit.dock && unit.dock.dockingState==DockingState.Docked && (unit.dock.isSlave || unit.type==UnitType.Small))
			retn=true;
		else
			retn=(Time.time<disabledTimer);
		return retn;
	}
	public virtual void SetCombatUnit(CombatUnit thisUnit){
		unit=thisUnit;
	}
	public virtual CombatUnit GetCombatUnit(){
		return unit;
	}
	public virtual KillCount GetKillCount(){
		return myKillCount;
	}
	/// <summary>
	/// Below half health a combat-ready AI turns berserk. The answer is cached for 1.5 s, and a
	/// unit-level berserk overrides everything except the mineable and projectile exemption.
	/// </summary>
	public virtual bool ShouldBerserk(){
		bool retn;
		if(mineable || isProjectile)
			retn=false;
		else if((bool)unit && unit.GetBerserk())
			return true;
		else if(Time.time<berserkTimer)
			retn=berserk;
		else if(!ta || ta.targetPref==TargetPref.None || !ta.combatTarget || ta.isImposter || ta.isPlayer)
			retn=false;
		else if(IsUnitDisabled())
			retn=false;
		else{
			berserk=(health<(maxHealth*0.500F));
			berserkTimer=Time.time+1.5F;
			retn=berserk;
		}
		return retn;
	}
	public virtual bool Exploded(){
		return exploded;
	}
	public virtual Material ShieldMaterial() {
		return shieldMat;
	}
	/// <summary>
	/// Runs both after a rescue and after the real explosion. Fuel is lifted to at least 10, and
	/// health, shield and the disabled timer are restored.
	/// </summary>
	public virtual void ClearLastChance(){
		if(lastChanceEffect){
			lastChanceEffect.Recycle();
			lastChanceEffect=null;
		}
		lastChance=false;
		lastChanceTimer=0;
		lastChanceDuration=Mathf.Clamp(lastChanceDuration,resetLastChanceDuration,maxLastChanceDuration);
		health=maxHealth;
		shield=maxShield;
		disabledTimer=0;
	}
	public virtual bool LastChance(){
		return lastChance;
	}
	/// <summary>
	/// Scales damage by the level gap, and returns 0 when either level is 0. A stronger dealer
	/// multiplies it by up to 3: dealer 10 against receiver 5 doubles it. A weaker dealer scales it
	/// by 0.333 to 1 along the fourth power of the ratio: dealer 5 against receiver 10 gives
	/// 0.0625, so about 0.375.
	/// </summary>
	public static float ReceivedDamage(float d,float dealerLevel,float receiverLevel) {
		float retn=0;
		if(d==0 || receiverLevel==0 || dealerLevel==0)
			retn=0;
		else if(receiverLevel==dealerLevel)
			retn=d;
		else if(dealerLevel>receiverLevel)
			retn=d*Mathf.Lerp(3,1,receiverLevel/dealerLevel);
		else
			retn=d*Mathf.Lerp(0.333F,1,Mathf.Pow(dealerLevel/receiverLevel,4));
		return retn;
	}
}
