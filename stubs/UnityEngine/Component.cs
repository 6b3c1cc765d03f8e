// Stand-in for the Unity engine: Component (the link to its GameObject, shortcuts, lookups, messages).
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;

        public Rigidbody rigidbody => GetComponent(typeof(Rigidbody)) as Rigidbody;
        public Collider collider => GetComponent(typeof(Collider)) as Collider;
        public Camera camera => GetComponent(typeof(Camera)) as Camera;
        public Light light => GetComponent(typeof(Light)) as Light;
        public AudioSource audio => GetComponent(typeof(AudioSource)) as AudioSource;
        public Renderer renderer => GetComponent(typeof(Renderer)) as Renderer;
        public GUIText guiText => GetComponent(typeof(GUIText)) as GUIText;
        public ParticleEmitter particleEmitter => GetComponent(typeof(ParticleEmitter)) as ParticleEmitter;

        public Component GetComponent(Type type) => go?.GetComponent(type);
        public T GetComponent<T>() where T : Component => go?.GetComponent<T>();
        public Component GetComponent(string type) => go?.GetComponent(type);
        public Component[] GetComponents(Type type) => go.GetComponents(type);
        public T[] GetComponents<T>() where T : Component => go.GetComponents<T>();
        public Component GetComponentInChildren(Type type) => go.GetComponentInChildren(type);
        public T GetComponentInChildren<T>() where T : Component => (T)go.GetComponentInChildren(typeof(T));
        public Component[] GetComponentsInChildren(Type type) => go.GetComponentsInChildren(type, false);
        public T[] GetComponentsInChildren<T>() where T : Component => go.GetComponentsInChildren<T>();

        public void SendMessage(string methodName) => go.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);
        public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => go.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName) => go.BroadcastMessage(methodName);
        public void BroadcastMessage(string methodName, object parameter) => go.BroadcastMessage(methodName, parameter);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => go.BroadcastMessage(methodName, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => go.BroadcastMessage(methodName, parameter, options);

        // OnDisable (if it was running) and OnDestroy (if it had woken), then gone.
        internal void DestroyComponent(bool remove)
        {
            if (this is MonoBehaviour mb)
            {
                Host.Deactivate(mb);
                if (mb.awoken) Host.Call(mb, "OnDestroy");
            }
            destroyed = true;
            if (remove) go.components.Remove(this);
        }
    }
}
