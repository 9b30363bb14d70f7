// Stand-in for UnityEngine.Animator and AnimatorStateInfo: the current state and parameters are kept as data (no clips are played).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<int, (string name, float time)> m_States = new Dictionary<int, (string, float)>();
        readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();

        public float speed { get; set; } = 1f;
        public bool keepAnimatorStateOnDisable { get; set; }

        // layer -1 means the base layer; a normalizedTime of -Infinity keeps the state's time (0 for a new state).
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int key = layer < 0 ? 0 : layer;
            float time = float.IsNegativeInfinity(normalizedTime)
                ? (m_States.TryGetValue(key, out var old) && old.name == stateName ? old.time : 0f)
                : normalizedTime;
            m_States[key] = (stateName, time);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            m_States.TryGetValue(layerIndex, out var s) ? new AnimatorStateInfo(s.name, s.time) : new AnimatorStateInfo(null, 0f);

        public void SetBool(string name, bool value) => m_Parameters[name] = value;
        public void SetFloat(string name, float value) => m_Parameters[name] = value;
        public void SetInteger(string name, int value) => m_Parameters[name] = value;
        public void SetTrigger(string name) => m_Parameters[name] = true;
        public void ResetTrigger(string name) => m_Parameters[name] = false;
    }

    public struct AnimatorStateInfo
    {
        readonly string m_Name;

        internal AnimatorStateInfo(string name, float normalizedTime)
        {
            m_Name = name;
            this.normalizedTime = normalizedTime;
        }

        public float normalizedTime { get; }

        // Matches the state's name, with or without its layer prefix ("Base Layer.Name").
        public bool IsName(string name) =>
            m_Name != null && name != null && (name == m_Name || name == "Base Layer." + m_Name || m_Name == "Base Layer." + name);
    }
}
