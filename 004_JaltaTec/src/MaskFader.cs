/*
 * CutoutMaskUI is a UI Image rendering with a cached copy of its material whose stencil comparison
 * is NotEqual, so it draws only outside the masked area. The copy is rebuilt when the base
 * material changes and released on destruction. MaskFader holds target and starting sizes for a
 * mask RectTransform and judges faded state from its sizeDelta.
 */
using UnityEngine;
using UnityEngine.UI;

public class CutoutMaskUI : Image
{
    private Material m_CutoutMaterial;
    private Material m_CutoutSource;

    public override Material materialForRendering
    {
        get
        {
            Material source = base.materialForRendering;
            // Rebuilds the copy when none exists or the base material has changed.
            if (m_CutoutMaterial == null || m_CutoutSource != source)
            {
                ReleaseCutoutMaterial();
                m_CutoutMaterial = new Material(source);
                m_CutoutSource = source;
                m_CutoutMaterial.SetInt("_StencilComp", (int)UnityEngine.Rendering.CompareFunction.NotEqual);
            }
            return m_CutoutMaterial;
        }
    }

    protected override void OnDestroy()
    {
        ReleaseCutoutMaterial();
        base.OnDestroy();
    }

    private void ReleaseCutoutMaterial()
    {
        if (m_CutoutMaterial == null)
            return;
        // Destroy is deferred and meant for play mode; DestroyImmediate is used in edit mode.
        if (Application.isPlaying)
            Destroy(m_CutoutMaterial);
        else
            DestroyImmediate(m_CutoutMaterial);
        m_CutoutMaterial = null;
        m_CutoutSource = null;
    }
}

public class MaskFader : MonoBehaviour
{
    //mask settings
    public RectTransform Mask;
    public Image Image;
    public float visibleWindowWidth = 100;
    public float visibleWindowHeight = 100;
    public float startingWindowWidth = 300;
    public float startingWindowHeight = 200;

    //checks
    private bool duringFadeIn = false;
    private bool duringfadeOut = false;
    /// <summary>
    /// Example: width 299.6 rounds to 300, plus 1 gives 301, at least 300, so that axis counts as
    /// faded out.
    /// </summary>
    private bool isFadedOut => Mathf.Round(Mask.sizeDelta.x)+1f >= Mathf.Round(startingWindowWidth) && Mathf.Round(Mask.sizeDelta.y) + 1f >= Mathf.Round(startingWindowHeight);
    /// <summary>
    /// Example: width 100.8 rounds to 101, minus 1 gives 100, at most 100, so that axis counts as
    /// faded in.
    /// </summary>
    private bool isFadedIn => Mathf.Round(Mask.sizeDelta.x) - 1f <= Mathf.Round(visibleWindowWidth) && Mathf.Round(Mask.sizeDelta.y) - 1f <= Mathf.Round(visibleWindowHeight);

    //references
    public Canvas MainCanvas;
    public Canvas MaskCanvas;
    public CameraRotator CameraRotator;
}
