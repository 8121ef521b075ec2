// Stand-in for Unity's Animator, legacy Animation, ParticleSystem and navigation (NavMeshAgent, NavMesh): parameters and play state are kept, nothing is animated or rendered, the agent walks straight lines on one flat plane.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
    }

    /// <summary>
    /// Keeps parameters; the current state is what the host set with Play (0 by default).
    /// </summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
        readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
        int m_state;

        public static int StringToHash(string name)
        {
            // FNV-1a: stable for the same string in every run
            uint h = 2166136261;
            foreach (char c in name) { h ^= c; h *= 16777619; }
            return (int)h;
        }

        public void SetFloat(int id, float value) { m_floats[id] = value; }
        public float GetFloat(int id) { float v; return m_floats.TryGetValue(id, out v) ? v : 0f; }
        public void SetBool(int id, bool value) { m_bools[id] = value; }
        public void SetTrigger(int id) { m_bools[id] = true; }
        public void Play(int stateNameHash) { m_state = stateNameHash; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { shortNameHash = m_state };
        }
    }

    public class AnimationClip : Object { }

    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationClip> m_clips = new Dictionary<string, AnimationClip>();
        readonly HashSet<string> m_playing = new HashSet<string>();

        public void AddClip(AnimationClip clip, string newName) { m_clips[newName] = clip; }
        public AnimationClip GetClip(string name) { AnimationClip c; return m_clips.TryGetValue(name, out c) ? c : null; }

        /// <summary>
        /// Plays a clip added under that name, stopping the others; false for an unknown name.
        /// </summary>
        public bool Play(string animation)
        {
            if (!m_clips.ContainsKey(animation)) return false;
            m_playing.Clear();
            m_playing.Add(animation);
            return true;
        }

        public bool IsPlaying(string name) { return m_playing.Contains(name); }
        public void Stop(string name) { m_playing.Remove(name); }
    }

    /// <summary>
    /// Alive while played and within its duration (Unity's default of 5 s).
    /// </summary>
    public class ParticleSystem : Component
    {
        [SerializeField] Color m_StartColor = Color.white;
        [SerializeField] float m_Duration = 5f;
        bool m_playing;
        float m_startTime;

        public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }

        ParticleSystem[] _Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public void Play(bool withChildren = true)
        {
            foreach (var ps in _Systems(withChildren)) { ps.m_playing = true; ps.m_startTime = Time.time; }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var ps in _Systems(withChildren)) ps.m_playing = false;
        }

        public bool IsAlive(bool withChildren = true)
        {
            foreach (var ps in _Systems(withChildren))
                if (ps.m_playing && Time.time - ps.m_startTime < ps.m_Duration) return true;
            return false;
        }
    }

    /// <summary>
    /// Each frame nextPosition moves straight toward destination at up to speed; the transform
    /// follows only when updatePosition is set.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        [SerializeField] float m_Speed = 3.5f;
        [SerializeField] float m_Acceleration = 8f;
        [SerializeField] float m_AngularSpeed = 120f;
        [SerializeField] bool m_UpdatePosition = true;
        [SerializeField] bool m_UpdateRotation = true;
        bool m_placed;
        Vector3 m_next, m_dest, m_velocity;

        public float speed { get { return m_Speed; } set { m_Speed = value; } }
        public float acceleration { get { return m_Acceleration; } set { m_Acceleration = value; } }
        public float angularSpeed { get { return m_AngularSpeed; } set { m_AngularSpeed = value; } }
        public bool updatePosition { get { return m_UpdatePosition; } set { m_UpdatePosition = value; } }
        public bool updateRotation { get { return m_UpdateRotation; } set { m_UpdateRotation = value; } }
        public Vector3 velocity { get { return m_velocity; } }
        public Vector3 nextPosition { get { _Place(); return m_next; } set { _Place(); m_next = value; } }
        public Vector3 destination { get { _Place(); return m_dest; } set { _Place(); m_dest = value; } }

        void _Place()
        {
            if (m_placed) return;
            m_placed = true;
            m_next = m_dest = transform.position;
        }

        internal void Step(float dt)
        {
            if (dt <= 0f) return;
            _Place();
            var np = Vector3.MoveTowards(m_next, m_dest, m_Speed * dt);
            m_velocity = (np - m_next) / dt;
            m_next = np;
            if (m_UpdatePosition) transform.position = np;
            var flat = new Vector3(m_velocity.x, 0f, m_velocity.z);
            if (m_UpdateRotation && flat != Vector3.zero) transform.rotation = Quaternion.LookRotation(flat);
        }
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
    }

    /// <summary>
    /// The world is one flat walkable plane.
    /// </summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }
}
