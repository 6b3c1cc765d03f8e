/*
 * Armor and overshield behaviour for an equippable Item. Awake tints the item's materials by
 * resistance type and subscribes this object to equip and unequip events, which OnEvent handles.
 * On equip it attaches the object to the owning unit's port, borrows the unit's armor mesh and
 * textures, and registers itself in the unit's td.hasArmor; on unequip it clears that and hides
 * the mesh. While equipped, Update regenerates durability in 2.5 second ticks and drives the
 * visuals: armor fades by remaining durability, and any durability drop since the previous frame
 * flashes a tint. Armor uses material slots 0 to 3 and overshields use slots 0 and 1.
 */
using System;
using UnityEngine;

[System.Serializable]
public class Armor : MonoBehaviour
{
    private Item item;
    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;
    private Material[] materials;
    /// <summary>
    /// Durability seen at the end of the last Update; a lower current value means damage was taken
    /// and triggers the flash.
    /// </summary>
    private float previousDurability;
    public float mitigation = 0.125f;
    public DamageType resistanceType = DamageType.None;
    /// <summary>
    /// Fraction of maxDurability restored per second out of combat, e.g. 0.01 with maxDurability
    /// 200 adds 0.01 * 200 * 2.5 = 5 every 2.5 second tick.
    /// </summary>
    public float regeneration;
    /// <summary>
    /// Used in combat, and also out of combat when regeneration is zero.
    /// </summary>
    public float combatRegeneration;
    private float nextRegenTick;
    public Item depletionEffect;

    public virtual void  Awake()
    {
        item = GetComponent<Item>();
        // Seeded here so the first Update does not read the starting durability as a drop.
        previousDurability = item.durability;
        meshFilter = (MeshFilter)GetComponentInChildren(typeof(MeshFilter));
        meshRenderer = (MeshRenderer)GetComponentInChildren(typeof(MeshRenderer));
        if (meshRenderer)
            materials = meshRenderer.materials;

        // Armor tints slot 2 (black with no resistance); overshields tint slots 0 and 1 (blue with
        // no resistance).
        if (item.type == ItemType.Armor) {
            if (resistanceType == DamageType.None)
                materials[2].SetColor(TakeDamage.tintColorKey, Color.black);
            else
                materials[2].SetColor(TakeDamage.tintColorKey, TakeDamage.DamageColor(resistanceType));
        } else if (item.type == ItemType.Overshield) {
            if (resistanceType == DamageType.None) {
                materials[0].SetColor(TakeDamage.tintColorKey, Color.blue);
                materials[1].SetColor(TakeDamage.tintColorKey, Color.blue);
            } else {
                materials[0].SetColor(TakeDamage.tintColorKey, TakeDamage.DamageColor(resistanceType));
                materials[1].SetColor(TakeDamage.tintColorKey, TakeDamage.DamageColor(resistanceType));
            }
        }

        Zigfrak.Sub(ZigEvent.EquippedItem, gameObject);
        Zigfrak.Sub(ZigEvent.UnequippedItem, gameObject);
    }

    public virtual void  OnEvent(RegistrarEvent @event)
    {
        // Only events about this object matter, and only while it sits in an inventory.
        if (!item.ownerInventory || @event.obj1 != gameObject)
            return;

        var unit = item.ownerInventory.combatUnit;
        if (!unit)
            return;

        if (!unit.profile.armorPrefab) {
            Debug.LogWarning(this.name + " owner " + unit.name + " has no armor prefab set");
            return;
        }

        var td = unit.td;

        switch (@event.eventName) {
            case ZigEvent.EquippedItem:
                // Parenting to the unit and setting scale one gives the unit's world scale;
                // reparenting to the port keeps that world scale.
                transform.parent = unit.transform;
                transform.localScale = Vector3.one;
                transform.parent = item.inUseByPort;
                transform.localRotation = Quaternion.identity;
                var mesh = unit.profile.armorPrefab.GetComponent<MeshFilter>();
                meshFilter.mesh = mesh.sharedMesh;
                meshRenderer.enabled = true;
                td.hasArmor = this;

                switch (item.type) {
                    case ItemType.Armor:
                        // Copies the owner's normal map and main texture so the armor shell
                        // matches the hull.
                        var ownerMaterials = unit.renderer.materials;
                        if (ownerMaterials[0].HasProperty("_BumpMap"))
                            materials[0].SetTexture("_BumpMap", ownerMaterials[0].GetTexture("_BumpMap"));

                        if (ownerMaterials[1].HasProperty("_MainTex"))
                            materials[1].SetTexture("_MainTex", ownerMaterials[1].GetTexture("_MainTex"));

                        // Cutoff 1 starts the armor fully cut away; Update then fades it in toward
                        // its durability-based value.
                        materials[0].SetFloat("_Cutoff", 1);

                        var color = materials[2].GetColor(TakeDamage.tintColorKey);
                        // Full alpha flashes the tint on equip; Update fades it back out.
                        color.a = 1;
                        materials[2].SetColor(TakeDamage.tintColorKey, color);
                        break;

                    case ItemType.Overshield:
                        var c = materials[0].GetColor(TakeDamage.tintColorKey);
                        c.a = 1;
                        materials[0].SetColor(TakeDamage.tintColorKey, c);
                        break;
                }
                break;

            case ZigEvent.UnequippedItem:
                // The object stays parented to the port; only the armor link and visibility are
                // removed.
                td.hasArmor = null;
                meshRenderer.enabled = false;
                break;
        }
    }
    
