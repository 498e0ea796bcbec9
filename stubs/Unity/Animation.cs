// Stand-in for the Unity engine: the Animator as a plain state machine (states named like its bools and triggers,
// clips with a length, StateMachineBehaviours told when a state is entered), and the clip and controller assets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        internal readonly List<AnimationClip> clips = new List<AnimationClip>();

        public AnimationClip[] animationClips => clips.ToArray();
    }

    public abstract class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public struct AnimatorStateInfo
    {
        internal string name;

        public int fullPathHash { get; internal set; }
        public float length { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float speed { get; internal set; }

        public bool IsName(string name) => name == this.name || name == "Base Layer." + this.name;
    }

    public class Animator : Behaviour
    {
        class State
        {
            public string name;
            public AnimationClip clip;
            public StateMachineBehaviour[] behaviours;
        }

        List<State> states = new List<State>();
        RuntimeAnimatorController controller;
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        State current;
        /// <summary>Seconds of the current state's clip played, scaled by speed.</summary>
        float time;
        /// <summary>Whether the current state was entered by a trigger, so it goes back to rest when its clip ends.</summary>
        bool triggered;

        static Animator()
        {
            StandIn.AfterUpdate += () =>
            {
                foreach (GameObject go in StandIn.AllObjects)
                {
                    foreach (Animator animator in go.GetComponents<Animator>())
                    {
                        if (animator.enabled && go.activeInHierarchy)
                            animator.Advance(Time.deltaTime * animator.speed);
                    }
                }
            };
        }

        public float speed { get; set; } = 1f;

        public RuntimeAnimatorController runtimeAnimatorController => controller;

        public bool isInitialized => states.Count > 0 && gameObject.activeInHierarchy;

        /// <summary>Host setup: adds a state with a clip of its name; the first state added is the default one.</summary>
        public void AddState(string name, float length, params StateMachineBehaviour[] behaviours)
        {
            if (controller == null)
                controller = new RuntimeAnimatorController { name = gameObject.name };
            AnimationClip clip = new AnimationClip { name = name, length = length };
            controller.clips.Add(clip);
            states.Add(new State { name = name, clip = clip, behaviours = behaviours });
        }

        /// <summary>Host view: the name of the state playing (the default state before any).</summary>
        public string CurrentState => (current ?? Default)?.name;

        State Default => states.Count > 0 ? states[0] : null;

        State Find(string name) => states.FirstOrDefault(s => s.name == name);

        /// <summary>The CRC-32 of the name, as Unity hashes state and parameter names.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
            State state = Find(name);
            if (state == null)
                return;
            if (value && current != state)
                Enter(state, 0f, false);
            else if (!value && current == state)
                Rest();
        }

        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;

        public void SetTrigger(string name)
        {
            State state = Find(name);
            if (state != null)
                Enter(state, 0f, true);
        }

        /// <summary>Enters the state; a state already playing restarts only when a time is given.</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(Find(stateName), normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(states.FirstOrDefault(s => StringToHash(s.name) == stateNameHash || StringToHash("Base Layer." + s.name) == stateNameHash), normalizedTime);
        }

        void Play(State state, float normalizedTime)
        {
            if (state == null || (state == current && float.IsNegativeInfinity(normalizedTime)))
                return;
            Enter(state, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * state.clip.length, false);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return Info(current ?? Default);
        }

        AnimatorStateInfo Info(State state)
        {
            if (state == null)
                return new AnimatorStateInfo();
            float length = state.clip.length;
            return new AnimatorStateInfo
            {
                name = state.name,
                fullPathHash = StringToHash("Base Layer." + state.name),
                length = length,
                normalizedTime = length > 0f && state == current ? time / length : 0f,
                speed = speed,
            };
        }

        void Enter(State state, float startTime, bool byTrigger)
        {
            current = state;
            time = startTime;
            triggered = byTrigger;
            AnimatorStateInfo info = Info(state);
            Tell(state, b => b.OnStateEnter(this, info, 0));
        }

        /// <summary>Calls each behaviour of the state; an exception is printed and the rest go on, as in Unity.</summary>
        static void Tell(State state, Action<StateMachineBehaviour> call)
        {
            foreach (StateMachineBehaviour behaviour in state.behaviours)
            {
                try { call(behaviour); }
                catch (Exception e) { StandIn.LogException(e); }
            }
        }

        /// <summary>Back to rest: the first state whose bool is still set, else the default state.</summary>
        void Rest()
        {
            Enter(states.Skip(1).FirstOrDefault(s => GetBool(s.name)) ?? Default, 0f, false);
        }

        /// <summary>Each frame: the default state is entered on the first one, the clip time advances, a triggered state ends with its clip.</summary>
        void Advance(float delta)
        {
            if (states.Count == 0)
                return;
            if (current == null)
                Enter(Default, 0f, false);
            time += delta;
            AnimatorStateInfo info = Info(current);
            Tell(current, b => b.OnStateUpdate(this, info, 0));
            if (triggered && time >= current.clip.length)
                Rest();
        }

        internal override void CopyFrom(Component source)
        {
            base.CopyFrom(source);
            Animator other = (Animator)source;
            states = new List<State>(other.states);
            controller = other.controller;
            speed = other.speed;
        }
    }
}
