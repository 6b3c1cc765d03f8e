/*
 * Subscribes this GameObject to AddedItemToInventory through Zigfrak.Sub, and when such an event
 * names this GameObject as obj1, queues the lines of textAsset into TextConsole for gradual
 * display.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Hashtable = System.Collections.Hashtable;

[Serializable]
public class TextConsoleMessage : MonoBehaviour
{
    public TextAsset textAsset;

    public virtual void Awake()
    {
        Zigfrak.Sub(ZigEvent.AddedItemToInventory, gameObject);
    }
    public virtual void OnEvent(RegistrarEvent @event)
    {
        if (@event.eventName != ZigEvent.AddedItemToInventory) return;
        if (@event.obj1 != gameObject) return;
        TextConsole.Write(textAsset);
    }
    public virtual void Main() { }
}
