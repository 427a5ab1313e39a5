/*
 * Pools ViewableObject instances placed under three holder transforms, with one queue per kind,
 * and hands them out by ViewableType. InitializeInstance collects every child, including inactive
 * ones, into the gallery, project and pano queues. GetViewable dequeues from the matching queue
 * and activates the object it returns. Once that queue is empty, it falls back to
 * ViewableObject.CreateFromPrefab. Nothing in this class puts objects back after initialization.
 */
using System;
using System.Collections.Generic;
using JaltaTec.Pano;
using UnityEngine;

public class ViewablesBank : MonoSingleton<ViewablesBank>
{

    [SerializeField]
    private Transform _galleryViewablesHolder;

    [SerializeField]
    private Transform _panoViewablesHolder;
    
    [SerializeField]
    private Transform _projectViewablesHolder;
 
    private readonly Queue<ViewableObject> _preloadedGalleryViews     = new Queue<ViewableObject>();
    private readonly Queue<ViewableObject> _preloadedPanoViews        = new Queue<ViewableObject>();
    private readonly Queue<ViewableObject> _preloadedProjectViews     = new Queue<ViewableObject>();

    protected override void InitializeInstance()
    {
        base.InitializeInstance();

        // Passing true includes inactive children, so pooled objects can sit disabled until they
        // are requested.
        var views = _galleryViewablesHolder.GetComponentsInChildren<ViewableObject>(true);
        foreach (var view in views)
        {
            _preloadedGalleryViews.Enqueue(view);
        }

        var projectViews = _projectViewablesHolder.GetComponentsInChildren<ViewableObject>(true);
        foreach (var view in projectViews)
        {
            _preloadedProjectViews.Enqueue(view);
        }

        var panoViews = _panoViewablesHolder.GetComponentsInChildren<ViewableObject>(true);
        foreach (var view in panoViews)
        {
            _preloadedPanoViews.Enqueue(view);
        }
    }
    
    public ViewableObject GetViewable(ViewableType viewableType)
    {
        ViewableObject viewableObject = null;

        switch (viewableType)
        {
            case ViewableType.Gallery:
            // Default draws from the gallery pool.
            case ViewableType.Default:
                if (_preloadedGalleryViews.Count > 0)
                {
                    viewableObject = _preloadedGalleryViews.Dequeue();
                }
                break;
            case ViewableType.Pano:
                if (_preloadedPanoViews.Count > 0)
                {
                    viewableObject = _preloadedPanoViews.Dequeue();
                }
                break;
            case ViewableType.Project:
                if (_preloadedProjectViews.Count > 0)
                {
                    viewableObject = _preloadedProjectViews.Dequeue();
                }
                break;
            // Any other enum value throws instead of falling back to a prefab.
            default:
                throw new ArgumentOutOfRangeException(nameof(viewableType), viewableType, null);
        }

        // A prefab-created object skips the SetActive call below, unlike a pooled one.
        if (viewableObject == null)
        {
            return ViewableObject.CreateFromPrefab(viewableType);
        }
        
        // Pooled objects may be stored inactive, so they are switched on before being handed out.
        viewableObject.gameObject.SetActive(true);
        return viewableObject;
    }
}
