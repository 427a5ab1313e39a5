/*
 * Clickable marker for one Warp on a floorplan image. InitializeForWarp stores the warp and the
 * plan image, places the marker from the warp's longitude and latitude, and wires both the fill
 * progressor and the button to UseWarp. It also fits the name label. Hovering enlarges the central
 * point and fades the label in, and exiting reverses both. UseWarp raises E_Used with the warp,
 * pulses the point and locks the progressor for 1.5 seconds. DestroyWarp shrinks the marker and
 * then destroys it, and m_isDestroying blocks hover handling and repeat calls while that happens.
 */
using System;
using System.Collections;
using DG.Tweening;
using JaltaTec;
using JaltaTec.Pano;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FloorPlanWarp : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	public event Action<Warp> E_Used;

	public string Name
	{
		get
		{
			return m_warp.Name;
		}
	}

	public void InitializeForWarp(Warp warp, Image planImage)
	{
		m_warp = warp;
		m_floorPlanImage = planImage;
		Sprite spotSprite = CustomContentManager.FloorplanSpot;
		if (!ObjectExtensions.IsNull(spotSprite))
		{
			m_floorplanWarpImage.sprite = spotSprite;
		}
		// SetupTransform reads m_warp and m_floorPlanImage, so both must be assigned before this
		// runs.
		SetupTransform();
		SetupPointFillProgressor();
		SetupLabel();
		SetupButton();
	}

	public void DestroyWarp()
	{
		if (m_isDestroying)
		{
			return;
		}
		m_isDestroying = true;
		// The object is destroyed only when the 0.4 second shrink finishes, and the flag above
		// turns any later calls into no-ops.
		base.transform.DOScale(Vector3.zero, 0.4f).OnComplete(delegate
		{
			UnityEngine.Object.Destroy(base.gameObject);
		});
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (m_isDestroying || !m_button.IsInteractable())
		{
			return;
		}
		// Moving to last sibling draws this marker and its label above the other markers on the
		// plan.
		m_tform.SetAsLastSibling();
		m_centralPoint.DOScale(m_pointHighlightScale, 0.5f);
		m_labelCanvasGroup.DOFade(1f, 0.5f);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (m_isDestroying)
		{
			return;
		}
		m_centralPoint.DOScale(m_pointDefaultScale, 0.5f);
		m_labelCanvasGroup.DOFade(0f, 0.5f);
	}

	public void UseWarp()
	{
		// Disables the progressor and resets the hover visuals, then re-enables the progressor
		// after m_pointProgressorLockPeriod.
		Coroutiner.RunCoroutine(PointProgressorShortLock());
		Sequence sequence = DOTween.Sequence();
		sequence.Append(m_centralPoint.DOScale(m_pointHighlightScale * 1.2f, 0.2f));
		sequence.Append(m_centralPoint.DOScale(m_pointHighlightScale, 0.2f));
		E_Used.InvokeIfNotNull(m_warp);
	}

	private IEnumerator PointProgressorShortLock()
	{
		m_pointFillProgressor.SetActive(false, true);
		OnPointerExit(null);
		yield return m_pointProgressorLockPeriod;
		// The marker may have been destroyed during the wait, and this check covers that case.
		if (m_pointFillProgressor != null)
		{
			m_pointFillProgressor.SetActive(true, false);
		}
	}

	private void SetupPointFillProgressor()
	{
		m_pointFillProgressor.SetActive(true, false);
		// A completed fill uses the warp in the same way a button click does.
		m_pointFillProgressor.E_OnProgressFilled += UseWarp;
	}

	private void SetupTransform()
	{
		m_tform = base.transform as RectTransform;
		m_tform.localScale = Vector3.one;
		m_tform.localPosition = new Vector3(m_tform.localPosition.x, m_tform.localPosition.y, -0.1f);
		m_tform.localRotation = Quaternion.identity;
		// Maps longitude -180..180 and latitude -90..90 to anchors 0..1. For example, longitude 0
		// gives 0.5 and latitude 45 gives 135/180 = 0.75.
		float anchorX = Mathf.Clamp(m_warp.Longitude + 180f, 0f, 360f) / 360f;
		float anchorY = Mathf.Clamp(m_warp.Latitude + 90f, 0f, 180f) / 180f;
		float textureAspect = (float)m_floorPlanImage.mainTexture.width / (float)m_floorPlanImage.mainTexture.height;
		float rectAspect = m_floorPlanImage.rectTransform.rect.width / m_floorPlanImage.rectTransform.rect.height;
		float aspectRatio = textureAspect / rectAspect;
		// Matches the letterboxing of an aspect-preserving image. If the texture is wider than the
		// rect, Y is squeezed toward the centre: with a 2:1 texture in a 1:1 rect, aspectRatio is
		// 2 and anchorY 0.75 becomes 0.25/2+0.5 = 0.625. Otherwise X is squeezed, so with
		// aspectRatio 0.5, anchorX 1 becomes 0.75.
		if (aspectRatio > 1f)
		{
			anchorY = (anchorY - 0.5f) / aspectRatio + 0.5f;
		}
		else
		{
			anchorX = (anchorX - 0.5f) * aspectRatio + 0.5f;
		}
		m_tform.anchorMin = new Vector2(anchorX, anchorY);
		// Equal min and max anchors pin the marker to a single point on the plan.
		m_tform.anchorMax = m_tform.anchorMin;
	}

	private void SetupLabel()
	{
		string label = m_warp.Name;
		if (string.IsNullOrEmpty(label))
		{
			m_nameLabel.transform.parent.gameObject.SetActive(false);
			return;
		}
		m_nameLabel.transform.parent.gameObject.SetActive(true);
		m_nameLabel.text = label;
		// Each pass drops five characters and appends "...", for a net loss of two. For example,
		// "Living Room" becomes "Living...". A label shorter than six characters that still
		// doesn't fit throws.
		while (m_nameLabel.preferredWidth > m_nameLabel.rectTransform.rect.width)
		{
			if (label.Length < 6)
			{
				throw new Exception(string.Format("Invalid {0} label length", GetType()));
			}
			label = label.Remove(label.Length - 5, 5);
			label = label.Insert(label.Length, "...");
			m_nameLabel.text = label;
		}
		// The background is 6 wider than the text, clamped to the label rect width plus 6.
		float width = string.IsNullOrEmpty(m_nameLabel.text) ? 0f : (m_nameLabel.preferredWidth * 1f + 6f);
		width = Mathf.Clamp(width, 0f, m_nameLabel.rectTransform.rect.width + 6f);
		m_labelBackground.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
	}

	private void SetupButton()
	{
		m_button = GetComponent<Button>();
		m_button.onClick.AddListener(UseWarp);
	}

	[SerializeField]
	private ImageFillProgressor m_pointFillProgressor;

	[SerializeField]
	private RectTransform m_centralPoint;

	[Space]
	[SerializeField]
	private CanvasGroup m_labelCanvasGroup;

	[Space]
	[SerializeField]
	private Vector3 m_pointDefaultScale;

	[SerializeField]
	private Vector3 m_pointHighlightScale;

	[Space]
	[SerializeField]
	private Text m_nameLabel;

	[SerializeField]
	private Image m_labelBackground;

	[SerializeField]
	private Image m_floorplanWarpImage;

	private Warp m_warp;

	private bool m_isDestroying;

	private RectTransform m_tform;

	private Button m_button;

	private Image m_floorPlanImage;

	private WaitForSeconds m_pointProgressorLockPeriod = new WaitForSeconds(1.5f);
}
