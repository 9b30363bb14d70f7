// Stand-in for LeTai.TrueShadow's TrueShadow (a uGUI shadow effect): a component with nothing to draw.
using UnityEngine.EventSystems;

namespace LeTai.TrueShadow
{
    public class TrueShadow : UIBehaviour
    {
        /// <summary>Shadows of TextMesh Pro sub-meshes are a drawing matter; nothing to copy in the stand-in.</summary>
        public void CopyToTMPSubMeshes()
        {
        }
    }
}
