/*
 * One-shot teleport effect. On Start it finds the nearest active collider named endpointName
 * within radius and moves the owning Item's owner and the camera controller to that collider's
 * position and rotation. It destroys its own GameObject on every path, including when no Item or
 * owner exists. When no endpoint is found, it also plays an error sound and writes a status
 * message.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Hashtable = System.Collections.Hashtable;
using Boo.Lang.Runtime;

[Serializable]
public class Teleport : MonoBehaviour
{
    public String endpointName;
    public int radius = 250000;
    private Item item;

    public virtual void Start()
    {
        item = GetComponent<Item>();
        if (!(item) || !item.owner)
        {
            Destroy(gameObject);
        }
        else
        {
            // The main camera's culling mask serves as the layer mask, so only endpoints on layers
            // that camera renders are considered.
            Collider[] cols = Physics.OverlapSphere(transform.position, radius, Zigfrak.game.mainCamera.cullingMask);
            Transform endpoint = null;
            float dist = 0;
            foreach (Collider col in cols)
            {
                if ((col == null) ||  !(col.gameObject.active))
                    continue;
                
                if (col.name != endpointName)continue;
                
                float d = Vector3.Distance(transform.position, col.transform.position);
                // A dist of 0 marks that no candidate has been chosen yet.
                if (dist == 0 || d < dist)
                {
                    endpoint = col.transform;
                    dist = d;
                }
            }

            if ((endpoint) == null)
            {
                Zigfrak.game.cameraController.audio.PlayOneShot(Zigfrak.game.errorSound);
                StatusConsole.Write("Could not find a suitable endpoint for teleportation.");
                Destroy(gameObject);
                return;
            }
            item.owner.position = endpoint.position;
            Zigfrak.game.cameraController.transform.position = item.owner.position;
            item.owner.rotation = endpoint.rotation;
            Zigfrak.game.cameraController.transform.rotation = item.owner.rotation;
            Destroy(gameObject);
        }
    }
    public virtual void Main() { }
}
