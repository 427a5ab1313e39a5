/*
 * Passes pointer hover on this child element to the ImageSpotView on its parent. It sets
 * IsOverImage on enter and on exit, and also hands the exit event to the view.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class ImageSpotClickHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private Animator _animatorController;

    private ImageSpotView _imageSpotView;

    void Awake() {
        // The parent must carry an ImageSpotView, because both pointer handlers use it without a
        // check.
        _imageSpotView = transform.parent.GetComponent<ImageSpotView>();
    }

    public void OnPointerClick() {
    }

    public void OnPointerEnter(PointerEventData eventData) {
        _imageSpotView.IsOverImage = true;
    }

    public void OnPointerExit(PointerEventData eventData) {
        _imageSpotView.IsOverImage = false;
        _imageSpotView.OnPointerExit(eventData);
    }
}
