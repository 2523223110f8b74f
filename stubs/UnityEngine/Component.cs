// Stand-in for Unity's Component, Behaviour and MonoBehaviour (engine not available here): coroutines, Invoke, messages.
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            go.SendMessage(methodName, value, options);
        }

        public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                EnginePlayer.Refresh(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // awoken: Awake has run; live: OnEnable was the last of OnEnable/OnDisable; started: Start has run.
        internal bool awoken, live, started;

        public Coroutine StartCoroutine(IEnumerator routine) { return EnginePlayer.StartCoroutine(this, routine); }

        // As in Unity, only coroutines started by name are stopped by name, and none is started by name here.
        public void StopCoroutine(string methodName) { }

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }

        public void Invoke(string methodName, float time)
        {
            EnginePlayer.invokes.Add(new EnginePlayer.Invocation { owner = this, methodName = methodName, time = Time.time + time });
        }

        public void CancelInvoke() { foreach (EnginePlayer.Invocation i in EnginePlayer.invokes) if ((object)i.owner == this) i.done = true; }
    }
}
