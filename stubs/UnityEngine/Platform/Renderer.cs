// Stand-in for UnityEngine.Renderer / SpriteRenderer / LineRenderer and SpriteMaskInteraction: what is drawn and in which order, kept as data (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SpriteMaskInteraction { None = 0, VisibleInsideMask = 1, VisibleOutsideMask = 2 }

    public class Renderer : Component
    {
        Material m_Material;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }

        // Each renderer starts with its own default material, as the engine gives it one.
        public Material material
        {
            get => m_Material ??= new Material(GetType().Name + " Default");
            set => m_Material = value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public SpriteMaskInteraction maskInteraction { get; set; }
    }

    public class LineRenderer : Renderer
    {
        // A new line has two points at the origin.
        readonly List<Vector3> m_Positions = new List<Vector3> { Vector3.zero, Vector3.zero };

        public int positionCount
        {
            get => m_Positions.Count;
            set
            {
                while (m_Positions.Count < value) m_Positions.Add(Vector3.zero);
                if (m_Positions.Count > value) m_Positions.RemoveRange(value, m_Positions.Count - value);
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            // An index outside the line is ignored.
            if (index >= 0 && index < m_Positions.Count) m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index) => index >= 0 && index < m_Positions.Count ? m_Positions[index] : Vector3.zero;
    }
}
