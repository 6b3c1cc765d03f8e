/*
 * Switches one port class of the ship's guns between manual player control and siege AI, which
 * small units cannot use. The state of the first matching gunner decides the direction for the
 * whole class, and the unit's toggler applies the change.
 */
using UnityEngine;

[System.Serializable]
public class WeaponsToggler : MonoBehaviour {
	
	// Cache ourselves:	
	private Item item;
		
	//==============================//
	static float nextMessage;

    //==============================//
    public WeaponPortClass portClass;

	//==============================//
	
	public void Awake() {
		item = GetComponent<Item>();
	}

	
	public void OnKeypress() {
		var zf = Zigfrak.game;
		var player = Zigfrak.player;
		if (!player)
			return;

        if (Zigfrak.playerUnit.type == UnitType.Small) {
			StatusConsole.Write("Requires large ship or station", zf.red);
            return;
		}	

		var ta = Zigfrak.playerTA;
		if (!ta) {
			return;
		}	
		
		var toggler = Zigfrak.playerUnit.toggler;
		if (!toggler) {
			return;
		}	

        // If no gunner matches, gunnerState keeps the enum's zero value, and the siege-to-manual
        // branch runs only if that value is Siege.
        var gunnerState = new GunnerState();
		foreach (Gunner gunner in player.GetComponentsInChildren<Gunner>()) {
			if (portClass != WeaponPortClass.None && gunner.port.portClass != portClass) {
			    continue;
			}	
			
			gunnerState = gunner.gunnerState;
			break;
        }

        if (gunnerState == GunnerState.Siege) {
            SubtitleConsole.Write("Manual weapons mode restored", zf.green);
			toggler.SetGunsToPlayer(portClass);
        }
        else {
			SubtitleConsole.Write("Siege weapons mode engaged", zf.yellow);
			toggler.SetGunsToSiegeAI(portClass);
		}
	}
}
