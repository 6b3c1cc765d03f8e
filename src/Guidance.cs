/*
 * Turns a transform each frame toward or away from targetPosition, or, when useInput is set,
 * applies yaw, pitch and roll input directly and eases toward the camera's direction. LateUpdate
 * caches position and parent, then calls Steer. Steer picks a goal, blends it into the persistent
 * aiRotation, then eases the real rotation toward aiRotation, so turning is smoothed twice by
 * damping. The goal is the target direction, or the parent's forward when the target lies further
 * than wantTurnAngle from it. The static helpers test aim and line of sight for any transform.
 * IsLookingAt shares the viewVector field with Steer and reads the position cached by the last
 * LateUpdate.
 */
using System;

using UnityEngine;


[Serializable]
public  class Guidance : MonoBehaviour
{
    /// <summary>
    /// Smoothed goal rotation kept between frames. Steer slerps it toward each frame's goal, and
    /// the transform then slerps toward it.
    /// </summary>
    private Quaternion aiRotation;
    public float damping;
    public bool useInput;
    /// <summary>
    /// Angle in degrees that IsLookingAt must beat, so with 30 the target must lie within 30
    /// degrees of the current facing.
    /// </summary>
    public float wantShotAngle;
    /// <summary>
    /// With a parent, a target more than this many degrees off the parent's facing sends the
    /// transform back to the parent's forward instead of tracking.
    /// </summary>
    public float wantTurnAngle;
    public Vector3 targetPosition;
    public float yInput;
    public float pInput;
    public float rInput;
    private Transform myTransform;
    private Transform myParent;
    private Vector3 myPos;
    /// <summary>
    /// When false, the look direction is myPos minus targetPosition, so the forward axis points
    /// away from the target. When true, it points toward the target and the parent or self forward
    /// used as reference is reversed.
    /// </summary>
    public bool flipViewVector;
    private Vector3 viewVector;
    /// <summary>
    /// Multiplies pitch input and the camera-follow direction. It is negated when flipViewVector is
    /// set.
    /// </summary>
    public int verticalAxis;
    public bool worldUp;
    private Rigidbody myRigidbody;
    /// <summary>
    /// Static, so every instance shares one camera controller, fetched lazily by the first instance
    /// to update.
    /// </summary>
    private static CameraController cameraController;
    public float delayTime;
    private float awakeTime;
    
    public Guidance()
    {
        this.damping = 4f;
        this.wantShotAngle = 30f;
        this.wantTurnAngle = 90f;
        this.verticalAxis = 1;
    }
    
    //==============================
    public virtual void Awake()
    {
        this.myTransform = this.transform;
        this.myRigidbody = this.myTransform.rigidbody;
        // Without a delay, awakeTime stays 0 and LateUpdate runs from the first frame.
        if (this.delayTime != 0) this.awakeTime = Time.time + this.delayTime;
    }
    
    //==============================
    public virtual void ResetStates()
    {
        if (this.delayTime != 0) this.awakeTime = Time.time + this.delayTime;
    }
    
    //==============================
    public virtual void LateUpdate()
    {
        if (!Zigfrak.game) return;
        if (!(Time.time >= this.awakeTime)) return;
        if (!(bool) cameraController) cameraController = Zigfrak.game.cameraController;
        // A rigidbody that does not freeze rotation owns the rotation, so steering is skipped to
        // avoid fighting the physics.
        if ((this.myRigidbody && !(bool) this.myRigidbody.freezeRotation)) return;
        this.myPos = this.myTransform.position;
        this.myParent = this.myTransform.parent;

        this.Steer();
    }
    
