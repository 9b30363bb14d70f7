// Stand-in for UnityEngine.Rendering (engine and SRP core): SortingGroup, CompareFunction and the volume profile with its components, as plain data; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum CompareFunction
    {
        Disabled = 0,
        NotEqual = 6,
    }

    /// <summary>Sorts a renderer hierarchy as one unit; only its sorting values are kept.</summary>
    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
    }

    /// <summary>A post-processing override held by a VolumeProfile.</summary>
    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    /// <summary>The list of VolumeComponents of a volume (a caller fills components).</summary>
    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>The component of exactly type T, if the profile holds one.</summary>
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
            {
                if (c != null && c.GetType() == typeof(T))
                {
                    component = (T)c;
                    return true;
                }
            }
            component = null;
            return false;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    /// <summary>The URP bloom override; only its active flag (from VolumeComponent) is used.</summary>
    public sealed class Bloom : VolumeComponent
    {
    }

    /// <summary>A URP 2D light; its values are kept, nothing is lit.</summary>
    public sealed class Light2D : MonoBehaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public float pointLightInnerRadius { get; set; } = 0f;
        public float pointLightOuterRadius { get; set; } = 1f;
    }
}
