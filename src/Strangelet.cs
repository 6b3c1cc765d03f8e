/*
 * Turns nearby projectiles into copies of this object. Every 1.25 seconds it checks colliders
 * within radius on the main camera's culling layers. Each projectile found is deactivated and
 * replaced by an instance spawned from this transform at the projectile's pose and velocity, which
 * is deactivated again after 5 seconds. The copies take this object's name, and that shared name
 * is how strangelets skip each other.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class Strangelet : MonoBehaviour
{
    public int radius = 5000;
    public bool ignoreSameFaction = true;
    Collider[] colliders;
    float rescanTime;
    TakeDamage myTD;

    public virtual void OnEnable()
    {
        // The damage component supplies the dealer whose faction relations decide which
        // projectiles get converted.
        myTD = (TakeDamage)transform.GetComponent(typeof(TakeDamage));
        StartCoroutine(SlowUpdate());
    }

    IEnumerator SlowUpdate()
    {
        while (true)
        {
            // The first tick runs only after the initial 1.25 second wait.
            yield return new WaitForSeconds(1.25f);
            _SlowUpdate();
        }
    }

    void _SlowUpdate()
    {
        TargetAcquire myDealer = null;
        if (myTD && myTD.dealer != null)
            myDealer = (TargetAcquire)myTD.dealer.GetComponent(typeof(TargetAcquire));

        if (Time.time > rescanTime)
        {
            // The overlap scan runs every 2.5 seconds, or on the tick after a conversion, and is
            // reused by the 1.25 second ticks between scans.
            colliders = Physics.OverlapSphere(transform.position, radius, Zigfrak.game.mainCamera.cullingMask);
            rescanTime = Time.time + 2.5f;
        }


        foreach (Collider objectCollider in colliders)
        {
            // Entries may have been destroyed since the cached scan.
            if (!objectCollider) continue;

            if (objectCollider.transform.name == this.transform.name)
                continue;

            TakeDamage targetTD = (TakeDamage)objectCollider.transform.GetComponent(typeof(TakeDamage));
            if (!targetTD) continue;
            if (!targetTD.isProjectile) continue;

            // With faction filtering on and both dealers known, only projectiles whose dealer
            // belongs to a faction this dealer Hates are converted; in every other case each
            // projectile is converted.
            if (ignoreSameFaction && myDealer != null && myTD.dealer && targetTD.dealer)
            {
                TargetAcquire targetDealer = (TargetAcquire)targetTD.dealer.GetComponent(typeof(TargetAcquire));
                if (!targetDealer) continue;
                if (myDealer.ReputationForFaction(targetDealer.faction) != Reputation.Hated)
                    continue;
            }

            Recycler.Deactivate(objectCollider.gameObject);
            // Forces a fresh scan on the next tick, because the cached list now holds deactivated
            // projectiles.
            rescanTime = 0f;
            // The copy is spawned from this transform, takes the projectile's velocity, and is
            // scheduled to deactivate after 5 seconds.
            Transform newStrangelet = Recycler.Activate(this.transform, objectCollider.transform.position, objectCollider.transform.rotation);
            Recycler.Deactivate(newStrangelet.gameObject, 5f);
            newStrangelet.name = this.transform.name;
            newStrangelet.rigidbody.velocity = objectCollider.rigidbody.velocity;
        }
    }
}
