/*
 * Shows a downloaded custom logo on this Image when one exists, and otherwise the sprite it
 * started with. Start applies it and subscribes to logo updates; OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class CustomizableLogo : MonoBehaviour {

    Image _customizationTarget;
    Sprite _defaultSprite;
	// Use this for initialization
	void Start () {
        _customizationTarget = GetComponent<Image>();
        _defaultSprite = _customizationTarget.sprite;
        if(CustomContentManager.Logo != null)
        {
            UpdateSprite();
        }

        GlobalCustomContentDownloader.E_OnLogoUpdated += UpdateSprite;
    }

    void OnDestroy()
    {
        GlobalCustomContentDownloader.E_OnLogoUpdated -= UpdateSprite;
    }

    private void UpdateSprite()
    {
        var customSprite = CustomContentManager.Logo;
        // A null or destroyed custom sprite tests false, so the image falls back to the default
        // sprite.
        _customizationTarget.sprite = (customSprite) ? customSprite : _defaultSprite;
    }
	
}
