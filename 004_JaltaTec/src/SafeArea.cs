/*
 * Shrinks this panel from the top by the larger of the top and bottom unsafe screen margins,
 * converted to canvas units, and stretches a top-bar background up by the same amount. It is
 * applied in Awake and again from Update whenever the safe area changes while the screen is in
 * portrait.
 */
using UnityEngine;
using UnityEngine.UI;

public class SafeArea : MonoBehaviour
{
    [SerializeField]
    private CanvasScaler Scaler;
    [SerializeField]
    private RectTransform TopBarBackground;

    public Rect SafeAreaRect;
    public ScreenOrientation screenOrientation;
    public float UIScale = 1;

    public RectTransform _rectTransform;

    void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        screenOrientation = Screen.orientation;
        ApplySafeArea();
    }

    /// <summary>
    /// Only refreshes the RectTransform reference and logs the last stored safe area; nothing is
    /// applied here.
    /// </summary>
    public void OnEnable()
    {
        _rectTransform = GetComponent<RectTransform>();
        Debug.Log("SafeArea: " + SafeAreaRect);
    }

    void Update()
    {
        // Only portrait triggers a re-apply, so a change seen in landscape waits until the screen
        // is portrait again.
        if (SafeAreaRect != Screen.safeArea && Screen.orientation == ScreenOrientation.Portrait)
        {
            Debug.Log("SafeArea changed: " + Screen.safeArea + " orientation: " + Screen.orientation);
            ApplySafeArea();
        }
    }
    
    public void ApplySafeArea()
    {
        SafeAreaRect = Screen.safeArea;
        screenOrientation = Screen.orientation;
        
        float refWidth = Scaler.referenceResolution.x;
        float width = Screen.width;
        float height = Screen.height;
        
        // Landscape returns after the safe area has been stored, so Update stops retrying until
        // the safe area changes again.
        if (width > height)
            return;
        
        // Example: reference width 1080 on a 540-pixel-wide screen gives a scale of 0.5.
        UIScale = width / refWidth; 
        
        float topMargin = SafeAreaRect.y;
        float bottomMargin = Screen.height - Screen.safeArea.height - Screen.safeArea.y;
        // Example: a top margin of 100 and a bottom margin of 40 at scale 0.5 give a margin of 200
        // canvas units.
        float margin = bottomMargin > topMargin ? bottomMargin / UIScale : topMargin / UIScale;
        Debug.Log("TopMargin: " + topMargin + " BottomMargin: " + bottomMargin);

        _rectTransform.offsetMax = new Vector2(_rectTransform.offsetMax.x, -margin);
        TopBarBackground.offsetMax = new Vector2(_rectTransform.offsetMax.x, margin);
    }

    /// <summary>
    /// Same layout as ApplySafeArea but with a fixed safe rectangle; it does not skip landscape and
    /// does not update screenOrientation.
    /// </summary>
    public void ApplyDebugSafeArea()
    {
        SafeAreaRect = new Rect(0, 102, Screen.width, Screen.height - 102);
        float refWidth = Scaler.referenceResolution.x;
        float width = Screen.width;

        UIScale = width / refWidth; 
        
        float topMargin = SafeAreaRect.y;
        float bottomMargin = Screen.height - Screen.safeArea.height - Screen.safeArea.y;
        float margin = bottomMargin > topMargin ? bottomMargin / UIScale : topMargin / UIScale;
        Debug.Log("TopMargin: " + topMargin + " BottomMargin: " + bottomMargin);

        _rectTransform.offsetMax = new Vector2(_rectTransform.offsetMax.x, -margin);
        TopBarBackground.offsetMax = new Vector2(_rectTransform.offsetMax.x, margin);
    }
}
