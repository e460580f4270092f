// Stand-in for Unity's UnityEngine.Events: actions and events with persistent (scene-wired) and runtime listeners.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public enum UnityEventCallState { Off, EditorAndRuntime, RuntimeOnly }

    [Serializable]
    public abstract class UnityEventBase
    {
        // Listeners wired in the scene, each with its call state, then those added at runtime. The runtime ones
        // belong to this event object alone: a copy made by Instantiate starts without them.
        static readonly ConditionalWeakTable<UnityEventBase, List<Delegate>> added = new ConditionalWeakTable<UnityEventBase, List<Delegate>>();
        protected List<Delegate> persistent = new List<Delegate>();
        protected List<UnityEventCallState> states = new List<UnityEventCallState>();
        protected List<Delegate> runtime { get { return added.GetOrCreateValue(this); } }

        public void SetPersistentListenerState(int index, UnityEventCallState state) { states[index] = state; }

        protected void Wire(Delegate d)
        {
            persistent.Add(d);
            states.Add(UnityEventCallState.RuntimeOnly);
        }

        protected void Fire(params object[] args)
        {
            List<Delegate> calls = new List<Delegate>();
            for (int i = 0; i < persistent.Count; i++)
                if (states[i] != UnityEventCallState.Off)
                    calls.Add(persistent[i]);
            calls.AddRange(runtime);
            foreach (Delegate d in calls)
                d.DynamicInvoke(d.Method.GetParameters().Length == 0 ? null : args);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddPersistentListener(UnityAction call) { Wire(call); }
        public void AddListener(UnityAction call) { runtime.Add(call); }
        public void Invoke() { Fire(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        // A persistent listener may take the event's value or a fixed argument set in the scene.
        public void AddPersistentListener(UnityAction<T0> call) { Wire(call); }
        public void AddPersistentListener(UnityAction call) { Wire(call); }
        public void AddListener(UnityAction<T0> call) { runtime.Add(call); }
        public void Invoke(T0 arg0) { Fire(arg0); }
    }
}
