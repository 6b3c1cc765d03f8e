using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Serves as both a target and a targeter. Every instance sits in the shared static registries,
/// which the instances scan. Each instance also runs its own slow coroutine loop. The loop keeps
/// its hate list and target list sorted, and it picks, drops or cycles its selection through
/// SetTarget and NextTarget.
/// </summary>
[Serializable]
public class TargetAcquire : MonoBehaviour
{
    /// <summary>
    /// Click radius in screen pixels for all three mouse scans. A candidate whose projected point
    /// lies more than 50 from the cursor is skipped. For example, with the cursor at (100,100), a
    /// point at (130,140) is exactly 50 away and is still accepted.
    /// </summary>
    public static int clickRange = 50;
    /// <summary>
    /// The selected object. It is cleared at the start of every SetTarget call, so a rejected call
    /// leaves nothing selected.
    /// </summary>
    public Transform target;
    /// <summary>
    /// The selected target's own combatTarget, copied by SetTarget when the target has a
    /// TargetAcquire.
    /// </summary>
    public Transform targetOfTarget;
    /// <summary>
    /// What this object would fight. SetTarget fills it with the target when the target's faction
    /// is Hated, or with the target's own combatTarget when that one is Hated. Otherwise it stays
    /// null.
    /// </summary>
    public Transform combatTarget;
    /// <summary>
    /// While this is set, the auto-acquire block in _SlowUpdate is skipped.
    /// </summary>
    public Transform dockingTarget;
    public Faction faction;
    public bool isPlayer;
    /// <summary>
    /// Shared registry of possible targets. AddTarget ignores null and duplicates, and the slow
    /// update purges destroyed entries from it in turn with the other two lists.
    /// </summary>
    public static List<TargetAcquire> allTargets = new List<TargetAcquire>();
    public static List<Pickup> pickups = new List<Pickup>();
    public static List<Interactable> interacts = new List<Interactable>();
    /// <summary>
    /// wasTargetable holds the value from Awake, so that ResetStates can restore this flag after it
    /// was changed at runtime.
    /// </summary>
    public bool targetable = true;
    private bool wasTargetable;
    /// <summary>
    /// Forced off for the player and for stations during scenario missions on every slow update
    /// pass. When it is on, _SlowUpdate picks targets by itself.
    /// </summary>
    public bool autoAcquire = true;
    /// <summary>
    /// Lets an auto-acquirer jump to the top-ranked entry of targetOrder on each acquire tick,
    /// instead of keeping its current target.
    /// </summary>
    public bool shortAttentionSpan;
    /// <summary>
    /// Makes NextTarget copy the selection of the dealer's TargetAcquire instead of choosing on its
    /// own. It is forced off for the player.
    /// </summary>
    public bool useDealerTarget;
    /// <summary>
    /// Chooses the sort used by RefreshTargetList. None stops the slow update after its first
    /// check, and Player makes this object follow or attack the player.
    /// </summary>
    public TargetPref targetPref = TargetPref.Smart;
    public TargetType targetType = TargetType.Hostile;
    public bool drawFriendlies;
    public bool drawHostiles;
    public bool drawOther;
    public float combatTimer;
    /// <summary>
    /// Time stamp before which the hate and target lists are not rebuilt.
    /// </summary>
    private float nextRefresh;
    /// <summary>
    /// Time stamp before which auto-acquire does not run again. It is set 1 to 2 seconds ahead
    /// after each run.
    /// </summary>
    private float nextAutoAcquire;
    /// <summary>
    /// Position in the current cycling list. It is -1 after a reset, so the first forward tab lands
    /// on entry 0.
    /// </summary>
    public int targetIndex;
    /// <summary>
    /// Refers to hostileList or nonHostileList itself, not a copy, once RefreshTargetList has run.
    /// Sorting it reorders that list.
    /// </summary>
    public List<TargetInfo> targetOrder;
    public int hateIndex;
    /// <summary>
    /// Per-attacker entries keyed by transform. RefreshHateList prunes any entry that is stale,
    /// gone, untargetable, not hated, or has no positive hate.
    /// </summary>
    public Dictionary<Transform, TargetInfo> hateList = new Dictionary<Transform, TargetInfo>();
    /// <summary>
    /// Hate entries sorted most-hated first. It is read by auto-acquire and by NextTarget while in
    /// combat.
    /// </summary>
    public List<TargetInfo> hateOrder;
    /// <summary>
    /// A list object reused by each RefreshHateList call and then assigned to hateOrder. After the
    /// first refresh, both fields name the same list, so clearing one clears the other.
    /// </summary>
    private List<TargetInfo> newHateOrder;
    /// <summary>
    /// Rebuilt on each refresh with every candidate whose faction this object rates Hated.
    /// nonHostileList receives all the rest.
    /// </summary>
    public List<TargetInfo> hostileList;
    public List<TargetInfo> nonHostileList;
    public bool isDummy;
    /// <summary>
    /// Once the player's mission history contains this key, ReputationForFaction reads
    /// endgameFactionTable instead of factionTable.
    /// </summary>
    public static string endgameStartMissionName = "Significant Paydirt (Part 1)";
    public bool isImposter;
    public bool isStation;
    /// <summary>
    /// wasDummy, wasStation and wasImposter hold the Awake values that ResetStates puts back.
    /// </summary>
    private bool wasDummy;
    private bool wasStation;
    private bool wasImposter;
    private Transform myTransform;
    /// <summary>
    /// Resources path of the prefab from which the player's nameplate and button skins are copied
    /// once.
    /// </summary>
    private static string defaultUISet = "UIElementSet/Default";
    public string requireTargetName = string.Empty;
    private static string mouseClickAxis = "Left Mouse Click";
    /// <summary>
    /// Time at which a reason to show stats was last seen. ShouldShowStats and StatsAlpha count
    /// from it.
    /// </summary>
    private float statsTimer;
    /// <summary>
    /// Static, so one instance loaded by the player serves every instance.
    /// </summary>
    public static GUISkin mySkin;
    public static GUISkin buttonSkin;
    /// <summary>
    /// Found in ResetStates on the nearest Rigidbody up to two levels above this transform. It may
    /// stay null.
    /// </summary>
    private TakeDamage td;
    private CombatUnit unit;
    /// <summary>
    /// The TargetAcquire of target, or of combatTarget once one is chosen. SetTarget sets it to
    /// null whenever it rejects a target.
    /// </summary>
    private TargetAcquire tta;
    private KillCount kc;
    private TargetInfo targetInfo;
    private Rigidbody myRigidbody;
    /// <summary>
    /// Overwritten on each refresh: 0.5 for the player, and a random 0.75 to 1.5 seconds for the
    /// others.
    /// </summary>
    private float refreshTime = 2.5f;
    /// <summary>
    /// One-shot flag set by PrevTarget and cleared by NextTarget after it steps the index down
    /// once.
    /// </summary>
    private bool tabBackwards;
    // sets available target lists to expire in 3s
    private static float nextTargetsUpdate = 0;
    // how long until the target drawing screen expires (show for 1s)
    public static float drawTargetOrderTimer;
    /// <summary>
    /// Rotates 0, 1, 2 through interacts, pickups and allTargets, so each list is purged about once
    /// every 9 seconds.
    /// </summary>
    private static int updateTargetTypeIndex = 0;
    public float updateInterval = 0.25f;
    public string unitPrefix = string.Empty;

