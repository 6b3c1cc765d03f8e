/*
 * A menu behaviour whose virtual Paint draws only one GUILayout label.
 */
using UnityScript.Lang;
using UnityEngine;

[System.Serializable]
public class Generic : MonoBehaviour
{
	public Generic () {
	}

	public virtual void Paint() {
		GUILayout.Label("Generic Menu");
	}

	public virtual void Main () {
		
	}
	
}
