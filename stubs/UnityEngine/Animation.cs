// Stand-in for Unity's animation, plain: Animator keeps its parameters and the current state name,
// whose normalizedTime runs with time; legacy Animation plays named clips (a clip with no data is a
// blank clip of 1 s) and sends the clip events declared in prefab data at their time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }
    public enum AnimationBlendMode { Blend, Additive }
    public enum PlayMode { StopSameLayer, StopAll }
    public enum QueueMode { CompleteOthers, PlayNow }
    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    [Serializable]
    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
        /// <summary>The prefab data's name for functionName.</summary>
        public string function { get => functionName; set => functionName = value; }
    }

    /// <summary>A constant curve of a clip: the value a property takes while the clip plays.</summary>
    [Serializable]
    public class ClipConstant
    {
        public string path = "";
        public string type;
        public string property;
        public string value;
        /// <summary>The clip's time from which the value holds (a step in the curve).</summary>
        public float at;

        internal void Apply(GameObject root)
        {
            Transform t = path == "" ? root.transform : root.transform.Find(path);
            Component c = t != null ? t.GetComponent(PrefabLoader.TypeByName(type)) : null;
            if (c == null) return;
            var p = c.GetType().GetProperty(property);
            var f = c.GetType().GetField(property);
            Type vt = p?.PropertyType ?? f?.FieldType;
            // a curve named as an Animator parameter drives that parameter
            if (vt == null && c is Animator a) a.SetFloat(property, float.Parse(value, System.Globalization.CultureInfo.InvariantCulture));
            if (vt == null) return;
            object v = vt == typeof(bool) ? bool.Parse(value) : Convert.ChangeType(value, vt, System.Globalization.CultureInfo.InvariantCulture);
            if (p != null) p.SetValue(c, v); else f.SetValue(c, v);
        }
    }

    public class AnimationClip : Motion
    {
        public float length = 1;
        public WrapMode wrapMode;
        public bool legacy = true;
        public AnimationEvent[] events = new AnimationEvent[0];
        public ClipConstant[] constants = new ClipConstant[0];
        /// <summary>For an Animator's clip, the controller's transition into it: "Parameter=value"; it plays while that holds.</summary>
        public string when;
    }

    public class TrackedReference { }

    public class AnimationState : TrackedReference
    {
        internal Animation owner;
        internal bool playing;
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1;
        public float weight { get; set; } = 1;
        public bool enabled { get => playing; set => playing = value; }
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationBlendMode blendMode { get; set; }
        public float length => clip.length;
        public float normalizedTime { get => length > 0 ? time / length : 0; set => time = value * length; }
        /// <summary>
        /// Does nothing in this stub; Unity limits the state's animation to the given transform,
        /// and to its children when recursive.
        /// </summary>
        public void AddMixingTransform(Transform mix) { }
        public void AddMixingTransform(Transform mix, bool recursive) { }
    }

    public class Animation : Behaviour, IEnumerable
    {
        static readonly List<Animation> all = new List<Animation>();
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        public AnimationClip clip;
        public AnimationClip[] clips = new AnimationClip[0];
        public bool playAutomatically = true, animatePhysics;
        public WrapMode wrapMode;
        readonly List<string> queue = new List<string>();

        public Animation() { lock (all) all.Add(this); }

        internal override void EngineAwake()
        {
            if (playAutomatically && clip != null) Play(clip.name);
        }

        AnimationState State(string name)
        {
            if (name == null) return null;
            if (!states.TryGetValue(name, out AnimationState s))
            {
                // A name with no clip gets a blank 1 s clip, so Play always finds a state and
                // returns true; Unity warns that the animation is not found, and its Play returns
                // false.
                AnimationClip c = clips.FirstOrDefault(x => x != null && x.name == name) ?? (clip != null && clip.name == name ? clip : null)
                    ?? new AnimationClip { name = name };
                states[name] = s = new AnimationState { owner = this, clip = c, name = name, wrapMode = c.wrapMode != WrapMode.Default ? c.wrapMode : wrapMode };
            }
            return s;
        }

        public AnimationState this[string name] => State(name);
        public bool isPlaying => states.Values.Any(s => s.playing);
        public bool IsPlaying(string name) => states.TryGetValue(name, out AnimationState s) && s.playing;
        public AnimationClip GetClip(string name) => states.TryGetValue(name, out AnimationState s) ? s.clip : clips.FirstOrDefault(c => c != null && c.name == name);
        public int GetClipCount() => clips.Count(c => c != null) + states.Keys.Count(k => !clips.Any(c => c != null && c.name == k));
        public void AddClip(AnimationClip c, string name)
        {
            states[name] = new AnimationState { owner = this, clip = c, name = name, wrapMode = c.wrapMode };
            if (clip == null) clip = c;
        }
        public IEnumerator GetEnumerator()
        {
            foreach (AnimationClip c in clips) if (c != null) State(c.name);
            return states.Values.ToList().GetEnumerator();
        }

        public bool Play() => clip != null && Play(clip.name);
        public bool Play(string name) => Play(name, PlayMode.StopSameLayer);
        public bool Play(string name, PlayMode mode)
        {
            AnimationState s = State(name);
            foreach (AnimationState o in states.Values) if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) o.playing = false;
            s.playing = true;
            s.time = s.speed < 0 ? s.length : 0;
            queue.Clear();
            return true;
        }
        /// <summary>
        /// Starts the state at once with no fade, whatever fadeLength says; Unity blends the
        /// weights over the fade time.
        /// </summary>
        public void CrossFade(string name) => Play(name);
        public void CrossFade(string name, float fadeLength) => Play(name);
        public void CrossFade(string name, float fadeLength, PlayMode mode) => Play(name, mode);
        /// <summary>
        /// Only starts the state, leaving the others playing, and the target weight and fade time
        /// are ignored; Unity fades the state's weight toward the target.
        /// </summary>
        public void Blend(string name) { AnimationState s = State(name); if (!s.playing) { s.playing = true; s.time = 0; } }
        public void Blend(string name, float target) => Blend(name);
        public void Blend(string name, float target, float fade) => Blend(name);
        public AnimationState CrossFadeQueued(string name) => PlayQueued(name);
        public AnimationState CrossFadeQueued(string name, float fade) => PlayQueued(name);
        public AnimationState CrossFadeQueued(string name, float fade, QueueMode mode) => PlayQueued(name, mode);
        public AnimationState PlayQueued(string name) => PlayQueued(name, QueueMode.CompleteOthers);
        public AnimationState PlayQueued(string name, QueueMode mode)
        {
            if (mode == QueueMode.PlayNow || !isPlaying) Play(name); else queue.Add(name);
            return State(name);
        }
        public void Stop() { foreach (AnimationState s in states.Values) { s.playing = false; s.time = 0; } queue.Clear(); }
        public void Stop(string name) { if (states.TryGetValue(name, out AnimationState s)) { s.playing = false; s.time = 0; } }
        public void Rewind() { foreach (AnimationState s in states.Values) s.time = 0; }
        public void Rewind(string name) { if (states.TryGetValue(name, out AnimationState s)) s.time = 0; }
        /// <summary>
        /// Does nothing here; Unity samples the playing states into the transforms immediately.
        /// </summary>
        public void Sample() { }

        internal static void TickAll()
        {
            Animation[] list;
            lock (all) { all.RemoveAll(a => a.destroyed); list = all.ToArray(); }
            foreach (Animation a in list) if (a.go != null && a.isActiveAndEnabled) a.Tick(Time.deltaTime);
        }

        void Tick(float dt)
        {
            foreach (AnimationState s in states.Values.Where(x => x.playing).ToArray())
            {
                float before = s.time;
                s.time += dt * s.speed;
                float len = s.length;
                foreach (AnimationEvent e in s.clip.events)
                    if ((s.speed >= 0 && e.time > before && e.time <= s.time) || (s.speed < 0 && e.time < before && e.time >= s.time) || (before == 0 && e.time == 0 && s.speed >= 0))
                        SendEvent(e);
                if (!s.playing) continue;
                bool ended = s.speed >= 0 ? s.time >= len : s.time <= 0;
                if (!ended) continue;
                switch (s.wrapMode)
                {
                    case WrapMode.Loop: s.time = len > 0 ? Mathf.Repeat(s.time, len) : 0; break;
                    case WrapMode.PingPong: s.speed = -s.speed; break;
                    case WrapMode.ClampForever: s.time = s.speed >= 0 ? len : 0; break;
                    default:
                        s.playing = false; s.time = 0;
                        if (queue.Count > 0) { string next = queue[0]; queue.RemoveAt(0); State(next).playing = true; State(next).time = 0; }
                        break;
                }
            }
        }

        void SendEvent(AnimationEvent e)
        {
            object arg = e.objectReferenceParameter != null ? e.objectReferenceParameter
                : e.stringParameter != null ? e.stringParameter : (object)e.floatParameter;
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
            {
                if (!mb.isActiveAndEnabled) continue;
                System.Reflection.MethodInfo m = mb.GetType().GetMethod(e.functionName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (m == null) continue;
                var ps = m.GetParameters();
                object a = ps.Length == 0 ? null : ps[0].ParameterType == typeof(int) ? e.intParameter : ps[0].ParameterType == typeof(AnimationEvent) ? e : arg;
                Messages.Call(mb, e.functionName, a);
            }
        }
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        internal float time, stateLength, stateSpeed;
        public bool IsName(string name) => stateName == name || (stateName != null && stateName.EndsWith("." + name));
        public float normalizedTime => stateLength > 0 ? time / stateLength : 0;
        public float length => stateLength;
        public float speed => stateSpeed;
        /// <summary>
        /// Always true here, whatever the clip; Unity reports whether the state loops.
        /// </summary>
        public bool loop => true;
        public int shortNameHash => stateName?.GetHashCode() ?? 0;
    }


    public class Animator : Behaviour
    {
        static readonly List<Animator> all = new List<Animator>();
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly Dictionary<int, (string name, float time)> layers = new Dictionary<int, (string, float)>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        readonly Dictionary<AvatarIKGoal, Vector3> ikPositions = new Dictionary<AvatarIKGoal, Vector3>();
        public AnimationClip[] clips = new AnimationClip[0];
        public string entryState = "";
        public float speed = 1;
        public bool applyRootMotion, stabilizeFeet, keepAnimatorControllerStateOnDisable, fireEvents = true, logWarnings = true;
        public Avatar avatar;
        public float feetPivotActive, gravityWeight, pivotWeight = 0.5f, leftFeetBottomHeight, rightFeetBottomHeight;
        public Vector3 pivotPosition => transform.position;
        /// <summary>
        /// Always true in this stub; Unity gives true only for a humanoid avatar.
        /// </summary>
        public bool isHuman => true;

        public Animator() { lock (all) all.Add(this); }

        T Get<T>(string name) => parameters.TryGetValue(name, out object v) && v is T t ? t : default;
        public void SetBool(string name, bool v) => parameters[name] = v;
        public bool GetBool(string name) => Get<bool>(name);
        public void SetFloat(string name, float v) => parameters[name] = v;
        /// <summary>
        /// Sets the value at once, ignoring damp and dt; Unity moves the parameter toward the value
        /// over time.
        /// </summary>
        public void SetFloat(string name, float v, float damp, float dt) => parameters[name] = v;
        public float GetFloat(string name) => Get<float>(name);
        public void SetInteger(string name, int v) => parameters[name] = v;
        public int GetInteger(string name) => Get<int>(name);
        /// <summary>
        /// Stored as a bool true that stays set; Unity clears a trigger when a transition consumes
        /// it.
        /// </summary>
        public void SetTrigger(string name) => parameters[name] = true;

        public void Play(string state) => Play(state, 0, 0);
        public void Play(string state, int layer) => Play(state, layer, 0);
        public void Play(string state, int layer, float normalizedTime)
        {
            // A negative layer becomes layer 0 here; in Unity, layer -1 picks the first layer
            // holding a state of that name.
            int l = Math.Max(0, layer);
            float t = float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime * ClipLength(state);
            layers[l] = (state, t);
            ApplyConstants(state, t);
        }
        /// <summary>
        /// Plays at once with no blending over duration; Unity crossfades from the current state.
        /// </summary>
        public void CrossFade(string state, float duration) => Play(state, 0, 0);
        public void CrossFade(string state, float duration, int layer) => Play(state, layer, 0);
        public void CrossFade(string state, float duration, int layer, float normalizedTime) => Play(state, layer, float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime);
        public void CrossFadeInFixedTime(string state, float duration) => Play(state, 0, 0);
        public void CrossFadeInFixedTime(string state, float duration, int layer) => Play(state, layer, 0);

        /// <summary>The state's clip writes its animated values, on entry and every frame it plays.</summary>
        void ApplyConstants(string state, float time)
        {
            AnimationClip c = clips.FirstOrDefault(x => x != null && x.name == state);
            if (c != null) foreach (ClipConstant k in c.constants) if (k.at <= time) k.Apply(gameObject);
        }

        float ClipLength(string state) => clips.FirstOrDefault(c => c != null && c.name == state)?.length ?? 1;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            if (!layers.TryGetValue(layer, out var s)) s = (layer == 0 ? entryState : "", 0);
            return new AnimatorStateInfo { stateName = s.name, time = s.time, stateLength = ClipLength(s.name), stateSpeed = speed };
        }
        /// <summary>
        /// Always an empty state of length 1, since this stub never makes transitions; Unity
        /// returns the target state while a transition runs.
        /// </summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layer) => new AnimatorStateInfo { stateName = "", stateLength = 1 };
        public void SetLayerWeight(int layer, float w) => layerWeights[layer] = w;
        public void SetIKPosition(AvatarIKGoal goal, Vector3 p) => ikPositions[goal] = p;
        public Vector3 GetIKPosition(AvatarIKGoal goal) => ikPositions.TryGetValue(goal, out Vector3 p) ? p : transform.position;
        /// <summary>
        /// Does nothing here, as do the look-at calls below; Unity applies the IK goal with this
        /// weight during OnAnimatorIK.
        /// </summary>
        public void SetIKPositionWeight(AvatarIKGoal goal, float w) { }
        public void SetLookAtPosition(Vector3 p) { }
        public void SetLookAtWeight(float w) { }
        public void SetLookAtWeight(float w, float body, float head, float eyes, float clamp) { }
        public void Update(float dt) => Tick(dt);

        internal static void TickAll()
        {
            Animator[] list;
            lock (all) { all.RemoveAll(a => a.destroyed); list = all.ToArray(); }
            foreach (Animator a in list) if (a.go != null && a.isActiveAndEnabled) a.Tick(Time.deltaTime);
        }

        bool Holds(string condition)
        {
            string[] w = condition.Split('=');
            return parameters.TryGetValue(w[0], out object v) && string.Equals(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture), w[1], StringComparison.OrdinalIgnoreCase);
        }

        void Tick(float dt)
        {
            if (layers.Count == 0 && !string.IsNullOrEmpty(entryState)) layers[0] = (entryState, 0);
            // the controller's transitions: a clip whose condition holds plays; when none holds, the entry state comes back
            AnimationClip next = clips.FirstOrDefault(c => c != null && c.when != null && Holds(c.when));
            string current = layers.TryGetValue(0, out var cur) ? cur.name : entryState;
            if (next != null && next.name != current) Play(next.name);
            else if (next == null && clips.Any(c => c != null && c.when != null && c.name == current)) layers[0] = (entryState, 0);
            foreach (int l in layers.Keys.ToArray())
            {
                var s = layers[l];
                float before = s.time;
                layers[l] = (s.name, s.time + dt * speed);
                AnimationClip c = clips.FirstOrDefault(x => x != null && x.name == s.name);
                ApplyConstants(s.name, layers[l].time);
                if (c != null && fireEvents && c.length > 0)
                    foreach (AnimationEvent e in c.events)
                        if (e.time > Mathf.Repeat(before, c.length) && e.time <= Mathf.Repeat(before, c.length) + dt * speed)
                            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>()) Messages.Call(mb, e.functionName, e.stringParameter ?? (object)e.floatParameter);
            }
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
                if (mb.isActiveAndEnabled && Messages.Has(mb, "OnAnimatorIK")) Messages.Call(mb, "OnAnimatorIK", 0);
        }
    }
}

namespace UnityEngine.Animations
{
    /// <summary>Stand-in: the game only imports this namespace.</summary>
    public static class AnimationsNamespace { }
}