    /// <summary>
    /// A triangular table: the row is the higher faction value and the column is the lower one, so
    /// one cell covers both directions. A cell of -1 means Hated, 0 means Neutral and 1 or more
    /// means Friendly. For example, factions 3 and 0 read row 3, column 0, which holds 0 and gives
    /// Neutral.
    /// </summary>
    public static UnityScript.Lang.Array factionTable = new UnityScript.Lang.Array(new int[][] {
        new int[] {  1 },
        new int[] { -1,  1 },
        new int[] { -1, -1,  1 },
        new int[] {  0,  0, -1,  1 },
        new int[] {  0,  0, -1,  0,  1 },
        new int[] { -1, -1, -1, -1, -1, -1 },
        new int[] { -1, -1,  0, -1, -1, -1,  1 },
        new int[] { -1,  0, -1, -1,  0, -1, -1,  0 },
        new int[] { -1, -1, -1, -1, -1, -1, -1, -1,  1 },
    });
    /// <summary>
    /// Same layout as factionTable. It differs only in cells (3,0), (3,1) and (4,3), which go from
    /// 0 to -1, so those pairs become Hated.
    /// </summary>
    public static UnityScript.Lang.Array endgameFactionTable = new UnityScript.Lang.Array(new int[][] {
        new int[] {  1 },
        new int[] { -1,  1 },
        new int[] { -1, -1,  1 },
        new int[] { -1, -1, -1,  1 },
        new int[] {  0,  0, -1, -1,  1 },
        new int[] { -1, -1, -1, -1, -1, -1 },
        new int[] { -1, -1,  0, -1, -1, -1,  1 },
        new int[] { -1,  0, -1, -1,  0, -1, -1,  0 },
        new int[] { -1, -1, -1, -1, -1, -1, -1, -1,  1 },
    });
    /// <summary>
    /// Predicate comparing <typeparamref name="TargetInfo"/> by distance.
    /// </summary>
    public static int CompareDistance(System.Object x, System.Object y)
    {
        TargetInfo tx = (TargetInfo)x;
        TargetInfo ty = (TargetInfo)y;
        // Ascending, so the nearest target sorts first.
        return tx.distance.CompareTo(ty.distance);
    }

    /// <summary>
    /// Predicate comparing <typeparamref name="TargetInfo"/> by hate.
    /// </summary>
    public static int CompareHate(System.Object x, System.Object y)
    {
        TargetInfo tx = (TargetInfo)x;
        TargetInfo ty = (TargetInfo)y;
        // The operands are swapped, so the highest hate sorts first.
        return ty.hated.CompareTo(tx.hated);
    }

    /// <summary>
    /// Predicate comparing <typeparamref name="TargetInfo"/> by angle.
    /// </summary>
    public static int CompareAngle(System.Object x, System.Object y)
    {
        TargetInfo tx = (TargetInfo)x;
        TargetInfo ty = (TargetInfo)y;
        // Ascending, so the target with the smallest angle sorts first.
        return tx.angle.CompareTo(ty.angle);
    }
    
    /// <summary>
    /// Predicate comparing <typeparamref name="TargetInfo"/> by velocity.
    /// </summary>
    public static int CompareVelocity(System.Object x, System.Object y)
    {
        TargetInfo tx = (TargetInfo)x;
        TargetInfo ty = (TargetInfo)y;
        // Ascending on the squared relative speed that RefreshTargetList stores.
        return tx.velocity.CompareTo(ty.velocity);
    }
    
    /// <summary>
    /// Predicate comparing <typeparamref name="TargetInfo"/> by health.
    /// </summary>
    public static int CompareHealth(System.Object x, System.Object y)
    {
        TargetInfo tx = (TargetInfo)x;
        TargetInfo ty = (TargetInfo)y;
        // Ascending on health plus shield, so the weakest target comes first.
        return tx.health.CompareTo(ty.health);
    }
    
    /// <summary>
    /// Predicate comparing <typeparamref name="TargetInfo"/> by health percentage.
    /// </summary>
    public static int CompareHealthPct(System.Object x, System.Object y)
    {
        TargetInfo tx = (TargetInfo)x;
        TargetInfo ty = (TargetInfo)y;
        // Ascending, so the target with the lowest percentage comes first.
        return tx.healthPct.CompareTo(ty.healthPct);
    }
    
    /// <summary>
    /// Predicate comparing <typeparamref name="TargetInfo"/> using a smart algorithm.
    /// Results cached in <item>TargetInfo.smart</item>.
    /// <listheader>
    /// To compare by
    /// <list type="number">
    /// <description>1. angle</description>
    /// <description>2. distance</description>
    /// <description>3. velocity (only if available)</description>
    /// <description>4. health</description>
    /// </listheader>
    /// </summary>
    public static int CompareSmart(System.Object x, System.Object y)
    {
        TargetInfo tx = (TargetInfo)x;
        TargetInfo ty = (TargetInfo)y;
        // Ascending on the rank sum that RefreshSmartTargetList writes, so the lowest total ranks
        // first.
        return tx.smart.CompareTo(ty.smart);
    }

