// Stand-in for the engine (UnityEngine): animator parameters and state machine behaviours (nothing is animated), for running the game's scripts off the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
    }

    public class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    // Remembers triggers; behaviours attached to a trigger or state name by the host get
    // OnStateEnter when that trigger is set or that state is played.
    public class Animator : Behaviour
    {
        private Dictionary<string, List<StateMachineBehaviour>> behaviours = new Dictionary<string, List<StateMachineBehaviour>>();
        private HashSet<string> triggers = new HashSet<string>();

        // Host hook, read by tests.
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
            Enter(name);
        }

        public void Play(string stateName)
        {
            Enter(stateName);
        }

        public void SetFloat(string name, float value) { }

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
        }
    }
}
