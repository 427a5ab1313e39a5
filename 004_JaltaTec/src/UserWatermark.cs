/*
 * Keeps a UI Image showing the current custom watermark sprite. Start applies any watermark
 * already loaded and subscribes to the downloader's update event, and each update swaps the sprite
 * and shows or hides the Image.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserWatermark : MonoBehaviour {

    private Image _watermarkImage;

    public bool HasWatermark { get; private set; }

	public void Start()
    {
        _watermarkImage = GetComponent<Image>();

        if (CustomContentManager.Watermark != null)
        {
            UpdateSprite();
        }

        GlobalCustomContentDownloader.E_OnWatermarkUpdated += UpdateSprite;
    }

    private void OnDestroy()
    {
        // The event is reached through its type, so without this unsubscribe it would keep calling
        // into this destroyed component.
        GlobalCustomContentDownloader.E_OnWatermarkUpdated -= UpdateSprite;
    }

    public void ShowWatermark(bool show)
    {
        if (_watermarkImage != null)
        {
            _watermarkImage.enabled = show;
        }
    }

    private void UpdateSprite()
    {
        Sprite _newSprite = CustomContentManager.Watermark;

        if (_newSprite != null)
        {       
            _watermarkImage.sprite = _newSprite;

            HasWatermark = true;
            ShowWatermark(true);
        }
        else
        {
            _watermarkImage.sprite = null;

            HasWatermark = false;
            ShowWatermark(false);
        }
    }
}