    /// <summary>
    /// Sets a target and relevant properties of that target.
    /// </summary>
    public virtual bool SetTarget(Transform newTarget) {
        // All four references are cleared first, so every false return leaves nothing selected,
        // and SetTarget(null) serves as the way to drop a target.
        target = null;
        tta = null;
        combatTarget = null;
        targetOfTarget = null;
        
        if (isImposter) {
            if (newTarget == Zigfrak.player) {
                return false;
            }
        }
        
        // An empty requireTargetName accepts any name. Otherwise, only an object with exactly that
        // name can be selected.
        if (newTarget && requireTargetName != string.Empty && requireTargetName != newTarget.name) {
            return false;
        }
        
        // A null transform or this object itself is rejected. This is the path that
        // SetTarget(null) takes.
        if (!newTarget || newTarget == myTransform) {
            return false;
        }

        target = newTarget;
        tta = target.GetComponent<TargetAcquire>();
        
        // An untargetable TargetAcquire is refused, because the candidate can't take part.
        if (tta && !tta.targetable) {
            target = null;
            combatTarget = null;
            tta = null;
            return false;
        }
        
        if (tta && tta.targetable) {
            bool isPlayerWeapon = false;
            
            // An object whose TakeDamage dealer is the player is treated like the player for the
            // dummy and imposter rules below.
            if (!isPlayer && td && td.dealer == Zigfrak.player) {
                isPlayerWeapon = true;
            }
            
            // The same five rules appear again for the assist case below and in both list
            // refreshes. The isStation and isDummy tests here check this object, not the
            // candidate.
            if (tta.isDummy && !isPlayer && !isPlayerWeapon || // only the player can target dummies
                isStation && Mission.scenario || // stations are not targetable during scenario missions
                isDummy && !isStation && newTarget != Zigfrak.player || // only the player can target other player dummy structures
                tta.isImposter && (isPlayer || isPlayerWeapon) || // can't target an imposter (either mission or faction)
                isImposter && newTarget == Zigfrak.player) // players can't target imposters
            {
                target = null;
                tta = null;
                combatTarget = null;
                targetOfTarget = null;
                return false;
            }
            
            // Taken before combatTarget is chosen, so it always reflects the selected object's own
            // fight.
            targetOfTarget = tta.combatTarget;
            
            // A target from a hated faction becomes the combat target directly.
            if (ReputationForFaction(tta.faction) == Reputation.Hated) {
                combatTarget = target;
                tta = combatTarget.GetComponent<TargetAcquire>();
            } else if (tta.combatTarget) {
                TargetAcquire otherTA = tta.combatTarget.GetComponent<TargetAcquire>();
                
                if (otherTA && ReputationForFaction(otherTA.faction) == Reputation.Hated) {
                    bool goodTarget = true;
                    
                    if (isPlayer ||
                        otherTA.isDummy && !isPlayer && !isPlayerWeapon || // only the player can target dummies
                        isStation && Mission.scenario || // stations are not targetable during scenario missions
                        isDummy && !isStation && tta.combatTarget != Zigfrak.player || // only the player can target other player dummy structures
                        otherTA.isImposter && (isPlayer || isPlayerWeapon) || // can't target an imposter (either mission or faction)
                        isImposter && tta.combatTarget == Zigfrak.player) { // players can't target imposters
                        goodTarget = false;
                    }
                    
                    if (goodTarget) {
                        combatTarget = tta.combatTarget;
                        tta = combatTarget.GetComponent<TargetAcquire>();
                    }
                } else {
                    // The target is kept and the call returns true, but no combat target is set.
                    combatTarget = null;
                }
            } else {
                combatTarget = null;
            }
        } else {
            // An object without a TargetAcquire is taken as both the target and the combat target
            // with no further checks.
            target = newTarget;
            tta = null;
            combatTarget = newTarget;
            targetOfTarget = null;
            return true;
        }

        return true;
    }

    /// <summary>
    /// Starts the endless slow update loop for this instance.
    /// </summary>
    public virtual void OnEnable() { StartCoroutine(SlowUpdate()); }

    /// <summary>
    /// SlowUpdate this instance.
    /// </summary>
    private IEnumerator SlowUpdate() {
        // Waits updateInterval, then runs one full pass and waits for it to finish. Passes
        // therefore never overlap, and each starts at least 0.25 seconds after the previous one
        // ends.
        for (;;) {
            yield return new WaitForSeconds(updateInterval);
            yield return StartCoroutine(_SlowUpdate());
        }
    }
    /// <summary>
    /// One pass does the following in order: mode shortcuts, a static list purge, drop checks, the
    /// one-time skin load, a list refresh, then auto-acquire. Every yield break ends the pass
    /// early, and the rest of the pass waits for the next one.
    /// </summary>
    private IEnumerator _SlowUpdate() {
        // early exit
        if (!Zigfrak.game) {
            yield break;
        }

        if (targetPref == TargetPref.None) {
            yield break;
        }

        // Player mode: if the player is not hated, this object takes the player as target and
        // copies the player's combatTarget. If the player is hated, SetTarget(player) makes this
        // object fight it.
        if (targetPref == TargetPref.Player) {
            if (Zigfrak.player && Zigfrak.playerTA.targetable && Zigfrak.player.gameObject.active) {
                Reputation rep = ReputationForFaction(Zigfrak.playerTA.faction);

                if (rep != Reputation.Hated && (combatTarget != Zigfrak.playerTA.combatTarget || target != Zigfrak.player)) {
                    target = Zigfrak.player;
                    combatTarget = Zigfrak.playerTA.combatTarget;
                    tta = null;
                    targetOfTarget = null;
                } else if (rep == Reputation.Hated && combatTarget != Zigfrak.player) {
                    SetTarget(Zigfrak.player);
                }
            } else {
                SetTarget(null);
            }
            yield break;
        }

        // Stations don't auto-acquire during scenario missions. autoAcquire is switched back on
        // once the scenario ends.
        if (isStation) {
            if (autoAcquire && Mission.scenario) {
                autoAcquire = false;
            } else if (!autoAcquire && !Mission.scenario) {
                autoAcquire = true;
            }
        }

        if (isPlayer) {
            if (autoAcquire) {
                autoAcquire = false;
            }
            if (useDealerTarget) {
                useDealerTarget = false;
            }
        }

        // Purges destroyed entries from one static list per 3 seconds. The yield makes the rest of
        // the pass resume one frame later.
        if (Time.time > nextTargetsUpdate) {
            // clean up one of the target lists
            switch (updateTargetTypeIndex) {
                case 0:
                    interacts.RemoveAll(Zigfrak.ObjectIsNull);
                    break;
                case 1:
                    pickups.RemoveAll(Zigfrak.ObjectIsNull);
                    break;
                case 2:
                    allTargets.RemoveAll(Zigfrak.ObjectIsNull);
                    break;
            }
            updateTargetTypeIndex++;
            if (updateTargetTypeIndex > 2) {
                updateTargetTypeIndex = 0;
            }
            // set the time for next cleanup
            nextTargetsUpdate = Time.time + 3.0f;
            yield return null;
        }

        // A target that became untargetable since it was selected is dropped.
        if (tta && !tta.targetable) {
            SetTarget(null);
            yield break;
        }

        // combatTarget can outlive target, for example in the Player mode above. Calling SetTarget
        // on it rebuilds a consistent selection.
        if (combatTarget && !target) {
            SetTarget(combatTarget);
        }

        if (target && !target.gameObject.active) {
            SetTarget(null);
            yield break;
        } 
        
        if (combatTarget && !combatTarget.gameObject.active) {
            SetTarget(null);
            yield break;
        }

        // If this auto-acquirer holds a target that doesn't see its faction as Hated while
        // hostiles exist, the target is dropped. The acquire step can then pick a hostile.
        if (autoAcquire && !useDealerTarget && targetType != TargetType.Friendly && target && tta && tta.ReputationForFaction(faction) != Reputation.Hated && hostileList != null && hostileList.Count > 0) {
            SetTarget(null);
            yield break;
        }

        // set up mySkin for GUI for player
        if (isPlayer && !mySkin) {
            GameObject prefab = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(defaultUISet));
            UIElementSet elements = prefab.GetComponent<UIElementSet>();
            mySkin = elements.nameplateSkin;
            buttonSkin = elements.buttonSkin;
            UnityEngine.Object.Destroy(prefab);
            yield break;
        }
        
