using UnityEngine;

/// <summary>
/// Insets this RectTransform to Screen.safeArea on all four sides. One pixel-to-unit ratio from the
/// parent width is used for both axes.
/// </summary>
public class SafeAreaCanvas : MonoBehaviour
{
    Rect lastSafeArea = new Rect(0, 0, 0, 0);
    public RectTransform parentRectTransform;
    
	public void ApplySafeArea()
	{
		var safeArea = Screen.safeArea;

		// This assumes the parent spans the full screen width with uniform scaling. For example, a
		// 720-unit parent on a 1440 px screen gives a ratio of 0.5.
		var pWidth = parentRectTransform.rect.width / Screen.width;
		
		// Correct the min X
		var rt_MinX = safeArea.xMin * pWidth;

		// Correct the max x
		var rt_MaxX = -(Screen.width - safeArea.xMax) * pWidth;

		// Correct the min Y
		var rt_MinY = -(safeArea.yMin) * pWidth;

		// Correct the max Y
		var rt_MaxY = ((Screen.height - safeArea.yMax) * pWidth);

		var rectTransform = GetComponent<RectTransform>();
		// The names are swapped: rt_MaxY holds the top inset and rt_MinY the negative bottom
		// inset. In pixel space, y grows upward from the bottom edge.
		rectTransform.offsetMin = new Vector2(rt_MinX, -rt_MinY);
		rectTransform.offsetMax = new Vector2(rt_MaxX, -rt_MaxY);
		
		lastSafeArea = Screen.safeArea;
	}
}
