// Stand-in for the Unity engine (UnityEngine): cameras, sound sources, particle systems and
// animations, kept as state only (nothing is drawn or heard).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }

    public class Camera : Behaviour
    {
        public DepthTextureMode depthTextureMode;

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main => Engine.sceneObjects
            .Where(g => !g.destroyed && g.tag == "MainCamera" && g.activeInHierarchy)
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Play only sets a flag, so isPlaying stays true until Stop, unlike Unity, where a
        /// non-looping source stops playing once its clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    /// <summary>A non-looping system stops playing once its duration has passed.</summary>
    public class ParticleSystem : Component
    {
        public float duration = 1f;
        public bool loop;
        public bool enableEmission = true;
        bool playing;
        float startedAt;

        public bool isPlaying => playing && (loop || Time.time - startedAt < duration);
        /// <summary>
        /// withChildren is ignored in this stub, unlike Unity, which by default also plays child
        /// particle systems.
        /// </summary>
        public void Play(bool withChildren = true)
        {
            if (!isPlaying) startedAt = Time.time;
            playing = true;
        }
        public void Stop(bool withChildren = true) => playing = false;
        /// <summary>
        /// Clear does nothing in this stub, unlike Unity, which removes the system's live
        /// particles.
        /// </summary>
        public void Clear(bool withChildren = true) { }
    }

    public class AnimationState
    {
        public string name;
        public float time, speed = 1f, length;
        internal bool playing;
    }

    /// <summary>Named states whose time advances by speed while playing, wrapping at their length.</summary>
    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name] => states.TryGetValue(name, out var s) ? s : null;
        public void AddClip(string name, float length) => states[name] = new AnimationState { name = name, length = length };
        public bool isPlaying => states.Values.Any(s => s.playing);
        public bool IsPlaying(string name) => this[name]?.playing == true;

        public bool Play(string name)
        {
            if (!states.ContainsKey(name)) return false;
            foreach (var s in states.Values) s.playing = s.name == name;
            return true;
        }
        public void Stop() { foreach (var s in states.Values) { s.playing = false; s.time = 0f; } }

        internal override void CopyFrom(Component source)
        {
            foreach (var s in ((Animation)source).states.Values) AddClip(s.name, s.length);
        }

        void Update()
        {
            foreach (var s in states.Values.Where(s => s.playing))
            {
                s.time += s.speed * Time.deltaTime;
                if (s.length > 0f) { s.time %= s.length; if (s.time < 0f) s.time += s.length; }
            }
        }
    }
}