        // refresh targets
        if (Time.time > nextRefresh) {
            // don't refresh targets if drawing target lists
            if (isPlayer && !(TargetAcquire.drawTargetOrderTimer <= Time.time)) {
                nextRefresh = TargetAcquire.drawTargetOrderTimer + Time.deltaTime;
                yield break;
            }
            
            if (isPlayer) {
                refreshTime = 0.5f;
            } else {
                // Random spacing between 0.75 and 1.5 seconds spreads the work across frames. For
                // example, a random value of 0.4 gives a spacing of 1.05 seconds.
                refreshTime = 0.75f + UnityEngine.Random.value * 0.75f;
            }
            nextRefresh = Time.time + refreshTime;
            
            // automatically drop combatTarget if didn't happen in the slow update.
            if (!target || !target.gameObject.active) {
                if (tta) {
                    SetTarget(null);
                    yield break;
                }
            }
            
            // A friendly target is passed through SetTarget again, which brings combatTarget and
            // targetOfTarget up to date.
            if (tta && targetType == TargetType.Friendly) {
                SetTarget(target);
            }

            // The hate list is rebuilt first, because RefreshTargetList copies hate values from
            // hateList.
            yield return StartCoroutine(RefreshHateList());
            yield return StartCoroutine(RefreshTargetList());
        }

