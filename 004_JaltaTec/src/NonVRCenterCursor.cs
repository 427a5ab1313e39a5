/*
 * Holds the settings and state for a centre-screen cursor that fades by scaling its transform
 * between the hide, show and press scales.
 */
using UnityEngine;
using UnityEngine.UI;

public class NonVRCenterCursor : MonoBehaviour
{
    public float FadingSpeed = 10;

    public SpriteRenderer circleRenderer;

    public float ShowCursorScale = .0004f;
    public float HideCursorScale;
    public float PressCursorScale = .0002f;

    private bool prevHit = false;
    /// <summary>
    /// Scales are compared after multiplying by 10000 and truncating, so scales within the same
    /// 0.0001 step, such as 0.00041 and 0.00047, count as equal.
    /// </summary>
    private bool FadedIn { get { return (int)(transform.localScale.x * 10000) >= (int)(ShowCursorScale * 10000); } }
    private bool FadedOut { get { return (int)(transform.localScale.x * 10000) <= (int)(HideCursorScale * 10000); } }
    private bool duringFadeIn;
    private bool duringFadeOut;
    private bool isPressed;

    [SerializeField] private LayerMask _raycastLayers = 0;

    private bool prevWasOverObject;
    private Ray PointerRay;
}
