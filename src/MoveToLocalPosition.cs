/*
 * Slides the local position from its position at Awake to targetPos, restarting on ResetStates.
 * Lerp clamps its factor, so with speed 0.5 the slide takes 2 seconds and then stays at the
 * target.
 */
using UnityEngine;

public class MoveToLocalPosition : MonoBehaviour
{

	public Vector3 targetPos;

	public float speed =  1.0f;

	float startTime = 0;
	Vector3 startPos ;





	public virtual void ResetStates ()
	{
		startTime =  Time.time;
		transform.localPosition = startPos;
	}

	public virtual void Awake ()
	{
		startTime =  Time.time;
		startPos = transform.localPosition;
	}
	
	// Update is called once per frame
	public virtual void Update ()
	{
		
		float currentTime =(Time.time);
		transform.localPosition = Vector3.Lerp(startPos, targetPos,((currentTime - startTime) * speed ) );
	}
	
	public virtual void Main()
	{
	}
}