    //==============================
    public virtual void Steer()
    {
        if (this.flipViewVector)
        {
            viewVector = targetPosition - myPos;
        }
        else
        {
            viewVector = myPos - targetPosition;
        }
        // A target within the near-zero threshold has no usable direction, so the current forward
        // is used instead.
        if ((bool) IsVectorZero(viewVector))
        {
            viewVector = transform.forward;
        }
        else
        {
            viewVector.Normalize();
        }

        Vector3 auxUp = Vector3.up;
        Vector3 forVector = new Vector3();
        Quaternion parRot = new Quaternion();
        Quaternion viewRot = new Quaternion();
        float rotAngle;
        int auxVerticalAxis;

        //quit if no myTransform
        if (myTransform == null) return;

        if ((bool) flipViewVector)
        {
            if (myParent != null)
            {
                if (!(bool) worldUp) auxUp = myParent.up;
                forVector = myParent.forward * -1;
            }
            else
            {
                if (!(bool) worldUp) auxUp = myTransform.up;
                forVector = myTransform.forward * -1;
            }
        }
        else if ((myParent != null))
        {
            forVector = myParent.forward;
        }
        else
        {
            forVector = myTransform.forward;
        }
        if ((bool) (myParent != null))
        {
            parRot = Quaternion.LookRotation(forVector, myParent.up);
        }
        else
        {
            parRot = Quaternion.LookRotation(forVector, myTransform.up);
        }
        // LookRotation can yield NaN components for a degenerate input, and NaN would spread
        // through Angle and Slerp, so identity is used instead.
        if ((bool) IsUnityRetarded(parRot)) parRot = Quaternion.identity;
        viewRot = Quaternion.LookRotation(viewVector, myTransform.up);
        if ((bool) IsUnityRetarded(viewRot)) viewRot = Quaternion.identity;
        // Angle between the parent-based reference facing and the target direction, compared with
        // wantTurnAngle below.
        rotAngle = Quaternion.Angle(parRot, viewRot);

        auxVerticalAxis = verticalAxis;
        if ((bool) flipViewVector) auxVerticalAxis = auxVerticalAxis*-1;

        if (myTransform == null) return;
        
        if (useInput)
        {
            // Input is scaled to degrees per second. With damping 4 and a 60 fps frame, an input
            // of 1 turns 4 degrees that frame.
            myTransform.Rotate((Vector3.up*yInput + Vector3.right*pInput*auxVerticalAxis + Vector3.forward*rInput)*(damping*60)*Time.deltaTime);

            // The goal is blended at eight times the normal rate. With damping 4 at 60 fps the
            // factor is about 0.53, clamped to 1 on long frames.
            aiRotation = Quaternion.Slerp(aiRotation, Quaternion.LookRotation(cameraController.transform.forward*auxVerticalAxis, cameraController.transform.up), Mathf.Clamp(Time.deltaTime*damping*8, 0, 1));
        }
        else if ((myParent != null) && !(rotAngle <= wantTurnAngle))
        {
            // The target is outside the allowed cone, so the goal is the parent's own facing,
            // reversed when flipped.
            Quaternion newRot = new Quaternion();
            if ((bool) flipViewVector)
            {
                newRot = Quaternion.LookRotation(myParent.forward * -1, myParent.up);
            }
            else
            {
                newRot = Quaternion.LookRotation(myParent.forward, myParent.up);
            }

            aiRotation = Quaternion.Slerp(aiRotation, newRot, Mathf.Clamp(Time.deltaTime*damping, 0, 1));
        }
        else
        {
            Vector3 upVector = myTransform.up;
            if (myParent != null)
            {
                upVector = myParent.up;
            }
            // worldUp overrides both the parent and self up, which keeps the roll level with the
            // world.
            if (this.worldUp) upVector = Vector3.up;


            Vector3 gravityVector = new Vector3();
            // With a parent and a near-zero offset, the parent's forward is used directly. It is
            // already unit length, so no Normalize is needed.
            if ((myParent != null) && (bool) IsVectorZero(targetPosition - myPos))
            {
                if ((bool) flipViewVector)
                {
                    gravityVector = myParent.forward * -1;
                }
                else
                {
                    gravityVector = myParent.forward;
                }
            }
            else if ((myParent != null))
            {
                if ((bool) flipViewVector)
                {
                    gravityVector = targetPosition - myPos;

                    if ((bool) IsVectorZero(gravityVector))
                    {
                        gravityVector = myParent.forward * -1;
                    }
                }
                else
                {
                    gravityVector = myPos - targetPosition;
                    if ((bool) IsVectorZero(gravityVector))
                    {
                        gravityVector = myParent.forward;
                    }
                }

                gravityVector.Normalize();
            }
            else
            {
                if ((bool) flipViewVector)
                {
                    gravityVector = targetPosition - myPos;
                    if ((bool) IsVectorZero(gravityVector))
                    {
                        gravityVector = myTransform.forward * -1;
                    }
                }
                else
                {
                    gravityVector = myPos - targetPosition;
                    if ((bool) IsVectorZero(gravityVector))
                    {
                        gravityVector = myTransform.forward;
                    }
                }
                gravityVector.Normalize();
            }

            // The up vector only sets roll. The goal direction comes from gravityVector alone.
            Quaternion newRot = Quaternion.LookRotation(gravityVector, upVector);
            if ((bool) IsUnityRetarded(newRot)) newRot = Quaternion.identity;

            aiRotation = Quaternion.Slerp(aiRotation, newRot, Mathf.Clamp(Time.deltaTime*damping, 0, 1));
        }

        if (myTransform == null) return;
        // A NaN aiRotation is reset and the transform is left unchanged this frame, so bad values
        // never reach the real rotation.
        if ((bool) IsUnityRetarded(aiRotation))
        {
            aiRotation = Quaternion.identity;
        }
        else
        {
            myTransform.rotation = Quaternion.Slerp(myTransform.rotation, aiRotation, Mathf.Clamp(Time.deltaTime*damping, 0, 1));
        }
    }
    
