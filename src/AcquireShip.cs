/*
 * Turns an inventory item into a captured ship once the player adds it to their inventory. A
 * coroutine hides the targeting and inventory UI, blurs and darkens the view, and registers the
 * profile in the shipyard. If spawnNew is set and there is room, it also switches the player onto
 * a newly spawned ship. The wasUsed flag limits this to one capture per item, and
 * ResumeFromCapture restores time scale and removes the blur at the end.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class AcquireShip : MonoBehaviour
{
    public UnitProfile unitProfile;
    public bool spawnNew;
    private Item item;
    private bool wasUsed;

    public AcquireShip()
    {
    }

    public virtual void Awake()
    {
        Zigfrak.Sub(ZigEvent.AddedItemToInventory, base.gameObject);
        this.item = base.GetComponent<Item>();
    }

    public virtual void OnEvent(RegistrarEvent @event)
    {
        // Stops once a capture has started or when the object has no Item component.
        if (!(!this.wasUsed && (bool) this.item))
        {
            return;
        }
        if (this.item.owner != Zigfrak.player)
        {
            return;
        }
        if (@event.eventName != ZigEvent.AddedItemToInventory)
        {
            return;
        }
        GameObject eventObj = @event.obj1;
        // Only the event for this very object counts; other items entering the inventory are
        // ignored.
        if (eventObj && !(eventObj.transform != base.transform))
        {
            // Set before the coroutine starts so that a repeated inventory event cannot start a
            // second capture.
            this.wasUsed = true;
            base.StartCoroutine(Capture());
        }
    }

    public virtual IEnumerator Capture()
    {
        TargetAcquireUI acquireUI = Zigfrak.player.GetComponent<TargetAcquireUI>();
        acquireUI.enabled = false;
        Zigfrak.playerInventory.drawGUI = false;
        InventoryUI.drawCommands = false;
        Zigfrak.ResumeGame();
        StatusConsole.Clear();
        // Each yield waits one frame, so the UI changes and the blur show before the shipyard work
        // runs.
        yield return null;
        PauseToCapture();
        yield return null;
        Zigfrak.playerInventory.dock.SetUndocked();
        Zigfrak.shipyardShipNames[this.unitProfile.name] = true;
        CaptureUnitState captureState = CombatUnit.AddToShipyard(this.unitProfile.captureShip.name);
        if (captureState == CaptureUnitState.ShipyardFull)
        {
            StatusConsole.Write("Capturing " + this.unitProfile.name + " failed: Shipyard is full.");
        }
        else if (this.spawnNew)
        {
            SubtitleConsole.Write("Switching to " + this.unitProfile.captureShip.name + "...");
            yield return null;
            CombatUnit oldUnit = Zigfrak.playerUnit;
            // The new ship is spawned at the player's level metric, and the player is moved to
            // where the old unit was.
            CombatUnit newUnit = CombatUnit.Spawn(this.unitProfile.name, Zigfrak.playerKC.GetMetric(Metric.Level), false);
            oldUnit.Capture(newUnit);
            Zigfrak.player.position = oldUnit.transform.position;
            Zigfrak.player.rotation = oldUnit.transform.rotation;
            Zigfrak.playerInventory.RemoveItem(this.item);
            // ResumeFromCapture below still runs, because Destroy takes effect only after the
            // current frame step.
            UnityEngine.Object.Destroy(base.gameObject);
        }
        ResumeFromCapture();
    }

    public virtual void PauseToCapture()
    {
        if ((bool) Zigfrak.game)
        {
            BlurEffect component = Zigfrak.game.mainCamera.GetComponent<BlurEffect>();
            component.enabled = true;
            FadeInOut inOut = Zigfrak.game.mainCamera.GetComponent<FadeInOut>();
            inOut.color = UnityEngine.Color.black;
            inOut.alpha = 0.25f;
        }
    }

    public static void ResumeFromCapture()
    {
        if (Time.timeScale != 1f)
        {
            Time.timeScale = 1f;
        }
        if (Zigfrak.game && Zigfrak.game.mainCamera)
        {
            BlurEffect component = Zigfrak.game.mainCamera.GetComponent<BlurEffect>();
            component.enabled = false;
        }
    }

    public virtual void Main()
    {
    }
}
