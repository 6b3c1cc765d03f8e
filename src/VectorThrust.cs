using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class VectorThrust : MonoBehaviour {

	public float thrust = 2500;
	public float output;
	public bool thrustersFiring = false;

	// optional
	public ParticleEmitter[] emitters;		// thruster particles that will be activated
	/// <summary>
	/// Only filled when this object has no CombatUnit, so units with ports never drive these
	/// lights.
	/// </summary>
	private Component[] lights;				// associated lights
	// internal use
	private Transform myTransform;
	private Rigidbody myBody;
	private Component[] ports;				// thrusters that accept ship part cards
	/// <summary>
	/// Time before which FindFuelForPort may not run again, one second after the last search.
	/// </summary>
	private float reloadTimer;				// avoids constant fuel searches
	/// <summary>
	/// Time before the next out-of-fuel message may show, eight seconds after the last one.
	/// </summary>
	private float reloadMessageTimer;		// avoids repeating fuel messages
	/// <summary>
	/// Same one-second throttle as reloadTimer, for engine searches.
	/// </summary>
	private float engineReloadTimer;
	/// <summary>
	/// Same eight-second throttle as reloadMessageTimer, for missing-engine messages.
	/// </summary>
	private float engineReloadMessageTimer;
	
	public StealthEffect stealth;	// if set emits no particles
	
	public Vector3 inputVector;		// applied to our rigidbody
	
	private Autopilot autopilot;	// if set, emit particles and respond to thrust from the autopilot instead of user input
	public CombatUnit unit;			// checks appropriate ports for fuel cells
	public AudioSource audioSource;
	private bool wasThrusting;
	
	public virtual void Start () {
		// our engine ports
		ports = GetComponentsInChildren(typeof(EnginePort));
		
		myTransform = transform;
		myBody = myTransform.rigidbody;
		
		// Units with a CombatUnit get their particles and lights from the engine instances in
		// their ports instead.
		if (!GetComponent<CombatUnit>()) {
			if (emitters == null || emitters.Length == 0)
				emitters = GetComponentsInChildren<ParticleEmitter>();
			lights = GetComponentsInChildren(typeof(Light));
		}
		
		autopilot = GetComponent<Autopilot>();
		
		// Runs after the autopilot lookup, since it decides from that whether thrusters start
		// firing.
		ResetStates ();
	}
	
	public virtual void ResetStates () {
		// Character objects respond to autopilot instead of user input
		if (autopilot)
			thrustersFiring = false;
		else
			thrustersFiring = true;
	}
	
	/// <summary>
	/// Rebuilds inputVector and output each physics step; output is the sum of Force() from every
	/// port that has an engine and fuel.
	/// </summary>
	public virtual void FixedUpdate () {
		// recalculate thrust per frame if we are attached to an engine port
		float _output = 0;
		
		inputVector = Vector3.zero;
		
		// handle user input
		if (myTransform == Zigfrak.player && (!autopilot || !autopilot.engaged)) {
			if (Cruise.cruising)
				inputVector.z = 1;
			else
			inputVector.z = Mathf.Clamp(InputManager.GetAxis (Axis.ForwardVector) + Input.GetAxis("Right Mouse Click"), -0.5f, 1);
			inputVector.x = Mathf.Clamp(InputManager.GetAxis (Axis.SideVector) * -1, -0.5f, 0.5f);
			// Thrusters are never switched off here, so once input turns them on they stay on and
			// input only shapes the vector.
			if (inputVector.x != 0 ||
				inputVector.z != 0)
				thrustersFiring = true;
		}
		else if (thrustersFiring)
			inputVector = Vector3.forward;
		
		bool searchEngines = Time.time >= engineReloadTimer;
		bool searchFuel = Time.time > reloadTimer;
		
		for (int i = 0; i < ports.Length; i++) {
			EnginePort port = (EnginePort)ports[i];
			
			// A port with no engine fitted is searched at most once a second, and skipped this
			// step either way.
			if (thrustersFiring && (!port.item || !port.instance)) {
				if (searchEngines) {
					engineReloadTimer = Time.time + 1;
					FindEngineForPort(port);
				}
				
				continue;	// nothing to do
			}
			else if (port && port.item && port.instance) {
				// fuel stuff
				Item fuelItem = null;
				
				// The search equips a cell into the port, so fuelItem stays null for this step and
				// the engine gives no thrust until the next one.
				if (!port.fuelInstance) {
					if (thrustersFiring && searchFuel) {
						reloadTimer = Time.time + 1;
						FindFuelForPort (port);
					}
				}
				else
					fuelItem = port.fuelInstance;
				
				bool doThrust = thrustersFiring && fuelItem != null;
				bool doParticles = true;
				
				// Particles and the port light show only at full forward thrust (z exactly 1) and
				// never while stealth is engaged.
				if ((stealth && stealth.engaged) || inputVector.z != 1)
					doParticles = false;
				
				if (port.instance.particleEmitter)
					port.instance.particleEmitter.emit = doThrust && doParticles;
				
				Light lite = port.instance.light;
				if (lite) {
					if (doThrust && doParticles != false)
						lite.intensity = Mathf.Lerp (lite.intensity, 0.25f, Time.deltaTime);
					else
						lite.intensity = Mathf.Lerp (lite.intensity, 0, Time.deltaTime);
				}

				if (doThrust) {
					// deal with fuel charge
					int decrementSS = (int)((Time.deltaTime + 0.001f) * 100);
					
					// A fuel item with stackSize 0 is never drained.
					if (fuelItem.stackSize > 0) {
						fuelItem.stackIndex -= decrementSS;
						// A spent cell leaves the port, as spent ammo does (Gunner.EjectShell), so
						// the next step looks for another cell.
						if (fuelItem.stackIndex <= 0) {
							port.GetInventory().equippedInventory.RemoveItem(fuelItem);
							fuelItem.Recycle();
							port.fuelInstance = null;
						}
					}
					
					// calculate thrust
					_output += port.item.Force ();
				}
			}
		}
		
		output = _output;
		
		// Engine sound only for the player; it fades out below full forward thrust and restarts
		// from the beginning when full thrust resumes.
		if (audioSource && myTransform == Zigfrak.player) {
			if (inputVector.z < 1) {
				audioSource.volume = Mathf.Lerp (audioSource.volume, 0, Time.deltaTime*4);
				wasThrusting = false;
			}
			else {
				if (!wasThrusting)
					audioSource.Play ();
				audioSource.volume = Mathf.Lerp (audioSource.volume, 0.025f*Options.ambientVolume, Time.deltaTime*8);		
				wasThrusting = true;
			}
		}		

		// Ships with engine ports use the summed port output; bodies without ports fall back to
		// the flat thrust value.
		if (ports != null && ports.Length > 0)
			ThrustFromPorts ();
		else
			Thrust ();
	}
	
	public virtual void ThrustFromPorts () {
		// Force is applied opposite inputVector, so positive z pushes along the local minus z
		// axis.
		if (inputVector != Vector3.zero)
			myBody.AddRelativeForce (inputVector * output * -1.0f);
	}
	
	public virtual void Thrust () {
		if (thrustersFiring) {
			// recalculate thrust once per frame
			inputVector = Vector3.forward;
			// Same sign rule as ThrustFromPorts: forward input pushes along local minus z.
			myBody.AddRelativeForce(inputVector * thrust * -1.0f);
		}
		else
			inputVector = Vector3.zero;
		
		output = thrust;
		
		if (emitters != null) {
			for (int i = 0; i < emitters.Length; i++) {
				if (!emitters[i])
					continue;
				
				 emitters[i].emit = thrustersFiring;
			}
		}
		
		if (lights != null) {
			for (int j = 0; j < lights.Length; j++) {
				Light lite = lights[j] as Light;
				
				if (!lite)
					continue;
				
				if (thrustersFiring)
					lite.intensity = Mathf.Lerp (lite.intensity, 0.25f, Time.deltaTime);
				else
					lite.intensity = Mathf.Lerp (lite.intensity, 0, Time.deltaTime);
			}
		}
	}
	
	/// <summary>
	/// Equips the highest-quality engine of the port's tech type that passes the size and level
	/// checks and has a matching fuel type in stock; returns false when none fits.
	/// </summary>
	public virtual bool FindEngineForPort (EnginePort port) {
		// no item set yet, try to find one
		Inventory inventory = unit.inventory;
		
		if (inventory) {
			int i;
			Item item = null;
			Dictionary<FuelType, bool> fuelTypes = new Dictionary<FuelType, bool>();	// collect fuel types that we have for these engines
			
			// parse sorted item list
			for (i = 0; i < inventory.slots.Count; i++) {
				if (!inventory.slots[i])
					continue;
				
				item = inventory.slots[i];
				
				if (item.type != ItemType.Fuel)
					continue;
				
				// First pass records every fuel type on hand so the second pass can reject engines
				// that would have nothing to burn.
				fuelTypes[item.fuelType] = true;					// we have fuel for one or more engine of this type
			}
			
			// second pass to find the best engine we have corresponding fuel for
			Item fittedItem = null;
			
			// for each engine we've found
			for (i = 0; i < inventory.slots.Count; i++) {
				if (!inventory.slots[i])
					continue;
				
				item = inventory.slots[i];
				
				// make sure this engine is the correct size
				if (!Inventory.ItemIsCorrectSize (item))
					continue;
				
				if (!inventory.ItemMeetsLevelReq(item))
					continue;
				
				if (item.type != ItemType.Engine || item.techType != port.techType)
					continue;

				// reject if there is no fuel for this engine
				if (!fuelTypes.ContainsKey (item.fuelType))
					continue;

				// preference to better engines
				if (fittedItem == null || item.quality > fittedItem.quality)
					fittedItem = item;
			}
			
			// equip with the best engine we can find for the weapon port
			if (fittedItem) {
				inventory.EquipInPort(fittedItem, port.transform);
				
				return true;
			}
			else if (Time.time > engineReloadMessageTimer) {
				if (inventory.drawGUI)
					StatusConsole.Write ("No "+port.techType+" Engine available for "+port.name);
				
				engineReloadMessageTimer = Time.time + 8;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Equips the highest-quality fuel cell matching the fitted engine's fuel type and tech type.
	/// port.item must be set before this is called.
	/// </summary>
	public virtual bool FindFuelForPort (EnginePort port) {
		Item fuelItem = port.fuelInstance;
		// Searches the port's own inventory, which may differ from unit.inventory used for
		// engines.
		Inventory inventory = port.GetInventory ();
		
		if (inventory) {
			Item fittedItem = null;

			for (int i = 0; i < inventory.slots.Count; i++) {
				if (!inventory.slots[i])
					continue;
				
				Item item = inventory.slots[i];
	
				if (!inventory.ItemMeetsLevelReq(item))
					continue;

				if (item.type != ItemType.Fuel || item.fuelType != port.item.fuelType || item.techType != port.item.techType)
					continue;
				
				// preference to better cells
				if (fittedItem == null || item.quality > fittedItem.quality)
					fittedItem = item;
			}
			
			if (fittedItem) {
				inventory.EquipInPort (fittedItem, port.transform);
				return true;
			}
			else if (Time.time > reloadMessageTimer) {
				if (inventory.drawGUI)
					StatusConsole.Write (port.item.name+" is out of fuel", Zigfrak.game.red);
				
				reloadMessageTimer = Time.time + 8;
			}
		}
		
		return false;
	}
}
