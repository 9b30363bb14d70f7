// Stand-in for MyBox's MyColor helpers: the SetAlpha extension the scripts call.
using UnityEngine;

namespace MyBox
{
    public static class MyColor
    {
        /// <summary>Sets the alpha of the renderer's colour, keeping its RGB.</summary>
        public static void SetAlpha(this SpriteRenderer renderer, float alpha)
        {
            Color color = renderer.color;
            color.a = alpha;
            renderer.color = color;
        }
    }
}
