/*
 * On Awake, writes "v" plus the build version into a child Text and sizes an optional child Image
 * behind it.
 */
using UnityEngine.UI;

using UnityEngine;

public class VersionLabel : MonoBehaviour
{
    private Text label;
    private Image labelBackground;    

    void Awake()
    {
        SetupVersionLabel();
    }
    
    void SetupVersionLabel()
    {
        label = GetComponentInChildren<Text>();

        label.text = "v" + BuildInfo.Version;

        SetLabelBackground();
    }

    void SetLabelBackground()
    {
        Image bg = GetComponentInChildren<Image>();

        if(bg.IsNull())
        {
            return;
        }

        float paddingBothSides = 1f;
        float extraPaddingWidth = 5;
        // Half the label's preferred width plus 5, so a 40-unit label gives a 25-unit background.
        float padding = (label.preferredWidth / 2f * paddingBothSides) + extraPaddingWidth;

        bg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, padding);
    }
}