    //==============================
    public static bool IsUnityRetarded(Quaternion rot)
    {
        // True when any component is NaN. Callers replace such rotations with identity.
        return float.IsNaN(rot.x) || float.IsNaN(rot.y) || float.IsNaN(rot.z) || float.IsNaN(rot.w);
    }
    //==============================
    public static bool IsVectorZero(Vector3 pos)
    {
        float x = Mathf.Abs(pos.x);
        float y = Mathf.Abs(pos.y);
        float z = Mathf.Abs(pos.z);

        // True when every component is below 0.9 in magnitude, so (0.5, 0.8, 0) counts as zero.
        // Also true when any component is infinite or NaN, because NaN fails every comparison.
        return !((x >= 0.9f) || (y >= 0.9f) || (z >= 0.9f)) || (x == float.PositiveInfinity) || (y == float.PositiveInfinity) || (z == float.PositiveInfinity);
    }
    
    //==============================
    public virtual bool IsLookingAt(Vector3 pos)
    {
        bool result;
        // Uses myPos cached by the last LateUpdate, not the live position.
        if (pos == myPos) result = false;
        else
        {
            bool isLooking = false;
            
            if (flipViewVector)
            {
                // This overwrites the viewVector field that Steer also uses.
                viewVector = pos - myPos;
            }
            else
            {
                viewVector = myPos - pos;
            }
            
            if (IsVectorZero(viewVector))
            {
                result = false;
            }
            else if (myTransform == null)
            {
                result = false;
            }
            else
            {
                viewVector.Normalize();
                
                Quaternion viewRot = Quaternion.LookRotation(viewVector, myTransform.up);
                if (IsUnityRetarded(viewRot))
                {
                    result = false;
                }
                else
                {
                    float rotAngle = Quaternion.Angle(myTransform.rotation, viewRot);
                    // The angle is measured from the transform's actual rotation, not from
                    // aiRotation, so smoothing lag counts.
                    if (rotAngle < wantShotAngle) isLooking = true;

                    result = isLooking;
                }
            }
        }

        return result;
    }
    
    //==============================
    public static bool LookingAt(Transform thisTransform, Vector3 pos, float shotAngle)
    {
        Vector3 myPos = thisTransform.position;

        bool result;
        if (pos == myPos)
        {
            result = false;
        }
        else
        {
            bool isLooking = false;
            // Unlike IsLookingAt, the direction is never flipped and the live position is read, so
            // it suits callers that have no Guidance.
            Vector3 viewVector = myPos - pos;

            if (IsVectorZero(viewVector))
            {
                result = false;
            }
            else
            {
                viewVector.Normalize();

                Quaternion viewRot = Quaternion.LookRotation(viewVector, thisTransform.up);
                if (IsUnityRetarded(viewRot))
                {
                    result = false;
                }
                else
                {
                    float rotAngle = Quaternion.Angle(thisTransform.rotation, viewRot);

                    if (rotAngle < shotAngle)
                    {
                        isLooking = true;
                    }

                    result = isLooking;
                }
            }
        }

        return result;
    }
    
    //==============================
    public static bool HaveLineOfSight(Transform thisTransform, Transform thisTarget, Transform thisParent)
    {
        bool result;

        if (!(bool) thisTarget)
        {
            return false;
        }

        bool isClear = true;
        Vector3 myPos = thisTransform.position;
        Vector3 targetPos = thisTarget.position;

        {
            RaycastHit[] objectsFound = null;

            // The ray runs only as far as the target and uses the main camera's culling mask, so
            // layers the camera does not render never block. Zigfrak.game must be set.
            objectsFound = Physics.RaycastAll(
                myPos,
                targetPos - myPos,
                Vector3.Distance(targetPos, myPos),
                Zigfrak.game.mainCamera.cullingMask);

            for (int i = 0; i < objectsFound.Length; i++)
            {
                RaycastHit hit = objectsFound[i];

                //continue to ignore parent transforms
                if ((thisParent != null) && hit.transform == thisParent)
                {
                    continue;
                }

                // Any solid collider other than self, target or parent blocks sight. The loop
                // stops at the first one, so the hit order does not matter.
                if ((!hit.collider.isTrigger) && (hit.transform != thisTransform) && (hit.transform != thisTarget))
                {
                    isClear = false;
                    break;
                }
            }
        

            // Draws the ray for the editor view, cyan when clear and gray when blocked.
            Debug.DrawRay(
                thisTransform.position,
                thisTarget.position - thisTransform.position,
                isClear ? Color.cyan : Color.gray);

            result = isClear;
        }

        return result;
    }
    
    //==============================
    
    public virtual void Main()
    {
    }
}
