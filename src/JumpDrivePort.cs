/*
 * Unity component that only holds an Item and a TechType, without any logic.
 */
using System;
using UnityEngine;

[Serializable]
public class JumpDrivePort : MonoBehaviour
{
	public Item item;

	public TechType techType;
}
