// Stand-in for the third-party camera shake utility: shakes the camera it sits on with decaying random offsets.
using System.Collections;
using UnityEngine;

namespace ThinksquirrelSoftware.Utilities
{
    public class CameraShake : MonoBehaviour
    {
        // Shared by every shake started after SetSeed, so cameras shaken together move in step.
        private static int seed;

        private int shakeId;
        private bool applied;
        private Vector3 appliedPosition;
        private Quaternion appliedRotation;

        public static void SetSeed()
        {
            seed = Random.Range(0, 1000000);
        }

        // Shakes this object numberOfShakes times: each shake eases the offset to a new random one within
        // shakeAmount (local position) and rotationAmount (degrees), turning about a point `distance` ahead;
        // each shake lasts 1/speed seconds and is (1 - decay) times the size of the one before; then the camera is put back.
        public void DoShake(int numberOfShakes, Vector3 shakeAmount, Vector3 rotationAmount, float distance, float speed, float decay)
        {
            shakeId++;
            StartCoroutine(Shake(shakeId, numberOfShakes, shakeAmount, rotationAmount, distance, speed, decay));
        }

        private IEnumerator Shake(int id, int numberOfShakes, Vector3 shakeAmount, Vector3 rotationAmount, float distance, float speed, float decay)
        {
            System.Random rng = new System.Random(seed);
            float duration = speed > 0 ? 1 / speed : 0;
            float size = 1;
            Vector3 fromPos = Vector3.zero, fromRot = Vector3.zero;
            for (int i = 0; i <= numberOfShakes; i++)
            {
                // The last leg goes back to rest.
                Vector3 toPos = Vector3.zero, toRot = Vector3.zero;
                if (i < numberOfShakes)
                {
                    toPos = RandomIn(rng, shakeAmount) * size;
                    toRot = RandomIn(rng, rotationAmount) * size;
                    size *= Mathf.Clamp01(1 - decay);
                }
                float t = 0;
                do
                {
                    yield return null;
                    if (id != shakeId) yield break;
                    t += Time.deltaTime;
                    float k = duration > 0 ? Mathf.Clamp01(t / duration) : 1;
                    Apply(Vector3.Lerp(fromPos, toPos, k), Vector3.Lerp(fromRot, toRot, k), distance);
                    yield return new WaitForEndOfFrame();
                    Remove();
                } while (t < duration);
                fromPos = toPos;
                fromRot = toRot;
            }
        }

        private static Vector3 RandomIn(System.Random rng, Vector3 amount)
        {
            return new Vector3(amount.x * (float)(rng.NextDouble() * 2 - 1), amount.y * (float)(rng.NextDouble() * 2 - 1), amount.z * (float)(rng.NextDouble() * 2 - 1));
        }

        private void Apply(Vector3 offset, Vector3 angles, float distance)
        {
            Remove();
            Transform t = transform;
            Quaternion turn = Quaternion.Euler(angles.x, angles.y, angles.z);
            Vector3 ahead = Vector3.forward * distance;
            appliedPosition = t.localRotation * (offset + ahead - turn * ahead);
            appliedRotation = turn;
            t.localPosition = t.localPosition + appliedPosition;
            t.localRotation = t.localRotation * turn;
            applied = true;
        }

        private void Remove()
        {
            if (!applied) return;
            applied = false;
            Transform t = transform;
            Quaternion undo = appliedRotation;
            undo.x = -undo.x; undo.y = -undo.y; undo.z = -undo.z;
            t.localRotation = t.localRotation * undo;
            t.localPosition = t.localPosition - appliedPosition;
        }

        void OnDisable()
        {
            shakeId++;
            Remove();
        }
    }
}
