/*
 * Applies its item's effect to a given inventory, lasting ttl, which defaults to 10.
 */
using System;
using UnityEngine;

[Serializable]
public class EffectPowerup : MonoBehaviour
{
    public Item effect;
    public float ttl;

    public EffectPowerup() => this.ttl = 10f;

    /// <summary>
    /// Also passes the GameObject's name along with the duration.
    /// </summary>
    public virtual void Apply(Inventory inventory) => this.effect.ApplyEffect(inventory, this.ttl, this.name);

    public virtual void Main() {}
}
