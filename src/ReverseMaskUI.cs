/*
 * Image whose stencil test is set to NotEqual, so it draws only where a mask does not.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReverseMaskUI : Image
{
    public override Material materialForRendering
    {
        get
        {
            // Changes a copy, so the shared base material is left unaltered.
            Material material = new Material(base.materialForRendering);
            material.SetInt("_StencilComp", (int)UnityEngine.Rendering.CompareFunction.NotEqual);
            return material;
        }
    }
}