    public virtual void  Update()
    {
        if (!item.ownerInventory)
            return;

        // Regeneration and visuals run only while the item is mounted in a port.
        if (!item.inUseByPort)
            return;

        var td = item.ownerInventory.combatUnit.td;

        if (regeneration != 0 || combatRegeneration != 0) {
            // One tick per 2.5 seconds, skipped at full durability; the amount is per second times
            // 2.5, capped at maxDurability.
            if (Time.time > nextRegenTick && item.durability < item.maxDurability) {
                float regen = 0;
                if (regeneration != 0 && !td.InCombat())
                    regen = regeneration * item.maxDurability;
                else if (combatRegeneration != 0)
                    regen = combatRegeneration * item.maxDurability;

                item.durability += regen * 2.5f;
                if (item.durability > item.maxDurability)
                    item.durability = item.maxDurability;

                nextRegenTick = Time.time + 2.5f;
            }
        }

        var thrust = item.ownerInventory.combatUnit.thrust;
        // Engaged stealth hides the armor and skips all material updates this frame.
        if (thrust && thrust.stealth) {
            if (thrust.stealth.engaged) {
                meshRenderer.enabled = false;
                return;
            } else {
                meshRenderer.enabled = true;
            }
        }

        switch (item.type) {
            case ItemType.Armor:
                // Cutoff eases toward 1 minus the durability fraction, e.g. 50 of 200 gives a
                // target of 0.75.
                materials[0].SetFloat("_Cutoff",
                    Mathf.Lerp(materials[0].GetFloat("_Cutoff"),
                        Mathf.Lerp(1, 0, item.durability / item.maxDurability), Time.deltaTime));

                if (td.renderer.materials.Length > 1) {
                    materials[1].SetColor(TakeDamage.tintColorKey, td.renderer.materials[1].GetColor(TakeDamage.tintColorKey));
                }

                var color = materials[2].GetColor(TakeDamage.tintColorKey);
                // Any drop since last frame resets the flash alpha to 1; otherwise it decays
                // toward 0.
                if (previousDurability > item.durability)
                    color.a = 1;
                else
                    color.a = Mathf.Lerp(color.a, 0, Time.deltaTime);

                materials[2].SetColor(TakeDamage.tintColorKey, color);

                // Slot 3 mirrors the unit's shield material tint and offset.
                var m = td.ShieldMaterial();
                materials[3].SetColor(TakeDamage.tintColorKey, m.GetColor(TakeDamage.tintColorKey));
                materials[3].SetFloat(TakeDamage.offsetKey, m.GetFloat(TakeDamage.offsetKey));
                break;

            case ItemType.Overshield:
                var c = materials[0].GetColor(TakeDamage.tintColorKey);
                if (previousDurability > item.durability)
                    c.a = 1;
                else
                    c.a = Mathf.Lerp(c.a, 0, Time.deltaTime);
                materials[0].SetColor(TakeDamage.tintColorKey, c);

                // Offset sweeps 0 to 1 every 1.25 seconds, e.g. time 2.0 gives 0.75 / 1.25 = 0.6.
                materials[1].SetFloat(TakeDamage.offsetKey, Mathf.Lerp(0, 1, (Time.time % 1.25f) / 1.25f));
                break;
        }

        previousDurability = item.durability;
    }

    public virtual void ApplyEffect(Item effect)
    {
        ApplyEffect(item, effect);
    }

    /// <summary>
    /// Powerups are spawned by name, sent Apply with the owner's inventory and recycled; any other
    /// effect is applied to the inventory for its timeToLive.
    /// </summary>
    public static void ApplyEffect(Item item, Item effect)
    {
        if (!effect)
            return;

        if (!item.ownerInventory)
            return;

        if (effect.type == ItemType.Powerup) {
            // Only the player's own items announce powerups on the console.
            if (item.owner == Zigfrak.player)
                StatusConsole.Write(effect.quality + " Powerup!", Color.white, effect);

            var p = Item.Spawn(effect.name);
            p.SendMessage("Apply", item.ownerInventory);
            p.Recycle();
        } else {
            var td = item.ownerInventory.combatUnit.td;
            if (!td)
                return;

            var item2 = effect.ApplyEffect(item.ownerInventory, effect.timeToLive);
            if (item2 != null)
                item2.SetEffectInfo((int)(td.maxHealth * 0.025f), td, null);
        }
    }
}
