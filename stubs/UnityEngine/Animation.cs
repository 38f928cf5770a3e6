// Stand-in of Unity's animation, not the engine: nothing moves. An Animator keeps the state the code
// asked for, so GetCurrentAnimatorStateInfo(0).IsName answers; every state lasts one second of game
// time (at speed 0 it stays), then moves on where the scene table gives the controller's transition;
// entering a state calls OnStateEnter of the behaviour the table attaches to it. The events that the
// table gives a state's clip are raised in order within that second (others come by the host's `send`).
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string stateName;

        public float length { get { return 1f; } }

        public bool IsName(string name) { return stateName == name || (stateName != null && stateName.EndsWith("." + name)); }
    }

    public class Animator : Behaviour
    {
        string state = "";
        float playedAt;
        int raised;
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        /// <summary>The controller's transitions at a state's end, as the scene table gives them.</summary>
        public readonly Dictionary<string, string> Transitions = new Dictionary<string, string>();

        /// <summary>The animation events of each state's clip, in order, as the scene table gives them.</summary>
        public readonly Dictionary<string, string[]> Events = new Dictionary<string, string[]>();

        /// <summary>The controller's behaviour on a state, as the scene table attaches it.</summary>
        public readonly Dictionary<string, StateMachineBehaviour> Behaviours = new Dictionary<string, StateMachineBehaviour>();

        public float speed { get; set; } = 1f;

        public static int StringToHash(string name) { return name == null ? 0 : name.GetHashCode(); }

        public void Play(string stateName) { Play(stateName, -1, 0f); }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName;
            playedAt = Time.time;
            Enter();
        }

        public bool HasState(int layerIndex, int stateID) { return true; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            string next;
            while (speed > 0f && Time.time - playedAt >= 1f && Transitions.TryGetValue(state, out next))
            {
                state = next;
                playedAt += 1f;
                Enter();
            }
            return new AnimatorStateInfo { stateName = state };
        }

        void Awake() { playedAt = Time.time; }

        /// <summary>Each frame: moves on to the next state when the current one has ended, and raises the events of the current clip that its time has reached, spread evenly over its second.</summary>
        internal void Advance()
        {
            string[] events;
            if (!Events.TryGetValue(GetCurrentAnimatorStateInfo(0).stateName, out events)) return;
            while (raised < events.Length && Time.time - playedAt >= (float)raised / events.Length) Engine.SendMessage(gameObject, events[raised++], null);
        }

        void Enter()
        {
            StateMachineBehaviour behaviour;
            raised = 0;
            if (Behaviours.TryGetValue(state, out behaviour)) behaviour.OnStateEnter(this, new AnimatorStateInfo { stateName = state }, 0);
        }

        public void SetBool(string name, bool value) { parameters[name] = value; }

        public void SetInteger(string name, int value) { parameters[name] = value; }

        public void SetTrigger(string name) { parameters[name] = true; }

        public void SetLayerWeight(int layerIndex, float weight) { }

        protected internal override string StandInView() { return state == "" || !enabled ? null : "anim \"" + GetCurrentAnimatorStateInfo(0).stateName + "\"" + (speed == 1f ? "" : " speed " + speed.ToString(CultureInfo.InvariantCulture)); }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animation : Behaviour
    {
        public bool Play() { return true; }

        public void Stop() { }
    }
}
