/*
 * Fades the screen with a ring drawn by a material whose _RadiusMin and _RadiusMax floats are
 * tweened with DOTween. Awake builds four paused tweens that are never auto-killed. FadeIn and
 * FadeOut each restart their own pair and pause the other pair. OnPostRender, which Unity calls on
 * a camera's scripts, draws a full-screen quad with the material while m_isFading is set. That
 * flag is cleared only when a fade-out completes, so after a fade-in the quad keeps being drawn.
 */
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

public class RadialFader : MonoBehaviour, IFader
{
    [SerializeField]
    private float m_ringWidth = 0.3f;
    [SerializeField]
    private float m_fadeTime = 1.0f;
    [SerializeField]
    private float m_fadeOutDelay = 0.2f;
    [SerializeField]
    private float m_maxRadius = 2.0f;

    [SerializeField]
    private UnityEvent m_onFadedOut;
    [SerializeField]
    private UnityEvent m_onFadedIn;

    [SerializeField]
    private Material m_radialMaterial;

    private float m_lerp = 0.0f;

    private Tweener m_fadeIn_radiusMax;
    private Tweener m_fadeIn_radiusMin;
    private Tweener m_fadeOut_radiusMax;
    private Tweener m_fadeOut_radiusMin;

    private bool m_isFading = false;

    /// <summary>
    /// Sets/Gets the event that will be invoked when the fader has faded in.
    /// </summary>
    public UnityEvent OnFadedIn
    {
        set
        {
            m_onFadedIn = value;
        }

        get
        {
            return m_onFadedIn;
        }
    }

    /// <summary>
    /// Sets/Gets the event that will be invoked when the fader has faded out.
    /// </summary>
    public UnityEvent OnFadedOut
    {
        set
        {
            m_onFadedOut = value;
        }

        get
        {
            return m_onFadedOut;
        }
    }

    private void Awake()
    {
        // Works on a copy, so writing the radii does not change the shared material asset.
        m_radialMaterial = new Material(m_radialMaterial);
        m_radialMaterial.SetFloat("_RadiusMax", 0.0f);
        m_radialMaterial.SetFloat("_RadiusMin", 0.0f);

        // The ring width is used as a delay in seconds. With 0.3 and a fade time of 1, the inner
        // radius moves from 0 to 1 s and the outer from 0.3 to 1.3 s, so OnFadedIn fires at 1.3 s.
        m_fadeIn_radiusMax = m_radialMaterial.DOFloat(0.0f, "_RadiusMax", m_fadeTime).SetAutoKill(false).SetEase(Ease.OutCubic).Pause()
            .SetDelay(m_ringWidth).OnComplete(() => m_onFadedIn.Invoke());
        m_fadeIn_radiusMin = m_radialMaterial.DOFloat(-0.1f, "_RadiusMin", m_fadeTime).SetAutoKill(false).SetEase(Ease.OutCubic).Pause();

        // With the default values, the outer radius grows from 0.2 to 1.2 s and the inner from 0.5
        // to 1.5 s. OnFadedOut and the end of drawing follow the outer tween, at 1.2 s.
        m_fadeOut_radiusMax = m_radialMaterial.DOFloat(m_maxRadius, "_RadiusMax", m_fadeTime).SetDelay(m_fadeOutDelay).SetAutoKill(false).SetEase(Ease.InCubic).Pause()
            .OnComplete(() => { m_onFadedOut.Invoke(); m_isFading = false; });
        m_fadeOut_radiusMin = m_radialMaterial.DOFloat(m_maxRadius, "_RadiusMin", m_fadeTime).SetDelay(m_fadeOutDelay + m_ringWidth).SetAutoKill(false).SetEase(Ease.InCubic).Pause();
    }

    /// <summary>
    /// Makes this fader fade in.
    /// </summary>
    public void FadeIn()
    {
        m_isFading = true;

        // Starts from a fully open ring so the frames drawn before the delayed tweens move show
        // the start state.
        m_radialMaterial.SetFloat("_RadiusMin", m_maxRadius);
        m_radialMaterial.SetFloat("_RadiusMax", m_maxRadius);

        // Pausing the opposite pair stops both pairs from writing the same shader floats at once.
        m_fadeOut_radiusMax.Pause();
        m_fadeOut_radiusMin.Pause();

        m_fadeIn_radiusMax.Restart();
        m_fadeIn_radiusMin.Restart();
    }

    /// <summary>
    /// Makes this fader fade out.
    /// </summary>
    public void FadeOut()
    {
        m_isFading = true;

        m_radialMaterial.SetFloat("_RadiusMin", -0.1f);
        m_radialMaterial.SetFloat("_RadiusMax", 0.0f);

        m_fadeIn_radiusMax.Pause();
        m_fadeIn_radiusMin.Pause();

        m_fadeOut_radiusMax.Restart();
        m_fadeOut_radiusMin.Restart();
    }

    private void OnPostRender()
    {
        if (m_isFading)
        {
            m_radialMaterial.SetPass(0);

            GL.PushMatrix();
            GL.LoadOrtho();
            GL.Begin(GL.QUADS);

            GL.TexCoord2(0f, 1f);
            // Corners reach slightly past the 0 to 1 orthographic range so the quad covers the
            // screen edges.
            GL.Vertex3(-0.01f, 1.01f, 1.0f);
            GL.TexCoord2(1f, 1f);
            GL.Vertex3(1.01f, 1.01f, 1.0f);
            GL.TexCoord2(1f, 0f);
            GL.Vertex3(1.01f, -0.01f, 1.0f);
            GL.TexCoord2(0f, 0f);
            GL.Vertex3(-0.01f, -0.01f, 1.0f);

            GL.End();
            GL.PopMatrix();
        }
    }
}
