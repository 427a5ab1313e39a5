using UnityEngine;
using UnityEngine.UI;
using NavigationMode = UnityEngine.UI.Navigation.Mode;

namespace JaltaTec.UI
{
    /// <summary>
    /// Keeps a Slider and a ScrollRect on the same object in sync along one axis.
    /// </summary>
    public class SliderScrollRectController : MonoBehaviour
    {
        public NavigationMode Navigation = NavigationMode.Horizontal;

        public Slider Slider;

        /// <summary>
        /// Whether or not is the scroll rect content box bigger then the element itself.
        /// </summary>
        private bool isScrollViewBiggerThenScrollRect
        {
            // 10 units of slack: content no more than 10 units taller than the view counts as not
            // scrollable. Width is used in Horizontal mode, height otherwise.
            get
            {
                if (Navigation == NavigationMode.Horizontal)
                {
                    return scrollRect.content.rect.width - scrollRectTransform.rect.width > 10;
                }
                return scrollRect.content.rect.height - scrollRectTransform.rect.height > 10;
            }
        }

        private ScrollRect scrollRect;
        private RectTransform scrollRectTransform;

        private void Awake()
        {
            scrollRect = GetComponent<ScrollRect>();
            scrollRectTransform = GetComponent<RectTransform>();

            if (Navigation == NavigationMode.Horizontal)
            {
                scrollRect.onValueChanged.AddListener((position) => UpdateSlider(position.x));
            }
            else
            {
                scrollRect.onValueChanged.AddListener((position) => UpdateSlider(position.y));
            }

            // Slider changes only write back to the slider, not to the scroll rect;
            // SetScrollRectPosition must be wired separately.
            Slider.onValueChanged.AddListener((position) => UpdateSlider(position));

            UpdateSlider();
        }

        /// <summary>
        /// Handles the slider view when scroll rect position changes.
        /// </summary>
        private void UpdateSlider(float position)
        {
            if (isScrollViewBiggerThenScrollRect)
            {
                Slider.normalizedValue = position;
            }
            else
            {
                // Non-scrollable content pins the slider to the end.
                Slider.normalizedValue = 1f;
            }
        }

        /// <summary>
        /// Sets the slider value from the current scroll rect position.
        /// </summary>
        private void UpdateSlider()
        {
            if (isScrollViewBiggerThenScrollRect)
            {
                if (Navigation == NavigationMode.Horizontal)
                {
                    Slider.value = scrollRect.horizontalNormalizedPosition;
                }
                else
                {
                    Slider.value = scrollRect.verticalNormalizedPosition;
                }
            }
        }

        /// <summary>
        /// Directlt sets the position of the scrollrect.
        /// </summary>
        /// <param name="position"></param>
        public void SetScrollRectPosition(float position)
        {
            if (Navigation == NavigationMode.Horizontal)
            {
                scrollRect.horizontalNormalizedPosition = position;
            }
            else
            {
                scrollRect.verticalNormalizedPosition = position;
            }
        }

    }
}
