// Stand-in for Unity's Animator: controllers the host builds (RuntimeAnimatorController, AnimatorState and transitions are the stand-in's own shapes), StateMachineBehaviour callbacks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4 }
    public enum AnimatorConditionMode { If = 1, IfNot = 2, Equals = 6 }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    public class RuntimeAnimatorController : Object
    {
        internal readonly List<AnimatorState> states = new List<AnimatorState>();
        internal readonly List<AnimatorControllerParameter> parameterList = new List<AnimatorControllerParameter>();

        public RuntimeAnimatorController(string name) { this.name = name; }

        public void AddParameter(string name, AnimatorControllerParameterType type) =>
            parameterList.Add(new AnimatorControllerParameter { name = name, type = type });

        /// <summary>Adds a state that lasts length seconds; the first one added is the default state.</summary>
        public AnimatorState AddState(string name, float length = 1f)
        {
            var s = new AnimatorState { name = name, length = length };
            states.Add(s);
            return s;
        }
    }

    public class AnimatorState
    {
        public string name;
        public float length;
        internal readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        internal readonly List<AnimatorStateTransition> transitions = new List<AnimatorStateTransition>();

        public T AddStateMachineBehaviour<T>() where T : StateMachineBehaviour, new()
        {
            var b = new T();
            behaviours.Add(b);
            return b;
        }

        public AnimatorStateTransition AddTransition(AnimatorState destination)
        {
            var t = new AnimatorStateTransition { destinationState = destination };
            transitions.Add(t);
            return t;
        }
    }

    public class AnimatorStateTransition
    {
        public AnimatorState destinationState;
        /// <summary>Taken only once the source state's length has run out.</summary>
        public bool hasExitTime;
        internal readonly List<(AnimatorConditionMode mode, float threshold, string parameter)> conditions = new List<(AnimatorConditionMode, float, string)>();

        public void AddCondition(AnimatorConditionMode mode, float threshold, string parameter) => conditions.Add((mode, threshold, parameter));
    }

    /// <summary>
    /// Holds only the state's name, and IsName matches that exact name, unlike Unity's struct,
    /// which also gives normalized time, length and hashes.
    /// </summary>
    public struct AnimatorStateInfo
    {
        internal string stateName;
        public bool IsName(string name) => stateName == name;
    }

    public abstract class StateMachineBehaviour
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }

        protected static void Destroy(Object obj, float t = 0f) => Object.Destroy(obj, t);
    }

    public sealed class Animator : Behaviour
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        AnimatorState current, pending;
        float stateTime;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimatorControllerParameter[] parameters => runtimeAnimatorController?.parameterList.ToArray() ?? new AnimatorControllerParameter[0];

        /// <summary>
        /// Any parameter name is stored, even one the controller does not declare, unlike Unity,
        /// which logs a warning and ignores a parameter that does not exist.
        /// </summary>
        public void SetBool(string name, bool value) => values[name] = value;
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetInteger(string name, int value) => values[name] = value;
        public bool GetBool(string name) => values.TryGetValue(name, out object v) && v is bool b && b;
        public float GetFloat(string name) => values.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public int GetInteger(string name) => values.TryGetValue(name, out object v) && v is int i ? i : 0;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { stateName = current?.name };

        /// <summary>On enable the controller starts again, parameters at their defaults, from its default state, entered at its first update, as in Unity.</summary>
        internal override void OnEnabled()
        {
            values.Clear();
            current = null;
            pending = runtimeAnimatorController?.states.FirstOrDefault();
        }

        void Enter(AnimatorState state)
        {
            current = state;
            stateTime = 0;
            foreach (StateMachineBehaviour b in state.behaviours.ToList())
            {
                try { b.OnStateEnter(this, GetCurrentAnimatorStateInfo(0), 0); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        bool Holds((AnimatorConditionMode mode, float threshold, string parameter) c)
        {
            values.TryGetValue(c.parameter, out object v);
            float number = v is float f ? f : v is int i ? i : 0;
            switch (c.mode)
            {
                case AnimatorConditionMode.If: return v is bool b && b;
                case AnimatorConditionMode.IfNot: return !(v is bool nb && nb);
                default: return number == c.threshold;
            }
        }

        /// <summary>Advances the state's time and takes the first transition whose conditions (and exit time) hold.</summary>
        internal override void EngineUpdate()
        {
            if (pending != null)
            {
                AnimatorState first = pending;
                pending = null;
                Enter(first);
                return;
            }
            if (current == null) return;
            stateTime += Time.deltaTime;
            // The switch happens at once, with no blend time, and a transition back to the same
            // state is never taken, unlike Unity, where transitions last their duration and a
            // state may transition to itself.
            AnimatorStateTransition next = current.transitions.FirstOrDefault(t =>
                t.destinationState != current && (!t.hasExitTime || stateTime >= current.length) && t.conditions.All(Holds)
                && (t.hasExitTime || t.conditions.Count > 0));
            if (next == null) return;
            AnimatorState leaving = current;
            foreach (StateMachineBehaviour b in leaving.behaviours.ToList())
            {
                try { b.OnStateExit(this, new AnimatorStateInfo { stateName = leaving.name }, 0); }
                catch (Exception e) { Debug.LogException(e); }
            }
            if (isActiveAndEnabled && current == leaving) Enter(next.destinationState);
        }
    }
}
