/*
 * Holds tunable settings for an engine component, with defaults set in the constructor, and on
 * Awake switches any attached audio source to fixed-step velocity updates.
 */
using System;

using UnityEngine;


[Serializable]
public  class EngineProfile : MonoBehaviour
{
    public int force;
    public Transform explosionPrefab;
    public Transform wreckPrefab;
    public Transform[] fingerPrefabs;
    public int numFingers;
    public EngineProfile()
    {
        this.force = 1250;
        this.numFingers = 10;
    }
    
    //==============================
    public virtual void Awake()
    {
        if (audio) audio.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
    }
    
    //==============================
    
    public virtual void Main()
    {
    }
}
