/*
 * Fades the screen to and from black by drawing a full-screen quad with immediate-mode GL in
 * OnPostRender, which Unity calls only for scripts on a camera. FadeIn raises the quad's alpha
 * from 0 to 1 and FadeOut lowers it from 1 to 0, each over 0.8 s. A coroutine stored in
 * _fadeCoroutine updates the alpha at the end of every frame. Starting any fade while another runs
 * first jumps the running one to its end through FastFinishFade. FadeIn callbacks accumulate in
 * E_OnFadedIn and run once when the fade-in completes.
 */
using System;
using System.Collections;
using UnityEngine;

public class ScreenFader : MonoBehaviour
{
    private YieldInstruction m_fadeInstruction = new WaitForEndOfFrame();

    public Material m_fadeMaterial;

    private bool m_isFading;
    private bool _isFadingIn;
    private bool _isFadingOut;
    private bool m_isFadedIn;

    private Action E_OnFadedIn;
    private Action E_OnFadedOut;

    private IEnumerator _fadeCoroutine;

    private void Start()
    {
        // FadeIn and FadeOut need Start to have run, because the material is only created here,
        // replacing any material assigned in the inspector.
        m_fadeMaterial = new Material(Shader.Find("Oculus/Unlit Transparent Color"));
    }

    private void FastFinishFade()
    {
        // Pending callbacks still fire here, so a caller's FadeIn callback runs even when its fade
        // is cut short.
        StopCoroutine(_fadeCoroutine);

        if (_isFadingIn)
        {
            m_fadeMaterial.color = Color.black;
            E_OnFadedIn.InvokeAndClear(ref E_OnFadedIn);
        }
        else if (_isFadingOut)
        {
            m_fadeMaterial.color = Color.black;
            E_OnFadedOut.InvokeAndClear(ref E_OnFadedOut);
        }
        
        m_isFading = false;
        _isFadingIn = false;
        _isFadingOut = false;
    }

    public void FadeIn(Action onFadedIn = null)
    {
        if (m_isFading)
        {
            FastFinishFade();
        }

        E_OnFadedIn += onFadedIn;
        
        _fadeCoroutine = FadeIn_Coroutine();
        
        StartCoroutine(_fadeCoroutine);
    }

    public void FadeOut()
    {
        if (m_isFading)
        {
            FastFinishFade();
        }

        E_OnFadedOut += E_OnFadedOut;

        _fadeCoroutine = FadeOut_Coroutine();
        
        StartCoroutine(_fadeCoroutine);
    }

    private void OnPostRender()
    {
        // m_isFadedIn keeps the opaque quad drawn after a fade-in completes; FadeOut clears it.
        if(m_isFading || m_isFadedIn)
        {
            m_fadeMaterial.SetPass(0);
            GL.PushMatrix();
            GL.LoadOrtho();
            GL.Color(m_fadeMaterial.color);
            GL.Begin(GL.QUADS);
            GL.Vertex3(0f, 0f, -12f);
            GL.Vertex3(0f, 1f, -12f);
            GL.Vertex3(1f, 1f, -12f);
            GL.Vertex3(1f, 0f, -12f);
            GL.End();
            GL.PopMatrix();
        }
    }

    private IEnumerator FadeIn_Coroutine()
    {
        m_isFading = true;
        _isFadingIn = true;

        float fadeDuration = 0.8f;
        float elapsedTime = 0f;
        Color newColor = Color.black;
        newColor.a = 0f;
        m_fadeMaterial.color = newColor;

        while(elapsedTime < fadeDuration)
        {
            yield return m_fadeInstruction;

            elapsedTime += Time.deltaTime;

            // Example: with a 16 ms frame the first step gives alpha 0.016 / 0.8 = 0.02, and the
            // clamp pins the last step at 1 when elapsed time overshoots 0.8 s.
            newColor.a = Mathf.Clamp01(elapsedTime / fadeDuration);
            m_fadeMaterial.color = newColor;
        }

        // The quad keeps drawing after this flag clears, so the finished black overlay stays
        // shown until a fade-out starts.
        m_isFadedIn = true;
        m_isFading = false;

        try
        {
            // Exceptions thrown by callbacks are caught and discarded.
            E_OnFadedIn.InvokeAndClear(ref E_OnFadedIn);
        }
        catch (Exception e) { }
    }

    private IEnumerator FadeOut_Coroutine()
    {
        m_isFading = true;
        m_isFadedIn = false;
        _isFadingOut = true;

        float fadeDuration = 0.8f;
        float elapsedTime = 0f;
        Color newColor = Color.black;
        newColor.a = 1f;
        m_fadeMaterial.color = newColor;

        while(elapsedTime < fadeDuration)
        {
            yield return m_fadeInstruction;

            elapsedTime += Time.deltaTime;

            newColor.a = 1 - Mathf.Clamp01(elapsedTime / fadeDuration);
            m_fadeMaterial.color = newColor;
        }

        m_isFading = false;

        try
        {
            E_OnFadedOut.InvokeAndClear(ref E_OnFadedOut);
        }
        catch (Exception e) { }
    }
}
