/*
 * Moves an element sideways next to this object's Text based on the text's preferred width. Both
 * methods share one stored starting position.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextUtil : MonoBehaviour
{
    private Text     text;
    private Vector2? initialPosition;

    /// <summary>
    /// Example: preferredWidth 200, scale 1 and offset 10 move the element 100 + 100 + 10 = 210
    /// left. The stored start comes from the first element passed to either method.
    /// </summary>
    public void SetElementAtLeftSide(RectTransform element, float offset, float scale = 1)
    {
        text = GetComponent<Text>();
        
        if (!initialPosition.HasValue)
            initialPosition = element.anchoredPosition;

        float correctedOffset = text.preferredWidth * 0.5f * 1f / scale;

        element.anchoredPosition = initialPosition.Value - new Vector2(text.preferredWidth * 0.5f + correctedOffset + offset, 0);
    }

    public void SetElementAtRightSide(RectTransform element, float offset, float scale = 1f)
    {
        text = GetComponent<Text>();
        
        if (!initialPosition.HasValue)
            initialPosition = element.anchoredPosition;

        float correctedOffset = text.preferredWidth * 0.5f * 1f / scale;

        element.anchoredPosition = initialPosition.Value + new Vector2(text.preferredWidth * 0.5f + correctedOffset + offset, 0);
    }
}
