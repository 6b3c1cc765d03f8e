/*
 * Each press sets a deadline 1.25 seconds ahead. Update keeps snapToTargetOfTarget true until
 * then, and leaves it alone during a cutscene.
 */
using UnityEngine;

[System.Serializable]
public class
LookAtTarget:MonoBehaviour{private static float time;public LookAtTarget(
){}private static float duration=1.25f;public static void Look(
){time=Time.time+duration;}public virtual void OnKeypress(
){Look();}public virtual void Update(){if(!Zigfrak.game)
{return;}if(CutScene.current!=null){return;}Zigfrak.game.cameraController.
snapToTargetOfTarget=Time.time<time;}public virtual void Main(
){}}
