// Stand-in for UnityEngine.Renderer / SpriteRenderer / LineRenderer and SpriteMaskInteraction: what is drawn and in which order, kept as data (nothing is drawn).
namespace UnityEngine
{
    public enum SpriteMaskInteraction { None = 0, VisibleInsideMask = 1, VisibleOutsideMask = 2 }

    public class Renderer : Component
    {
        Material m_Material;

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
        // Nothing reads the points back here: they are not kept.
        public void SetPosition(int index, Vector3 position) { }
    }
}
