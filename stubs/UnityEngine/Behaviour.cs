// Stand-in for the Unity engine: Behaviour (enabled) and MonoBehaviour (scripts: life cycle state, coroutines).
using System.Collections;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        // Disabling runs OnDisable and stops updates; coroutines keep running.
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour mb && (object)go != null && go.live && mb.awoken)
                {
                    if (value) Host.Enable(mb); else Host.Disable(mb);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnabled, started;
        internal int coGen;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine);
        public Coroutine StartCoroutine_Auto(IEnumerator routine) => Coroutine.Start(this, routine);
        public void StopAllCoroutines() => coGen++;
    }
}
