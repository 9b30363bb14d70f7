// Stand-in for UnityEngine.UI Graphic, MaskableGraphic, Image, RawImage and Text (uGUI): they keep their values; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultUI;

        private Color m_Color = Color.white;
        private Material m_Material;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The shared material a graphic uses while none is set.</summary>
        public static Material defaultGraphicMaterial => s_DefaultUI ??= new Material("Default UI Material");

        public virtual Material defaultMaterial => defaultGraphicMaterial;

        /// <summary>The material set on this graphic, else the default one; never null, as in uGUI.</summary>
        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultMaterial;
            set => m_Material = value;
        }

        public virtual Material materialForRendering => material;
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        private float m_FillAmount = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        public float alphaHitTestMinimumThreshold { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }
}
