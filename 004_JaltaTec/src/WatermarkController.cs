/*
 * Periodically flashes a watermark for trial users. A coroutine waits 10 s, fades the image in
 * over 1.5 s, waits another 10 s, then fades it out and disables it, repeating while the trial
 * flag holds. The flag is read at Start and refreshed on the UserInfo set and update events, which
 * restart the coroutine if it had stopped.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class WatermarkController : MonoBehaviour
{
    private Image _watermarkImage;
    /// <summary>
    /// Holds the running coroutine, or null when none runs; checking it keeps a second loop from
    /// starting.
    /// </summary>
    private IEnumerator _animateWatermark;
    private readonly YieldInstruction _toggleTime = new WaitForSeconds(10f);
    private bool _shouldShowWatermark;

    private void Start()
    {
        _watermarkImage = GetComponent<Image>();
        bool isTrial = UserInfo.Instance?.Trial ?? false;
        if (isTrial)
        {
            _shouldShowWatermark = true;
            if (_animateWatermark == null)
            {
                StartCoroutine(_animateWatermark = AnimateWatermark());
            }
        }

        UserInfo.E_Set += OnUserInfoSet;
        UserInfo.E_Updated += OnUserInfoSet;
    }

    private void OnDestroy()
    {
        UserInfo.E_Set -= OnUserInfoSet;
        UserInfo.E_Updated -= OnUserInfoSet;
    }

    private void OnUserInfoSet()
    {
        _shouldShowWatermark = UserInfo.Instance?.Trial ?? false;
        if (_shouldShowWatermark && _animateWatermark == null)
        {
            StartCoroutine(_animateWatermark = AnimateWatermark());
        }
    }

    private IEnumerator AnimateWatermark()
    {
        while (_shouldShowWatermark)
        {
            yield return _toggleTime;
            // Rechecks after the wait, so a trial that ended in the meantime does not show the
            // image again.
            if (!_shouldShowWatermark)
            {
                break;
            }

            _watermarkImage.enabled = true;
            _watermarkImage.DOFade(1f, 1.5f);

            yield return _toggleTime;

            _watermarkImage.DOFade(0f, 1.5f).OnComplete(() =>
            {
                _watermarkImage.enabled = false;
            });
        }
        // Clearing the handle lets a later OnUserInfoSet start a new loop.
        _animateWatermark = null;
    }
}
