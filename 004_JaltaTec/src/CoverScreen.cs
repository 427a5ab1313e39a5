/*
 * Turns the attached Image solid black while keeping its alpha. This happens on Awake when
 * shouldSetColorOnAwake is set, or whenever SetColor is called; without an Image, Awake logs an
 * error and skips coloring.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoverScreen : MonoBehaviour
{
    private Image coverScreenImage;
    [SerializeField]
    private bool shouldSetColorOnAwake = true;

	void Awake()
	{
        coverScreenImage = GetComponent<Image>();
        if (coverScreenImage == null)
        {
            Debug.LogError("{0} has no {1} component attached".Form(typeof(CoverScreen), typeof(Image)), gameObject);
            return;
        }

        if (shouldSetColorOnAwake)
            SetColor();
    }

    public void SetColor()
    {
		// Only RGB changes, so a half-transparent image stays at alpha 0.5.
		Color solidCoverColor = Color.black;
        solidCoverColor.a = coverScreenImage.color.a;
        coverScreenImage.color = solidCoverColor;
    }
}
