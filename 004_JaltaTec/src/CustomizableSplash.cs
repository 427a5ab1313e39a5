/*
 * Shows a downloaded custom splash image on this Image when one exists, and otherwise the sprite
 * it started with. Start applies it and subscribes to splash updates; OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class CustomizableSplash : MonoBehaviour {

    Image _customizationTarget;
    Sprite _defaultSprite;
	// Use this for initialization
	void Start () {
        _customizationTarget = GetComponent<Image>();
        _defaultSprite = _customizationTarget.sprite;
        if(CustomContentManager.SplashScreen != null)
        {
            UpdateSprite();
        }

        GlobalCustomContentDownloader.E_OnSplashUpdated += UpdateSprite;
    }

    void OnDestroy()
    {
        GlobalCustomContentDownloader.E_OnSplashUpdated -= UpdateSprite;
    }

    private void UpdateSprite()
    {
        var customSprite = CustomContentManager.SplashScreen;
        // A null or destroyed custom sprite tests false, so the image falls back to the default
        // sprite.
        _customizationTarget.sprite = (customSprite) ? customSprite : _defaultSprite;
    }
	
}
