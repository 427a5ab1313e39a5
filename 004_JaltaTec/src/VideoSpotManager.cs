/*
 * Shows video spots by taking views from a pool built with the VideoSpotView prefab path and
 * configuring one view per VideoSpot. Each view reports its own disabling through E_OnDisabled,
 * which returns it to the pool, and RemoveSpots disables every active view. Highlight requests
 * find the active view by spot id and do nothing when the id is not found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JaltaTec.Pano;
using UnityEngine;

public class VideoSpotManager
{
    private string prefabPath = "SceneElements/VideoSpotView";

    private readonly SceneElementPool<VideoSpot, VideoSpotView> _videoSpotsPool;

    public VideoSpotManager()
    {
        _videoSpotsPool = new SceneElementPool<VideoSpot, VideoSpotView>(1, prefabPath);
    }

    private readonly List<VideoSpotView> _activeSpots = new List<VideoSpotView>();

    public void SetupSpots(List<VideoSpot> videoSpots)
    {
        try
        {
            if (videoSpots == null || videoSpots.Count < 1)
            {
                return;
            }

            _activeSpots.AddRange(_videoSpotsPool.GetElements(videoSpots.Count));
            // View i is paired with spot i by position, which lines up only when _activeSpots was
            // empty before this call, as RemoveSpots leaves it.
            for (int i = 0; i < videoSpots.Count; i++)
            {
                _activeSpots[i].Configure(videoSpots[i]);
                _activeSpots[i].E_OnDisabled += RecycleVideoSpotView;
            }
        }
        catch (Exception)
        {
        }
    }

    public void RemoveSpots()
    {
        try
        {
            foreach (var videoSpot in _activeSpots)
            {
                videoSpot.BeforeDisable();
                videoSpot.Disable();
            }

            // Cleared after the loop, because changing the list inside the foreach would throw.
            _activeSpots.Clear();
        }
        catch (Exception)
        {
        }
    }

    private void RecycleVideoSpotView(VideoSpotView videoSpot)
    {
        _videoSpotsPool.PoolElement(videoSpot);
    }

    public void HandleVideoSpotSEHighlight(bool hover, string id)
    {
        VideoSpotView videoSpot = _activeSpots.FirstOrDefault(p => p.SpotId == id);

        if (videoSpot == null)
        {
            return;
        }

        videoSpot.SEHighlight(hover);
    }
}
