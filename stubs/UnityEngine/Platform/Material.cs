// Stand-in for UnityEngine.Material: named shader properties kept as data (no rendering).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, int> m_Ints = new Dictionary<string, int>();
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();

        internal Material(string name) { this.name = name; }

        /// <summary>
        /// Copies the name and stored values only; Unity's copy also takes the source's shader.
        /// </summary>
        public Material(Material source)
        {
            name = source.name;
            foreach (var p in source.m_Floats) m_Floats[p.Key] = p.Value;
            foreach (var p in source.m_Ints) m_Ints[p.Key] = p.Value;
            foreach (var p in source.m_Colors) m_Colors[p.Key] = p.Value;
            foreach (var p in source.m_Vectors) m_Vectors[p.Key] = p.Value;
        }

        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public void SetInt(string name, int value) => m_Ints[name] = value;
        public void SetColor(string name, Color value) => m_Colors[name] = value;
        public void SetVector(string name, Vector4 value) => m_Vectors[name] = value;
    }
}
