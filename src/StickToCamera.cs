/*
 * Keeps this object at the pose of one of the game's cameras, either by parenting under it or by
 * copying its world pose, and mirrors the main camera's field of view and viewport onto an
 * attached camera. OnEnable picks the target transform once from whichCamera; for Player,
 * stickToController selects the camera controller instead of the main camera.
 */
using UnityEngine;

[System.Serializable]
public class StickToCamera : MonoBehaviour
{
    public Cameras whichCamera = Cameras.Player;
    public bool stickToController = true;
    public bool reparent;
    Transform myTransform;

    public virtual void OnEnable()
    {
        if (!(Zigfrak.game)) return;

        switch (whichCamera)
        {
            case Cameras.Galaxy:
                myTransform = Zigfrak.game.galaxyCamera.transform;
                break;
            case Cameras.System:
                myTransform = Zigfrak.game.systemCamera.transform;
                break;
            case Cameras.Transition:
                myTransform = Zigfrak.game.transitionCamera.transform;
                break;
            case Cameras.Player:
                if (stickToController)
                    myTransform = Zigfrak.game.cameraController.transform;
                else
                    myTransform = Zigfrak.game.mainCamera.transform;
                break;
            default:
                break;
        }
    }

    public virtual void Update()
    {
        // Copying fieldOfView and rect every frame keeps an attached camera in step with the main
        // camera when either of them changes.
        if (transform.camera)
        {
            transform.camera.fieldOfView = Zigfrak.game.mainCamera.fieldOfView;
            transform.camera.rect = Zigfrak.game.mainCamera.rect;
        }
        if (reparent)
        {
            // The parent is set again every frame and the local pose is zeroed, so the object sits
            // exactly on the target.
            transform.parent = myTransform;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }
        else
        {
            // Without reparenting, the world rotation and position are copied each frame.
            transform.rotation = myTransform.rotation;
            transform.position = myTransform.position;
        }
    }
}
