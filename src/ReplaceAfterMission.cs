/*
 * On Start, replaces this object with replacementPrefab at the same pose if the player's mission
 * history contains the required mission's name.
 */
using UnityEngine;
[System.Serializable]
public class ReplaceAfterMission : MonoBehaviour
{
	public Transform replacementPrefab;
	public Mission requireMission;
	public virtual void Start()
	{
	if(Zigfrak.playerKC && Zigfrak.playerKC.missionHistory.ContainsKey(requireMission.name)) 
	{
		Transform newThing = (Transform) Object.Instantiate(replacementPrefab, transform.position, transform.rotation);
		Object.Destroy(gameObject);
	}
	}
}
