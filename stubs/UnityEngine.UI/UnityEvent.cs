// Stand-in for UnityEngine.Events (UnityEvent, UnityAction): runtime listeners called in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Holds the runtime listeners.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> listeners;

        protected void Add(Delegate call)
        {
            if (call != null)
                (listeners ??= new List<Delegate>()).Add(call);
        }

        protected void Remove(Delegate call)
        {
            if (listeners == null)
                return;
            // Only the first matching listener is removed here, whereas Unity's RemoveListener
            // removes every runtime listener with the same target and method.
            int index = listeners.FindIndex(d => Equals(d, call));
            if (index >= 0)
                listeners.RemoveAt(index);
        }

        // A snapshot, so a listener may add or remove listeners while the event runs.
        protected Delegate[] Listeners => listeners == null ? Array.Empty<Delegate>() : listeners.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void Invoke()
        {
            foreach (Delegate d in Listeners)
                ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Listeners)
                ((UnityAction<T0>)d)(arg0);
        }
    }
}
