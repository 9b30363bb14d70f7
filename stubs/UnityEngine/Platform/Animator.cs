// Stand-in for UnityEngine.Animator and AnimatorStateInfo: the current state is kept as data (no clips are played).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<int, string> m_States = new Dictionary<int, string>();

        public float speed { get; set; } = 1f;
        public bool keepAnimatorStateOnDisable { get; set; }

        // layer -1 means the base layer.
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => m_States[layer < 0 ? 0 : layer] = stateName;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo(m_States.TryGetValue(layerIndex, out var s) ? s : null);
    }

    public struct AnimatorStateInfo
    {
        readonly string m_Name;

        internal AnimatorStateInfo(string name) { m_Name = name; }

        // Matches the state's name, with or without its layer prefix ("Base Layer.Name").
        public bool IsName(string name) =>
            m_Name != null && name != null && (name == m_Name || name == "Base Layer." + m_Name || m_Name == "Base Layer." + name);
    }
}
