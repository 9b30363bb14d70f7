/*
 * Keeps a TrueShadow in step with TMP text: when the text changes, the child sub-mesh objects are
 * destroyed and a flag is set, and just before canvases render, the shadow is copied to the TMP
 * sub-meshes once.
 */
using LeTai.TrueShadow;
using TMPro;
using UnityEngine;

public class TrueShadowTMPro : MonoBehaviour
{
    public TrueShadow TrueShadow;
    public TextMeshProUGUI Text;

    string PreviousText;

    bool NeedUpdateTMPSubmeshesShadow;

    void Start()
    {
        // Subscribed here and removed in OnDestroy, so the static event keeps no handler for a
        // destroyed object.
        Canvas.willRenderCanvases += OnWillRenderCanvases;
    }

    void OnDestroy()
    {
        Canvas.willRenderCanvases -= OnWillRenderCanvases;
    }

    void Update()
    {
        if (PreviousText != Text.text)
        {
            foreach (var shadow in GetComponentsInChildren<TMP_SubMeshUI>())
                Destroy(shadow.gameObject);

            PreviousText = Text.text;

            NeedUpdateTMPSubmeshesShadow = true;
        }
    }

    void OnWillRenderCanvases()
    {
        if (NeedUpdateTMPSubmeshesShadow)
        {
            NeedUpdateTMPSubmeshesShadow = false;
            TrueShadow.CopyToTMPSubMeshes();
        }
    }
}
