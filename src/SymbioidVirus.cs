/*
 * Spreads an infection from an item to the unit that owns it, then drives that unit's behaviour
 * while it stays infected. Every 2.5 seconds a coroutine runs one pass and waits for it to finish
 * before starting the next wait. The first pass announces the infection, switches the unit's
 * faction, applies an optional mutator and may start symbiosis with a docked master. Later passes
 * use two static fields shared by every instance. The first infected unit to find no active
 * controller takes that role. The controller searches for a disabled unit to pursue, and the other
 * infected units take the controller as their damage dealer.
 */
using UnityEngine;
using System.Collections;



[System.Serializable]
public class SymbioidVirus : MonoBehaviour {
    private Item item;
    public Faction faction = Faction.Symbioid;
    public Color color;
    public bool useController = true;
    public bool useSymbiosis = true;
    public UnitMutator applyMutator;
    /// <summary>
    /// Tracks whether this instance has already infected its current owner. When it is false, the
    /// next pass performs the infection.
    /// </summary>
    private bool added = false;

    /// <summary>
    /// Static, so all instances share one controller. Any infected unit whose pass finds it null or
    /// inactive takes it over.
    /// </summary>
    public static TargetAcquire controller;
    /// <summary>
    /// Static, shared target of the hunt. It is cleared when it goes inactive or is no longer
    /// disabled.
    /// </summary>
    public static CombatUnit dockingTarget;
    public virtual void Awake () {
        item = GetComponent<Item>();
    }

    public virtual void ResetStates () {
        added = false;
    }

    public virtual void OnEnable () {
        StartCoroutine(SlowUpdate());
    }

    private IEnumerator SlowUpdate () {
        while (true) {
            yield return new WaitForSeconds(2.5f);
            // Yielding on the inner coroutine keeps passes from overlapping, even while
            // FindDisabledUnit spreads its work over several frames.
            yield return StartCoroutine(_SlowUpdate());
        }
    }

