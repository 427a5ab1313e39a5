/*
 * Shows a MiniMap image, with one FloorPlanWarp marker per warp, on a panel placed in front of the
 * head. SetPlan swaps plans: it unloads the old texture and markers and raises E_OnFloorplanSet
 * with whether a plan now exists. It then loads the new image and spawns markers, or closes the
 * panel when given null. Open and Close can be reached through the toggle button, the back button
 * and FloorplanButtonController. They fade and scale the panel, set
 * BackButtonController.OpenedFloorplan, log analytics and, for a presenter, raise network hover
 * events. Marker use is forwarded through E_WarpSelected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using CurvedUI;
using DG.Tweening;
using ExitGames.Client.Photon;
using Networking;
using JaltaTec;
using JaltaTec.Pano;
using UnityEngine;
using UnityEngine.UI;

public class FloorPlanViewer : MonoSingleton<FloorPlanViewer>
{
	public event Action<Warp> E_WarpSelected;

	public static bool IsShowingFloorplan
	{
		get
		{
			// False whenever no instance exists.
			return SingletonBasis<FloorPlanViewer>.HasInstance && MonoSingleton<FloorPlanViewer>.Instance.m_isOpen;
		}
	}

	public bool HasFloorplan
	{
		get
		{
			return _currentMiniMap != null;
		}
	}

	public event Action<bool> E_OnFloorplanSet;

	protected override void InitializeInstance()
	{
		m_planCanvasGroup = m_planImage.GetComponent<CanvasGroup>();
		m_toggleButton.onClick.AddListener(Toggle);
		BackButtonController.CloseFloorplanAction += BackButtonAction;
		FloorplanButtonController.ToggleFloorplanAction += Toggle;
	}

	private void BackButtonAction()
	{
		if (IsShowingFloorplan)
		{
			Close();
		}
	}

	private void Update()
	{
	}

	public void Toggle()
	{
		if (m_isOpen)
		{
			Close();
		}
		else
		{
			Open();
		}
	}

	public void Open()
	{
		// Open does nothing without a loaded plan or when the panel is already open.
		if (!(_currentMiniMap == null) && !m_isOpen)
		{
			m_FloorplanCanvas.enabled = true;
			m_isOpen = true;
            BackButtonController.OpenedFloorplan = true;
			// The panel is positioned before it is shown, so it appears in front of the current
			// view.
			UpdatePosition();
			m_planImage.gameObject.SetActive(true);
			m_planCanvasGroup.DOFade(1f, 0.5f);
			m_planImage.transform.DOScale(Vector3.one, 0.5f);
			m_hudController.HideHUD();
			KafkaAPI.LogEvent(new KafkaEvents.FloorplanToggle(true, MonoSingleton<ContentManager>.Instance.SelectedPanoramic.Id, MonoSingleton<ContentManager>.Instance.SelectedGallery?.Id, _currentMiniMap?.Id));
			if (SessionControllerBase.IsPresenter())
			{
				Hashtable hashtable = new Hashtable();
				hashtable.Add("SpotType", 4);
				hashtable.Add("Id", "floorplan");
				NetClient.RaiseEvent(NetClient.Event.SpotHoverIn, hashtable);
			}
		}
	}

	public void Close()
	{
		if (m_isOpen)
		{
			m_isOpen = false;
            BackButtonController.OpenedFloorplan = false;
			// The canvas is disabled only after the fade ends, so the fade-out stays visible.
			// Reopening grows the panel back from 0.8 to full scale.
			m_planCanvasGroup.DOFade(0f, 0.5f).OnComplete(delegate
			{
				m_planImage.gameObject.SetActive(false);
				m_FloorplanCanvas.enabled = false;
			});
			m_planImage.transform.DOScale(Vector3.one * 0.8f, 0.5f);
			KafkaAPI.LogEvent(new KafkaEvents.FloorplanToggle(false, MonoSingleton<ContentManager>.Instance.SelectedPanoramic.Id, MonoSingleton<ContentManager>.Instance.SelectedGallery?.Id, _currentMiniMap?.Id));
			if (SessionControllerBase.IsPresenter())
			{
				Hashtable hashtable = new Hashtable();
				hashtable.Add("SpotType", 4);
				hashtable.Add("Id", "floorplan");
				NetClient.RaiseEvent(NetClient.Event.SpotHoverOut, hashtable);
			}
		}
	}

	public void SetPlan(MiniMap miniMap)
	{
		// Passing the current plan again returns early without reloading.
		if (_currentMiniMap == miniMap)
		{
			return;
		}
		// Unloading must run while _currentMiniMap still points at the old plan, because that is
		// the plan whose texture is released.
		UnloadCurrentPlan();
		UnloadPlanWarps();
		_currentMiniMap = miniMap;
		// Listeners run before the new image loads, but HasFloorplan already reflects the new
		// plan.
		E_OnFloorplanSet.InvokeIfNotNull(_currentMiniMap != null);
		if (_currentMiniMap == null)
		{
			Close();
			return;
		}
		LoadCurrentPlan();
		LoadPlanWarps();
	}

	[Conditional("VR_CARDBOARD")]
	private void SetToggleButtonActive(bool active)
	{
	}

	private void HandleWarpUsed(Warp warp)
	{
		E_WarpSelected.InvokeIfNotNull(warp);
	}

	public bool HandleWarpUsedByName(string name)
	{
		// Matches only while open, and the first marker in list order whose lowercased name
		// appears in the input wins. For example, "go to kitchen" matches "Kitchen". The input
		// itself is not lowercased, and an empty warp name matches any input.
		if (m_isOpen && m_warps != null)
		{
			foreach (FloorPlanWarp warp in m_warps)
			{
				if (name.Contains(warp.Name.ToLower()))
				{
					KafkaAPI.LogEvent(new KafkaEvents.VoiceCommand("Floorplan warp: " + name, true));
					warp.UseWarp();
					return true;
				}
			}
		}
		return false;
	}

	private void LoadCurrentPlan()
	{
		// The picture is loaded before its Texture is read, and the sprite covers the whole
		// texture with a bottom-left pivot.
		_currentMiniMap.LoadToMemory();
		Texture2D texture = _currentMiniMap.Image.Texture;
		m_planImage.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), Vector2.zero);
		m_planImage.preserveAspect = true;
	}

	private void UnloadCurrentPlan()
	{
		if (_currentMiniMap != null)
		{
			m_planImage.sprite = null;
			_currentMiniMap.UnloadFromMemory();
		}
	}

	private void LoadPlanWarps()
	{
		// A plan without a warp list gets no markers.
		if (_currentMiniMap.Warps == null)
		{
			return;
		}
		foreach (Warp warp in _currentMiniMap.Warps)
		{
			FloorPlanWarp component = UnityEngine.Object.Instantiate(m_floorPlanWarpPrefab, m_planImage.transform).GetComponent<FloorPlanWarp>();
			component.InitializeForWarp(warp, m_planImage);
			component.E_Used += HandleWarpUsed;
			m_warps.Add(component);
		}
	}

	private void UnloadPlanWarps()
	{
		for (int i = 0; i < m_warps.Count; i++)
		{
			m_warps[i].DestroyWarp();
		}
		// The list is emptied immediately while the removed markers are still shrinking.
		m_warps.Clear();
	}

	private void UpdatePosition()
	{
		// Uses the horizontal view direction. With the default offset of 1, the panel sits 0.98
		// units ahead at head height, and its forward axis points away from the head. Looking
		// straight up or down leaves a zero vector.
		Vector3 offset = m_headTransform.forward;
		offset.y = 0f;
		offset.Normalize();
		offset *= m_gvrPositionOffset - 0.02f;
		base.transform.position = m_headTransform.position + offset;
		base.transform.rotation = Quaternion.LookRotation(offset, Vector3.up);
	}

	[SerializeField]
	private HUDController m_hudController;

	[SerializeField]
	private Transform m_headTransform;

	[SerializeField]
	private Image m_planImage;

	[SerializeField]
	private Canvas m_FloorplanCanvas;

	[SerializeField]
	private BoxCollider m_FloorplanCollider;

	[SerializeField]
	private PointerGraphicRaycaster m_Raycaster;

	[SerializeField]
	private Button m_toggleButton;

	private RectTransform m_toggleButtonTransform;

	[Space]
	[SerializeField]
	private float m_nonVRPositionOffset = 1f;

	[SerializeField]
	private float m_syvitixPositionOffset = 1f;

	[SerializeField]
	private float m_gvrPositionOffset = 1f;

	[Space]
	[SerializeField]
	private GameObject m_floorPlanWarpPrefab;

	private MiniMap _currentMiniMap;

	private List<FloorPlanWarp> m_warps = new List<FloorPlanWarp>(10);

	private bool m_isOpen;

	private CanvasGroup m_planCanvasGroup;
}
