/*
 * Unity component whose only data is a public array of ItemMutator entries.
 */
using UnityEngine;
using System;

[System.Serializable]
public class ItemMutatorSet : MonoBehaviour {
    public ItemMutator[] mutators;
}