    private IEnumerator _SlowUpdate () {
        // A missing owner stops the pass, and so does the player as owner, so the player is never
        // infected.
        if (item.owner == null || item.owner == Zigfrak.player) {
            yield break;
        }
        // If the owner has gone inactive, this item's own object is switched off as well.
        if (!item.owner.gameObject.active) {
            transform.gameObject.active = false;
            yield break;
        }
        var unit = item.owner.GetComponent<CombatUnit>();
        if (unit == null || !unit.gameObject.active) {
            yield break;
        }

        // If the unit's faction has changed since infection, added is reset so the next pass
        // infects it again.
        if (added && unit.ta.faction != faction) {
            added = false;
        }
        
        if (added) {
            if (useController && (controller == null || !controller.gameObject.active)) {
                // When a unit becomes controller, it leaves any dock: a slave undocks its master,
                // otherwise it undocks itself.
                controller = unit.ta;
                if (unit.dock.targetDock)
                    if (unit.dock.isSlave)
                        unit.dock.targetDock.SetUndocked();
                    else
                        unit.dock.SetUndocked();
            }

            if (dockingTarget != null)
                if (!dockingTarget.gameObject.active || !dockingTarget.td.IsUnitDisabled())
                    dockingTarget = null;

            // Only the controller searches, and only when no docking target is held.
            if (useController && controller == unit.ta
                && dockingTarget == null) {
                yield return StartCoroutine(FindDisabledUnit());
            }

            // Units not already docking are steered toward the docking target unless it is already
            // their target. Otherwise they fall back to hunting by health, with the controller, or
            // else the dock master, recorded as damage dealer.
            if (dockingTarget && dockingTarget.transform != unit.ta.target && unit.dock.dockingState == DockingState.None) {
                unit.ta.targetPref = TargetPref.None;
                unit.ta.SetTarget(dockingTarget.transform);
            } else {
                if (useController) {
                    unit.td.dealerTD = controller.GetComponent<TakeDamage>();
                    unit.td.dealerTA = controller;
                    unit.td.dealer = controller.transform;
                } else if (unit.dock.targetDock && unit.dock.isSlave) {
                    unit.td.dealerTD = unit.dock.targetDock.GetComponent<TakeDamage>();
                    unit.td.dealerTA = unit.dock.targetDock.GetComponent<TargetAcquire>();
                    unit.td.dealer = unit.dock.targetDock.transform;
                }
                unit.ta.targetPref = TargetPref.Health;
                unit.ta.autoAcquire = true;
                // Only the controller's own unit is set to hunt hostiles without following a
                // dealer's target.
                if (useController && controller.transform == item.owner) {
                    unit.ta.targetType = TargetType.Hostile;
                    unit.ta.useDealerTarget = false;
                }
            }
        } else
        {
            if (unit.dock && unit.dock.isSlave && unit.dock.targetDock) {
                StatusConsole.Write(unit.dock.targetDock.name + " infects " + unit.name + " with", color, item);
                // A slave infected through its dock master takes on the master's materials.
                unit.renderer.materials = unit.dock.targetDock.renderer.materials;
                var myPulsate = unit.GetComponent<Pulsate>();
                if (myPulsate) {
                    // The pulse color is copied from the dock master along with its materials.
                    var theirPulsate = unit.dock.targetDock.GetComponent<Pulsate>();
                    if (theirPulsate)
                        myPulsate.originalColor = theirPulsate.originalColor;
                }
            } else {
                StatusConsole.Write(unit.name + " becomes infected by", color, item);
            }

            // Renaming only on a real faction change keeps the "Infected " prefix from being added
            // again on repeat passes.
            if (unit.ta.faction != faction) {
                unit.SetFaction((int)faction);
                unit.name = string.Concat("Infected ", unit.name);
            }

            if (applyMutator != null)
                unit.Mutate(applyMutator);

            if (useSymbiosis && unit.ta.dockingTarget && unit.dock.isSlave) 
            {
                // If the unit was docking with the controller, it is enabled and released from the
                // dock. Otherwise slave and master both enter symbiosis, with a subtitle when the
                // master is the player's unit.
                if (useController && controller != null && unit.dock.targetDock && controller.transform == unit.ta.dockingTarget) 
                {
                    unit.disabler.EnableUnit();
                    unit.dock.targetDock.SetUndocked();    
                }
                else
                {
                    unit.disabler.EnableAsSlave();
                    unit.dock.dockingState = DockingState.Symbiosis;
                    var master = unit.ta.dockingTarget.GetComponent<CombatUnit>();
                    master.disabler.EnableUnit();
                    master.dock.dockingState = DockingState.Symbiosis;
                    if (master == Zigfrak.playerUnit) {
                        SubtitleConsole.Write("Entering symbiosis with " + unit.name, Zigfrak.game.green);
                    }
                }
            }
            added = true;
        }
    }

    public virtual IEnumerator FindDisabledUnit () {
        var i = 0;
        // Iterates a copy made by GetRange, so changes to the shared list during the yields do not
        // disturb the loop. It yields one frame every ten entries.
        foreach (TargetAcquire t in TargetAcquire.allTargets.GetRange(0, TargetAcquire.allTargets.Count)) {
            ++i;
            if (i % 10 == 0)
                yield return null;
            if (t == null || !t.gameObject.active || !t.targetable) {
                continue;
            }
            if (t.transform == Zigfrak.player)
                continue;
            if (t.faction == faction)
                continue;
            if (t.faction == Faction.Guardian)
                continue;
            var unit = t.GetCombatUnit();
            if (unit == null)
                continue;
            if (unit.dock.dockingState != DockingState.None)
                continue;
            // The first eligible disabled unit found becomes the docking target. If the loop ends
            // without one, the target is cleared.
            if (unit.td.IsUnitDisabled()) {
                dockingTarget = unit;
                yield break;
            }
        }
        dockingTarget = null;
        yield break;
    }
}