        if (autoAcquire && !dockingTarget && Time.time > nextAutoAcquire) {
            Transform origTarget = null;
            
            // Walks hateOrder from the most hated down. It stops at the current combatTarget, so
            // it only switches to something hated more. If SetTarget refuses an entry, the next
            // one is tried.
            if (targetType != TargetType.Friendly && hateOrder != null && hateOrder.Count > 0) {
                foreach (TargetInfo thisHateInfo in hateOrder) {
                    if (!thisHateInfo.transform) {
                        continue;
                    }
                    if (thisHateInfo.transform == combatTarget) {
                        break;
                    } else {
                        origTarget = combatTarget;

                        if (SetTarget(thisHateInfo.transform)) {
                            // Prints a combat console line only when the switch involves the
                            // player, either as the new target or as the old one.
                            if (thisHateInfo.transform == Zigfrak.player || origTarget == Zigfrak.player) {
                                string message = null;
                                string style = null;

                                if (origTarget == Zigfrak.player) {
                                    message = "Changed Target";
                                } else {
                                    style = "Critical Hit";
                                    message = "Aggro!";
                                }
                                CombatConsole.Write(message, Color.white, myTransform, style);
                            }
                            break;
                        }
                    }
                }
            } else if (shortAttentionSpan && targetPref != TargetPref.Hated && targetOrder != null && targetOrder.Count > 0) {
                foreach (TargetInfo thisTargetInfo in targetOrder) {
                    if (!thisTargetInfo.transform) {
                        continue;
                    }
                    if (thisTargetInfo.transform == target) {
                        break;
                    } else {
                        if (SetTarget(thisTargetInfo.transform)) {
                            break;
                        }
                    }
                }
            } else if (targetOrder != null && targetOrder.Count > 0) {
                if (useDealerTarget) {
                    NextTarget();
                } else if (targetType == TargetType.Friendly && !target) {
                    NextTarget();
                } else if (!combatTarget) {
                    NextTarget();
                }
            }
            
            nextAutoAcquire = Time.time + 1.0f + UnityEngine.Random.value;
        }
    }

    public virtual void TakePlayerInput() {
        // A hotControl of 0 means no IMGUI control holds the mouse. The click then goes to a
        // pickup first, then to an interactable, and last to a target.
        if (Input.GetButtonDown(mouseClickAxis) && GUIUtility.hotControl == 0) {
            // for now it has to be a button, because of the button GUI interfering.
            if (TargetAcquire.ScanForPickup() != null) {
                return;
            }
            
            Interactable scanTarget = TargetAcquire.ScanForInteractable();
            
            // A used or inactive interactable falls through to a target scan instead.
            if (scanTarget != null && scanTarget.isInteractable && !scanTarget.wasUsed) {
                float thisDistance = Vector3.Distance(myTransform.position, scanTarget.transform.position);
                float maxDistance = scanTarget.MaxDistance();
                
                // Out of range and no line of sight each play the error sound and print a reason.
                // Only an interactable that passes both checks is used.
                if (thisDistance > maxDistance) {
                    Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.errorSound);
                    StatusConsole.Write(scanTarget.name + " is too far away! (>" + TargetAcquireUI.ShortNumber(maxDistance) + ")", Zigfrak.game.red);
                } else if (!Guidance.HaveLineOfSight(myTransform, scanTarget.transform, null)) {
                    Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.errorSound);
                    StatusConsole.Write("Missing line of sight to " + scanTarget.name, Zigfrak.game.red);
                } else {
                    // An interactable with its own onUseString gets no generic message.
                    if (scanTarget.onUseString == string.Empty) {
                        StatusConsole.Write("Interacting with " + scanTarget.name + "...", scanTarget.color);
                    }
                    scanTarget.OnUse();
                }
            } else {
                TargetAcquire foundTarget = ScanForTarget();
                
                if (foundTarget) {
                    SetTarget(foundTarget.transform);
                }
            }
        }
    }

    /// <summary>
    /// Takes the raycast hit first, if it has a Rigidbody and a TargetAcquire. Otherwise, it takes
    /// the active, targetable registry entry whose screen point is nearest the cursor within
    /// clickRange. Targetability of the raycast hit is left to SetTarget.
    /// </summary>
    public virtual TargetAcquire ScanForTarget() {
        TargetAcquire foundTarget = null;
        Vector3 mousePos = Input.mousePosition;
        Ray ray = Zigfrak.game.mainCamera.ScreenPointToRay(mousePos);
        RaycastHit hit = new RaycastHit();
        if (Physics.Raycast(ray, out hit)) {
            if (hit.transform != myTransform && hit.rigidbody) {
                TargetAcquire ta = hit.transform.GetComponent<TargetAcquire>();
                
                if (ta) {
                    foundTarget = ta;
                }
            }
        }
        float tempDist = 0;
        if (!foundTarget) {
            // find the nearest target to the mouse
            foreach (TargetAcquire target in allTargets) {
                // we might have run out if the fleet
                if (!target) {
                    continue;
                }
                if (!target.targetable || !target.gameObject.active) {
                    continue;
                }
                Vector3 screenPos = Zigfrak.game.mainCamera.WorldToScreenPoint(target.transform.position);
                // A z value below 1 means the point is behind the camera or less than one unit in
                // front of it.
                if (screenPos.z < 1) {
                    continue;
                }
                // z is dropped, so the distance is measured in screen pixels only.
                screenPos.z = 0;
                float thisDist = Vector3.Distance(screenPos, mousePos);
                if (thisDist > TargetAcquire.clickRange) {
                    continue;
                }
                // tempDist holds the best distance so far. A tie keeps the earlier entry.
                if (foundTarget && thisDist >= tempDist) {
                    continue;
                }
                foundTarget = target;
                tempDist = thisDist;
            }
        }
        if (foundTarget) {
            // A TargetAcquire found here may have no TakeDamage resolved, so it is checked before
            // mineable is read.
            TakeDamage td = foundTarget.GetTakeDamage();
            if (td && td.mineable) {
                Zigfrak.Throw(ZigEvent.ClickedPrefab, foundTarget.gameObject, null);
            }
        }
        return foundTarget;
    }

    /// <summary>
    /// Same nearest-within-clickRange search over pickups. A hit fires ClickedPrefab before it is
    /// returned, and TakePlayerInput stops there.
    /// </summary>
    public static Pickup ScanForPickup() {
        Pickup foundTarget = null;
        float tempDist = 0;
        Vector3 mousePos = Input.mousePosition;
        foreach (Pickup target in TargetAcquire.pickups) {
            // we might have run out if the fleet
            if (!target) {
                continue;
            }
            Vector3 screenPos = Zigfrak.game.mainCamera.WorldToScreenPoint(target.transform.position);
            if (screenPos.z < 1) {
                continue;
            }
            screenPos.z = 0;
            float thisDist = Vector3.Distance(screenPos, mousePos);
            if (thisDist > TargetAcquire.clickRange) {
                continue;
            }
            if (foundTarget && thisDist >= tempDist) {
                continue;
            }
            foundTarget = target;
            tempDist = thisDist;
        }
        if (foundTarget) {
            Zigfrak.Throw(ZigEvent.ClickedPrefab, foundTarget.gameObject, null);
        }
        return foundTarget;
    }

    /// <summary>
    /// Like ScanForPickup, but it skips used interactables, so a used one never hides a fresh one
    /// behind it.
    /// </summary>
    public static Interactable ScanForInteractable() {
        Interactable foundTarget = null;
        float tempDist = 0;
        Vector3 mousePos = Input.mousePosition;
        foreach (Interactable target in TargetAcquire.interacts) {
            // we might have run out if the fleet
            if (!target) {
                continue;
            }
            if (target.wasUsed) {
                continue;
            }
            Vector3 screenPos = Zigfrak.game.mainCamera.WorldToScreenPoint(target.transform.position);
            if (screenPos.z < 1) {
                continue;
            }
            screenPos.z = 0;
            float thisDist = Vector3.Distance(screenPos, mousePos);
            if (thisDist > TargetAcquire.clickRange) {
                continue;
            }
            if (foundTarget && thisDist >= tempDist) {
                continue;
            }
            foundTarget = target;
            tempDist = thisDist;
        }
        if (foundTarget) {
            Zigfrak.Throw(ZigEvent.ClickedPrefab, foundTarget.gameObject, null);
        }
        return foundTarget;
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    public virtual void Awake() {
        // The inspector flag values are captured once here. Every later ResetStates restores them.
        myTransform = transform;
        wasDummy = isDummy;
        wasImposter = isImposter;
        wasStation = isStation;
        wasTargetable = targetable;
        ResetStates();
    }

    /// <summary>
    /// Resets the states.
    /// </summary>
    public virtual void ResetStates() {
        // Restores the captured flags and empties all selection and ranking state. It then
        // resolves the cached components again.
        isDummy = wasDummy;
        isImposter = wasImposter;
        isStation = wasStation;
        targetable = wasTargetable;
        // -1 makes the first forward tab after a reset select entry 0.
        targetIndex = -1;
        targetOrder = null;
        hateIndex = 0;
        hateList.Clear();
        hateOrder = null;
        hostileList = null;
        nonHostileList = null;
        SetTarget(null);
        if (!kc) {
            kc = myTransform.GetComponent<KillCount>();
        }


        // TakeDamage is a little odd in that it sometimes uses "transform.parent"
        // In most cases, we are lucky and TakeDamage is directly on the same GameObject as this script,
        // however in some cases we're more like GetComponentInChildren... searching the parent hierarchy.
        // To load the proper script, we search up to two parents for a Rigidbody.
        myRigidbody = myTransform.rigidbody;
        if (!myRigidbody && myTransform.parent) {
            myRigidbody = myTransform.parent.rigidbody;
            if (!myRigidbody && myTransform.parent.parent) {
                myRigidbody = myTransform.parent.parent.rigidbody;
            }
        }
        if (myRigidbody) {
            td = myRigidbody.GetComponent<TakeDamage>();
            
            // make the dealer's TargetAcquire available early, because things might need it.
            if (td != null && td.dealer) {
                // The dealer's TargetAcquire is cached on TakeDamage at this point.
                td.dealerTA = td.dealer.GetComponent<TargetAcquire>();
            }
        }

        unitPrefix = string.Empty;
    }

    public virtual Reputation ReputationForFaction(Faction theirFaction) {
        return ReputationForFaction(faction, theirFaction);
    }

    /// <summary>
    /// Symmetric: the faction pair is put into high and low order before the lookup. A None faction
    /// on either side always gives Neutral.
    /// </summary>
    public static Reputation ReputationForFaction(Faction myFaction, Faction theirFaction) {
        if (myFaction == Faction.None || theirFaction == Faction.None) {
            return Reputation.Neutral;
        }
        Faction highFaction;
        Faction lowFaction;
        if (myFaction > theirFaction) {
            highFaction = myFaction;
            lowFaction = theirFaction;
        } else {
            highFaction = theirFaction;
            lowFaction = myFaction;
        }
        int[] factions = (int[])factionTable[(int)highFaction];
        // once the endgame mission has started, switch to the endgame faction table.
        if (Zigfrak.playerKC && Zigfrak.playerKC.missionHistory.ContainsKey(endgameStartMissionName)) {
            factions = (int[])endgameFactionTable[(int)highFaction];
        }
        // For example, with the normal table and factions 4 and 2, the lookup reads row 4, column
        // 2, which holds -1, so the result is Hated.
        int status = factions[(int)lowFaction];
        if (status > -1) {
            if (status >= 1) {
                return Reputation.Friendly;
            } else {
                return Reputation.Neutral;
            }
        } else {
            return Reputation.Hated;
        }
    }

    /// <summary>
    /// Refreshes the hate list.
    /// </summary>
    public virtual IEnumerator RefreshHateList() {
        // Builds a new most-hated-first order from hateList. Along the way, it removes every entry
        // that must no longer count.
        bool isPlayerWeapon = false;

        if (!isPlayer && td && td.dealer == Zigfrak.player) {
            isPlayerWeapon = true;
        }

        if (newHateOrder != null) {
            newHateOrder.Clear();
        } else {
            newHateOrder = new List<TargetInfo>();
        }

        // The keys are copied, because entries are removed from hateList during the loop.
        List<Transform> targets = new List<Transform>(hateList.Keys);

        Transform thisTransform = null;

        int i = 0;
        foreach (Transform transform in targets) {
            thisTransform = transform;
            i++;
            // The yield on every tenth entry spreads a long list over several frames.
            if ((i % 10) == 0) { // run once per 10 loops
                yield return null;
            }
            TargetInfo targetInfo = null;
            float hate = 0;
            TargetAcquire theirTA = null;
            TakeDamage thisTD = null;

            if (!thisTransform || !thisTransform.gameObject.active) {
                // null out bad transform
                hateList.Remove(thisTransform);
                continue;
            }

            targetInfo = hateList[thisTransform];

            // An entry whose time stamp is more than 20 seconds old is dropped. For example, an
            // entry stamped at 100 is removed once Time.time passes 120.
            if (targetInfo.time < Time.time - 20) { // expire after 20s of no activity
                hateList.Remove(thisTransform);
                continue;
            }
            theirTA = targetInfo.ta;

            if (!theirTA || !theirTA.targetable) {
                hateList.Remove(thisTransform);
                continue;
            }

            if (isDummy && !isStation && thisTransform != Zigfrak.player) { // only the player can target dummies
                hateList.Remove(thisTransform);
                continue;
            }

            if (theirTA.isDummy && !isPlayer && !isPlayerWeapon) { // only the player can target dummies
                hateList.Remove(thisTransform);
                continue;
            }

            if (isImposter && thisTransform == Zigfrak.player) { // players can't target imposters
                hateList.Remove(thisTransform);
                continue;
            }

            if (theirTA.isImposter && (isPlayer || isPlayerWeapon)) { // can't target an imposter (either mission or faction)
                hateList.Remove(thisTransform);
                continue;
            }

            // Unless this object's TakeDamage is mineable, an attacker stays only if its faction
            // rates this object's faction as Hated.
            if (!td.mineable && theirTA.ReputationForFaction(faction) != Reputation.Hated) {
                hateList.Remove(thisTransform);
                continue;
            }

            thisTD = targetInfo.td;

            // Projectiles and anything this object dealt itself are never kept as hate entries.
            if (!thisTD || thisTD.isProjectile || thisTD.dealer == myTransform) {
                hateList.Remove(thisTransform);
                continue;
            }
            hate = targetInfo.hated;

            // Only positive hate enters the order. An entry at zero or below is removed from
            // hateList as well.
            if (hate > 0) {
                newHateOrder.Add(targetInfo);
            } else {
                hateList.Remove(thisTransform);
            }
        }

        targets.Clear();
        targets = null;

        yield return null;

        newHateOrder.Sort(TargetAcquire.CompareHate);

        hateOrder = newHateOrder;
    }

    public virtual void PrevTarget() {
        // Turns a single step of NextTarget backwards. The flag is consumed there.
        tabBackwards = true;
        NextTarget();
    }

    /// <summary>
    /// Nexts the target.
    /// </summary>
    public virtual void NextTarget() {
        // Dealer-follow mode copies the dealer's target, combatTarget and tta directly, without
        // going through SetTarget. Anything that would point back at this object is skipped. A
        // missing or inactive dealer, or one that is this object itself, turns the mode off and
        // lets normal cycling run.
        if (useDealerTarget && td) {
            if (td.dealer == myTransform || !td.dealerTA || !td.dealerTA.gameObject.active) {
                useDealerTarget = false;
            } else {
                if (td.dealerTA.target != myTransform) {
                    target = td.dealerTA.target;
                }
                if (!isPlayer && td.dealerTA.combatTarget != myTransform) {
                    combatTarget = td.dealerTA.combatTarget;
                }
                if (tta != td.dealerTA.tta) {
                    tta = td.dealerTA.tta;
                }
                return;
            }
        }

        // An auto-acquirer that already has a target keeps it, unless it has a short attention
        // span.
        if (autoAcquire && target && !shortAttentionSpan) {
            return;
        }
        
        bool hasTargetBoxTarget = false;
        
        // A manual tab by the player shows the order overlay for 1 second and turns auto-acquire
        // off.
        if (myTransform == Zigfrak.player) {
            drawTargetOrderTimer = Time.time + 1.0f;
            if (autoAcquire) {
                autoAcquire = false;
            }
        }
        
        // For an object whose TakeDamage dealer is the player, cycling goes through
        // TargetBox.current.targets when that list is non-empty, instead of through the built
        // list.
        if (td && td.dealer == Zigfrak.player && TargetBox.current && TargetBox.current.targets != null && TargetBox.current.targets.Length > 0) {
            hasTargetBoxTarget = true;
        }
        
        List<TargetInfo> targetList = new List<TargetInfo>();
        
        // Cycles through the hate order when in combat or when preferring Hated. Otherwise, it
        // cycles through targetOrder. Entries that are destroyed or untargetable are left out.
        if ((td && td.InCombat() || targetPref == TargetPref.Hated) && hateOrder != null && hateOrder.Count > 0) {
            foreach (TargetInfo info in hateOrder) {
                if (!info.transform) {
                    continue;
                }
                if (info.ta && !info.ta.targetable) {
                    continue;
                }
                targetList.Add(info);
            }
        } else {
            if (targetOrder != null && targetOrder.Count > 0) {
                foreach (TargetInfo info in targetOrder) {
                    if (!info.transform) {
                        continue;
                    }
                    if (info.ta && !info.ta.targetable) {
                        continue;
                    }
                    targetList.Add(info);
                }
            }
        }
        
        if (targetList == null && !hasTargetBoxTarget) {
            if (myTransform == Zigfrak.player) {
                StatusConsole.Write("No targets available.");
                drawTargetOrderTimer = 0;
            }
            return;
        }
        
        int targetOrderSize = (hasTargetBoxTarget) ? TargetBox.current.targets.Length : targetList.Count;
        
        // Hated preference doesn't cycle. It selects the first usable entry, which is the most
        // hated one.
        if (targetPref == TargetPref.Hated) {
            for (int i = 0; i < targetList.Count; i++) {
                TargetInfo ti = targetList[i];
                
                if (ti == null) {
                    continue;
                }
                
                if (ti.ta != null && !ti.ta.targetable) {
                    continue;
                }
                targetIndex = i;
                break;
            }
        } else {
            // Holding Left Control makes a normal tab go backwards as well.
            if (tabBackwards || Input.GetKey(KeyCode.LeftControl)) {
                targetIndex -= 1;
                tabBackwards = false;
            } else {
                targetIndex += 1;
            }
        }
        
        // Wraps around both ends. For example, with 4 entries, stepping forward from 3 gives 0 and
        // stepping back from 0 gives 3.
        if (targetIndex < 0) {
            targetIndex = targetOrderSize - 1;
        } else if (targetIndex >= targetOrderSize) {
            targetIndex = 0;
        }
        
        // An empty list leaves the selection as it was. The check below then reports when there is
        // no target.
        if (targetOrderSize > 0) {
            if (hasTargetBoxTarget) {
                TakeDamage boxTD = TargetBox.current.targets[targetIndex];
                
                // A missing box entry clears the selection. Otherwise, SetTarget applies its own
                // rules to the box's entry.
                if (boxTD) {
                    if (boxTD.ta && !boxTD.ta.targetable) {
                        SetTarget(null);
                    }
                    SetTarget(boxTD.transform);
                } else {
                    SetTarget(null);
                }
            } else {
                TargetInfo info = targetList[targetIndex];
                
                if (info.ta && !info.ta.targetable)
                {
                    SetTarget(null);
                }
                else
                {
                    SetTarget(info.transform);
                }
            }
        }
            
        // The player gets a status message, and the overlay closes at once.
        if (!target && myTransform == Zigfrak.player) {
            StatusConsole.Write("No targets available.");
            drawTargetOrderTimer = 0;
        }
    }

    /// <summary>
    /// Builds a TargetInfo for every valid registry entry, sorted by hostility. It then sorts the
    /// chosen list by targetPref, and for Smart it ranks the list further.
    /// </summary>
    public virtual IEnumerator RefreshTargetList() {
        // update the target list
        // the target transform must have:
        // * TargetAcquire
        // * TakeDamage
        if (allTargets == null) {
            yield break;
        }
        
        bool isPlayerWeapon = false;
        
        if (!isPlayer && td && td.dealer == Zigfrak.player) {
            isPlayerWeapon = true;
        }

        // Create the new lists
        if (hostileList != null) {
            hostileList.Clear();
        } else {
            hostileList = new List<TargetInfo>();
        }

        if (nonHostileList != null) {
            nonHostileList.Clear();
        } else {
            nonHostileList = new List<TargetInfo>();
        }

        int i = 0;
        // Iterates over a copy, because the yields inside the loop let other code change
        // allTargets mid-walk.
        foreach (TargetAcquire t in allTargets.GetRange(0, TargetAcquire.allTargets.Count)) {
            i++;
            if ((i % 10) == 0) { // run once per 10 loops
                yield return null;
            }

            // we might have run out if the fleet, or drawn a _changing_ collection
            if (!t) {
                continue;
            }
            if (!t.gameObject.active) {
                continue;
            }
            if (!t.targetable) {
                continue;
            }

            Transform thisTransform = t.transform;
            if (thisTransform == myTransform) {
                continue;
            }

            // Check for untargetable crap
            if (isDummy && !isStation && thisTransform != Zigfrak.player) { // only the player can target dummies
                continue;
            }
            
            if (t.isDummy && !isPlayer && !isPlayerWeapon) { // only the player can target dummies
                continue;
            }
            
            if (isImposter && thisTransform == Zigfrak.player) { // players can't target imposters
                continue;
            }
            
            if (t.isImposter && (isPlayer || isPlayerWeapon)) { // can't target an imposter (either mission or faction)
                continue;
            }

            // other stuff
            TakeDamage thisTD = t.GetTakeDamage();

            if (!thisTD) {
                continue;
            }

            if (thisTD.isProjectile) {
                continue;
            }

            Faction thisFaction = t.faction;
            Vector3 screenPos = new Vector3();

            // Without Camera.main, screenPos stays zero. Its z is then below 1, so every angle
            // below becomes 180.
            if (Camera.main) {
               screenPos = GetScreenPosition(thisTransform);
            }
            
            Vector3 thisTransformPos = thisTransform.position;
            float distance = Vector3.Distance(thisTransformPos, myTransform.position);
     
            TargetInfo newTargetInfo = new TargetInfo(thisTransform, thisTD, t, thisTD.GetKillCount());
            newTargetInfo.position = thisTransformPos;
            newTargetInfo.distance = distance;
            
            if (hateList != null) {
                // Hate is copied only when the preference uses it, and only when it is positive.
                if (targetPref == TargetPref.Hated || targetPref == TargetPref.Smart) {                
                    if (hateList.ContainsKey(thisTransform)) {
                        TargetInfo targetInfo = hateList[thisTransform];
                        if (targetInfo.hated > 0) {
                            newTargetInfo.hated = targetInfo.hated;
                        }
                    }
                }
            }
            
            newTargetInfo.healthPct = thisTD.health / thisTD.maxHealth * 100;
            newTargetInfo.health = thisTD.health + thisTD.shield;
            
            // Squared length of the relative velocity. It is filled only when both objects have a
            // Rigidbody and the preference is Velocity or Smart.
            if (targetPref == TargetPref.Velocity || targetPref == TargetPref.Smart) {
                if (myRigidbody) {
                    Rigidbody thisRigidbody = thisTransform.rigidbody;
                    if (thisRigidbody) {
                        Vector3 vel = myRigidbody.velocity - thisRigidbody.velocity;
                        newTargetInfo.velocity = (float)vel.sqrMagnitude;
                    }
                }
            }
            
            Vector3 viewVector = myTransform.position - thisTransformPos;
            float angle = 0;

            if (viewVector != Vector3.zero) {
                // The angle in degrees between this object's rotation and a rotation looking from
                // the target toward this object.
                angle = Quaternion.Angle(myTransform.rotation, Quaternion.LookRotation(viewVector, myTransform.up));
            }
            // A target that is off screen or behind the camera gets the worst angle, 180.
            if (screenPos.z < 1) {
                angle = 180;
            }
            newTargetInfo.angle = angle;
            
            // The classification uses this object's view of the target's faction. Neutral and
            // Friendly both count as non-hostile.
            if (ReputationForFaction(thisFaction) != Reputation.Hated) {
                nonHostileList.Add(newTargetInfo);
            } else {
                hostileList.Add(newTargetInfo);
            }
        }
        
        if (hostileList == null) {
            yield break;
        }
        List<TargetInfo> targetList = null;

        // A projectile with no hostiles gets an empty list. A friendly-type object gets the
        // non-hostile list. Any other object with no hostiles falls back to the non-hostile list.
        if (hostileList.Count == 0 && td && td.isProjectile) {
            targetList = new List<TargetInfo>();
        } else if (targetType == TargetType.Friendly || hostileList.Count == 0) {
            targetList = nonHostileList;            
        } else {
            targetList = hostileList;
        }

        targetOrder = targetList;

        yield return null;

        if (targetPref == TargetPref.Angle) {
            targetOrder.Sort(TargetAcquire.CompareAngle);
        } else if (targetPref == TargetPref.Distance) {
            targetOrder.Sort(TargetAcquire.CompareDistance);
        } else if (targetPref == TargetPref.Velocity) {
            targetOrder.Sort(TargetAcquire.CompareVelocity);
        } else if (targetPref == TargetPref.Health) {
            targetOrder.Sort(TargetAcquire.CompareHealth);
        } else if (targetPref == TargetPref.HealthPct) {
            targetOrder.Sort(TargetAcquire.CompareHealthPct);
        } else {
            // Smart also takes this branch, and RefreshSmartTargetList then ranks the list
            // further.
            targetOrder.Sort(TargetAcquire.CompareAngle); // in a pinch, default to an angle sort
        }

        // combine the rankings into a smart score, if Smart setting set
        if (targetPref == TargetPref.Smart) {
            yield return StartCoroutine(RefreshSmartTargetList());
        }
    }

    /// <summary>
    /// Refreshes the smart target list.
    /// </summary>
    public virtual IEnumerator RefreshSmartTargetList() {
        // tally up a total "score" for each potential target.
        
        if (targetOrder == null) {
            yield break;
        }
        
        targetOrder.Sort(TargetAcquire.CompareAngle);
        int i = 0;

        foreach (TargetInfo targetInfo in targetOrder) {
            targetInfo.smart = i; // we scored it's angle
            i++;
        }
        
        yield return null;

        targetOrder.Sort(TargetAcquire.CompareDistance);
        i = 0;

        foreach (TargetInfo targetInfo in targetOrder) {
            targetInfo.smart += i; // now we're up to angle + distance
            i++;
        }

        yield return null;
        
        // skip velocity if it's not relevant
        if (myRigidbody) {
            targetOrder.Sort(TargetAcquire.CompareVelocity);
            i = 0;

            foreach (TargetInfo targetInfo in targetOrder) {
                targetInfo.smart += i; // now we're up to angle + distance + velocity
                i++;
            }
        }
        yield return null;

        // Checked again after the yields, because the list may have changed between frames.
        if (targetOrder == null){
            yield break;
        }

        targetOrder.Sort(TargetAcquire.CompareHealth);
        i = 0;

        foreach (TargetInfo targetInfo in targetOrder) {
            targetInfo.smart += i; // now we're up to angle + distance + velocity + health
            i++;
        }

        yield return null;

        targetOrder.Sort(TargetAcquire.CompareSmart);
        
        // For the player, the current target's new position is put in targetIndex, so the next tab
        // continues from that target instead of from an old index.
        if (target && myTransform == Zigfrak.player) {
            i = 0;

            for (; i < targetOrder.Count; i++) {
                TargetInfo ti = targetOrder[i];
                Transform thistransform = ti.transform;
                
                if (!thistransform) {
                    continue;
                }
                if (target == thistransform) {
                    targetIndex = i;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Uses the game's main camera first, then Camera.main, and returns zero when neither exists.
    /// </summary>
    public static Vector3 GetScreenPosition(Transform thisTransform) {
        if (Zigfrak.game) {
            return GetScreenPosition(thisTransform, Zigfrak.game.mainCamera);
        } else if (Camera.main) {
            return GetScreenPosition(thisTransform, Camera.main);                        
        } else {
            return Vector3.zero;
        }
    }
    
    public static Vector3 GetScreenPosition(Transform thisTransform, Camera thisCam) {
        if (!thisTransform) {
            // A z of -1 makes every caller's z-below-1 test treat a missing transform as off
            // screen.
            return new Vector3(0, 0, -1);
        }
        Vector3 wldpos = thisTransform.position;
        Vector3 screenpos = thisCam.WorldToScreenPoint(wldpos);
        return screenpos;
    }

    public virtual void SetCombatUnit(CombatUnit thisUnit) {
        unit = thisUnit;
    }

    public virtual CombatUnit GetCombatUnit() {
        return unit;
    }

    public virtual TakeDamage GetTakeDamage() {
        return td;
    }

    public virtual TargetAcquire GetTargetTA() {
        return tta;
    }

    public virtual KillCount GetKillCount() {
        return kc;
    }

    /// <summary>
    /// Ignores null and duplicates. Contains makes each add cost a scan of the list.
    /// </summary>
    public static void AddPickup(Pickup pickup) {
        if (!pickup) {
            return;
        }
        if (pickups.Contains(pickup)) {
            return;
        }
        pickups.Add(pickup);
    }

    /// <summary>
    /// Removing an entry that isn't in the list does nothing.
    /// </summary>
    public static void RemovePickup(Pickup pickup) {
        pickups.Remove(pickup);
    }

    public static void AddInteract(Interactable interact) {
        if (!interact) {
            return;
        }
        if (interacts.Contains(interact)) {
            return;
        }
        interacts.Add(interact);
    }

    public static void RemoveInteract(Interactable interact) {
        interacts.Remove(interact);
    }

    public static void AddTarget(TargetAcquire target) {
        if (!target) {
            return;
        }
        if (allTargets.Contains(target)) {
            return;
        }
        allTargets.Add(target);
    }

    public static void RemoveTarget(TargetAcquire target) {
        allTargets.Remove(target);
    }

    public virtual bool ShouldShowStats() {
        // Any visible reason renews the timer: damage, a lowered shield, the mineable flag, combat
        // or a disabled unit. For the player, when the option is set, a newer experience update
        // also renews it.
        if (td.health < td.maxHealth || td.shield < td.maxShield || td.mineable || td.InCombat() || td.IsUnitDisabled()) {
            statsTimer = Time.time;
        } else if (isPlayer && Options.showXPWithStats) {
            // show stats when XP is earned
            float xpUpdate = kc.LastUpdate(Metric.Experience);
            if (xpUpdate > statsTimer) {
                statsTimer = xpUpdate;
            }
        }
        // Stats stay visible until 5 seconds after the last reason.
        return Time.time < statsTimer + 5.0f;
    }

    public virtual float StatsAlpha() {
        // Lerp clamps its factor to the range 0 to 1, so the value is 5 at 4 seconds after the
        // timer and drops to 0 at 5 seconds. The outer clamp keeps it at 1 until about 4.8
        // seconds, then it falls to 0.5 at 4.9 seconds and reaches 0 at 5 seconds.
        return Mathf.Clamp(Mathf.Lerp(5f, 0f, Time.time - (statsTimer + 4f)), 0f, 1f);
    }
}
