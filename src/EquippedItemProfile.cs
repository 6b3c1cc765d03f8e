/*
 * Takes a snapshot of the items a combat unit currently has equipped, read from its inventory
 * ports and its armor, shield and cloak ports. Weapons and engines are listed in port order, and
 * each is paired with the ammo or fuel item it refers to. The paired lists always have the same
 * length, so the same index gives a weapon and its ammo, or an engine and its fuel. The struct
 * holds references only. Later changes to the ports do not update it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


[Serializable]
public struct EquippedItemProfile
{
    public Item equippedArmor;
    public Item equippedShield;
    public Item equippedHyperdrive;
    public Item equippedCloak;
    public List<Item> equippedWeapons;
    public List<Item> equippedAmmo;
    public List<Item> equippedEngines;
    public List<Item> equippedFuel;
    public EquippedItemProfile(CombatUnit unit) : this()
    {
        var inventory = unit.inventory;

        this.equippedWeapons = new List<Item>();
        this.equippedAmmo = new List<Item>();
        // Each weapon port adds one entry to both lists, even when it is empty, which keeps the
        // indexes aligned. An empty port gives null in both lists.
        foreach (WeaponPort weaponPort in inventory.weaponPorts)
        {
            Item item = weaponPort.item;
            Item item2 = null;
            if (item) item2 = item.AmmoReference();
            this.equippedWeapons.Add(item);
            this.equippedAmmo.Add(item2);
        }
        this.equippedEngines = new List<Item>();
        this.equippedFuel = new List<Item>();
        foreach (EnginePort enginePort in inventory.enginePorts)
        {
            Item item3 = enginePort.item;
            Item item4 = null;
            if (item3) item4 = item3.FuelReference();
            this.equippedEngines.Add(item3);
            this.equippedFuel.Add(item4);
        }
        // The jump port is read without a check. The other three ports may be missing, and then
        // the field keeps the null that this() gave it.
        this.equippedHyperdrive = inventory.jumpPort.item;
        if (unit.armorPort) this.equippedArmor = unit.armorPort.item;
        if (unit.shieldPort) this.equippedShield = unit.shieldPort.item;
        if (unit.cloakPort) this.equippedCloak = unit.cloakPort.item;
    }
    
    //==============================
    
    public void Main()
    {
    }
}
