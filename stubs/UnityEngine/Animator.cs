// Stand-in for the engine (UnityEngine): animator parameters and state machine behaviours (nothing is animated), for running the game's scripts off the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    // Remembers triggers, parameters and the played state; behaviours attached to a trigger or state
    // name by the host get OnStateEnter when that trigger is set or that state is played.
    public class Animator : Behaviour
    {
        private Dictionary<string, List<StateMachineBehaviour>> behaviours = new Dictionary<string, List<StateMachineBehaviour>>();
        private HashSet<string> triggers = new HashSet<string>();
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private Dictionary<string, int> ints = new Dictionary<string, int>();

        public float speed = 1f;

        // Host hooks, read by tests.
        public string LastTrigger { get; private set; }
        public string PlayedState { get; private set; }
        public bool IsTriggerSet(string name) { return triggers.Contains(name); }

        // Host hook: attach a behaviour to a trigger or state name.
        public void AddBehaviour(string triggerOrState, StateMachineBehaviour behaviour)
        {
            List<StateMachineBehaviour> list;
            if (!behaviours.TryGetValue(triggerOrState, out list))
            {
                list = new List<StateMachineBehaviour>();
                behaviours[triggerOrState] = list;
            }
            list.Add(behaviour);
        }

        public void SetTrigger(string name)
        {
            triggers.Add(name);
            LastTrigger = name;
            Enter(name);
        }

        public void ResetTrigger(string name) { triggers.Remove(name); }

        public void Play(string stateName)
        {
            PlayedState = stateName;
            Enter(stateName);
        }

        public void Play(string stateName, int layer) { Play(stateName); }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { float v; return floats.TryGetValue(name, out v) ? v : 0f; }
        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { bool v; return bools.TryGetValue(name, out v) && v; }
        public void SetInteger(string name, int value) { ints[name] = value; }
        public int GetInteger(string name) { int v; return ints.TryGetValue(name, out v) ? v : 0; }

        private void Enter(string name)
        {
            List<StateMachineBehaviour> list;
            if (name == null || !behaviours.TryGetValue(name, out list))
            {
                return;
            }
            foreach (StateMachineBehaviour b in list.ToArray())
            {
                if (b != null)
                {
                    b.OnStateEnter(this, default(AnimatorStateInfo), 0);
                }
            }
        }

        protected internal override void OnCloned(Component original)
        {
            base.OnCloned(original);
            Dictionary<string, List<StateMachineBehaviour>> copy = new Dictionary<string, List<StateMachineBehaviour>>();
            foreach (KeyValuePair<string, List<StateMachineBehaviour>> kv in behaviours)
            {
                copy[kv.Key] = new List<StateMachineBehaviour>(kv.Value);
            }
            behaviours = copy;
            triggers = new HashSet<string>(triggers);
            floats = new Dictionary<string, float>(floats);
            bools = new Dictionary<string, bool>(bools);
            ints = new Dictionary<string, int>(ints);
        }
    }
}
