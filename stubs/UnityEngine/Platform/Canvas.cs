// Stand-in for UnityEngine.Canvas / CanvasGroup and RenderMode: canvas settings and group alpha/interaction kept as data (no layout or drawing).
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0 }

    public class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();

        // Raised before canvases are brought up to date (here: by ForceUpdateCanvases).
        public static event WillRenderCanvases willRenderCanvases;

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Camera worldCamera { get; set; }

        public static void ForceUpdateCanvases() => willRenderCanvases?.Invoke();
    }

    public class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;

        public float alpha { get => m_Alpha; set => m_Alpha = System.Math.Clamp(value, 0f, 1f); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
