/*
 * Builds and drives the scene object for one transparent spot. Configure copies offsets for
 * depthmap spots, flags whether the polygon crosses the 180° meridian, computes the center, builds
 * a double-sided mesh collider from the polygon under the SpotColliders object found by
 * Initialize, then sets the label and position. Pointer enter and exit toggle the label highlight,
 * report the pointed spot to TransparentSpotManager and, for the presenter, raise hover events on
 * the network. UseTransparentSpot handles a click by opening the hyperlink or selecting the
 * destination pano, throttled by a click time shared with every other spot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CurvedUI;
using JaltaTec;
using JaltaTec.Pano;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class TransparentSpotView : SceneElementView<TransparentSpot, TransparentSpotView>
{
    public bool Debug;
    [SerializeField] public UnityEngine.UI.Text Label;
    [SerializeField] public Transform LabelObject;
    [SerializeField] public Image labelBackground;
    /// <summary>
    /// Cartesian positions of the polygon points, filled when the collider is built; GetLowestPoint
    /// reads it.
    /// </summary>
    public List<Vector3> world_points = new List<Vector3>();

    public bool IsDepthmapSpot;

    private ImageFillProgressor imageFillProgressor;

    [SerializeField]
    public Transform TransparentSpotColliders;
    
    private Transform collider;

    /// <summary>
    /// Set by Configure when the spot has neither label nor destination id; the non-debug collider
    /// is then created disabled.
    /// </summary>
    public bool shouldDisableCollision;
    

    public event Action<TransparentSpot> E_OnSpotClicked;
    
    
    public float OffsetX;
    public float OffsetY;
    public float OffsetZ;

    public float TransitionTime;
    public float BlendTime;

    public string TweeningType;



    /// <summary>
    /// Depends on the text SetLabel wrote, so a depthmap spot, whose label is cleared, is never
    /// active.
    /// </summary>
    bool IsTransparentSpotLabelActive => !Label.text.IsNullOrEmpty();

    public TransparentSpot TransparentSpot
    {
        get { return sceneElement; }
        set { sceneElement = value; }
    }
    
    public bool IsOver;
    public bool Focused;

    public override void Initialize()
    {
        base.Initialize();

        // Looked up by name in the scene; the generated colliders are parented under it, so it
        // must exist before Configure runs.
        TransparentSpotColliders = GameObject.Find("SpotColliders").transform;
    }

    public void Configure(TransparentSpot transparentSpot, Action<TransparentSpot> e_onSpotClicked)
    {
        if (transparentSpot.IsDepthmapSpot)
        {
            IsDepthmapSpot = true;
            // Any exception while copying is swallowed and Configure continues with the offsets
            // unchanged.
            try
            {
                DepthmapTransparentSpot dtSpot = transparentSpot as DepthmapTransparentSpot;
                OffsetX = dtSpot.OffsetX;
                OffsetY = dtSpot.OffsetY;
                OffsetZ = dtSpot.OffsetZ;
                BlendTime = dtSpot.BlendTime;
                TransitionTime = dtSpot.TransitionTime;
            }
            catch (System.Exception) {}
            
        }
        
        TransparentSpot = transparentSpot;
        E_OnSpotClicked = e_onSpotClicked;
        
        animationController.SetAsInitialized();
        // Must precede CalculateCenter, which reads the Crosses180Deg flag this sets.
        CheckCrossing180();
        if (TransparentSpot.Label.IsNullOrEmpty() && TransparentSpot.DestinationId.IsNullOrEmpty())
        {
            shouldDisableCollision = true;
        }
        
        // Called explicitly so the center reflects the flag just set, even if Longitude was read
        // and cached earlier.
        TransparentSpot.CalculateCenter();

        // Debug mode builds a collider mesh with a MeshRenderer so it is visible; otherwise the
        // mesh has no renderer and may be disabled.
        if (Debug)
        {
            DrawDebugSpotBounds();
        }
        else
        {
            DrawSpotBounds();
        }

        SetLabel();
        SetTransform();
    }

    public void SetLabel()
    {
        if (IsDepthmapSpot)
        {
            Label.text = "";
            return;
        }
        string text = TransparentSpot.Label;
        Label.text = text;
        
        
        // Hides the label's parent object when there is no text.
        Label.transform.parent.gameObject.SetActive(!text.IsNullOrEmpty());
        if (text.IsNullOrEmpty()) return;

        // Trims the label until its rendered width fits the text box: each pass drops five
        // characters and appends an ellipsis, so the string shrinks by two per pass, e.g. a
        // 20-character label becomes 18 characters ending in "..." after one pass.
        while (Label.preferredWidth > Label.rectTransform.rect.width)
        {
            if (text.Length < 3)
            {
                throw new System.Exception($"Invalid {typeof(WarpViewObject)} label length");
            }

            text = text.Remove(text.Length - 5, 5);
            text = text.Insert(text.Length, "...");
            Label.text = text;
        }

        animator.SetTrigger("Normal");
        // Background width is half the preferred text width plus 6, clamped to the label box width
        // plus 6; e.g. a preferred width of 200 in a 150-wide box gives 106.
        var LabelBackgroundWidth = string.IsNullOrEmpty(Label.text) ? 0 : (Label.preferredWidth * 0.5f + 6);
        LabelBackgroundWidth = Mathf.Clamp(LabelBackgroundWidth, 0, (Label.rectTransform.rect.width + 6));
        labelBackground.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, LabelBackgroundWidth);
    }

    public void UseTransparentSpot()
    {
        // double click prevention
        float time = Time.time;
        // The timestamp lives on TransparentSpotManager, so a click on any spot within 3 seconds
        // of the last accepted one is ignored; e.g. after a click at 10.0 s, one at 12.5 s is
        // dropped and one at 13.0 s is accepted.
        if (time - TransparentSpotManager.lastTransparentSpotClick < 3) 
        {
            return;
        }
        TransparentSpotManager.lastTransparentSpotClick = time;
        // A hyperlink takes priority; the destination is only used when no hyperlink is set.
        if (!TransparentSpot.Hyperlink.IsNullOrEmpty())
        {
            Application.OpenURL(TransparentSpot.Hyperlink);
        }
        else if(TransparentSpot.DestinationType == WarpDestinationType.Pano || TransparentSpot.DestinationType == WarpDestinationType.Crossroad)
        {
            if (TransparentSpot.DestinationPano != null)
            {
                // When the selected gallery updates while in view, the destination is replaced by
                // a fresh copy from the gallery library, if one is found for the same id.
                if (ContentManager.Instance.SelectedGallery != null && 
                            ContentManager.Instance.SelectedGallery.GalleryUpdatedWhenInView)
                {
                    var fresh = ContentManager.Instance.GetFreshPanoramicContentFromGalleryLibrary(TransparentSpot.DestinationPano?.Id);
                    if (fresh != null)
                    {
                        TransparentSpot.DestinationPano = fresh;
                    }
                }
                if (IsDepthmapSpot)
                {
                    DepthmapTransparentSpot dtSpot = TransparentSpot as DepthmapTransparentSpot;
                }

                // A public spot's landing angle, when present, is set as an override on the
                // destination pano before it is selected.
                if (TransparentSpot.IsPublicSpot)
                {
                    TransparentPublicSpot tSpot = TransparentSpot as TransparentPublicSpot;
                    if (tSpot != null && tSpot.LandingAngle != null &&  TransparentSpot.DestinationPano != null)
                    {
                        TransparentSpot.DestinationPano.SetLandingAngleOverride((float)tSpot.LandingAngle);
                    }
                }
                ContentManager.Instance.SelectPano(TransparentSpot.DestinationPano);
            }
        }
    }

    public override void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
    {
        OnPointerEnter();
    }

    public void OnPointerEnter()
    {
        // Only the presenter raises the hover-in event, carrying the spot type and id.
        if (Networking.SessionControllerBase.IsPresenter())
        {
            var data = new ExitGames.Client.Photon.Hashtable
            {
                { NetClient.DataKeys.SpotType, (int) NetClient.SpotType.TransparentSpotView },
                { NetClient.DataKeys.Id, TransparentSpot.Id }
            };

            NetClient.RaiseEvent(NetClient.Event.SpotHoverIn, data);
        }
        Focused = true;
        ShowLabel(true);
        IsOver = true;
        // The manager is told which spot is pointed; OnPointerExit reports null.
        TransparentSpotManager.TransparentSpotPointedChange(this);
    }

    public override void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
       OnPointerExit();
    }

    public void OnPointerExit()
    {
        if (Networking.SessionControllerBase.IsPresenter())
        {
            var data = new ExitGames.Client.Photon.Hashtable
            {
                { NetClient.DataKeys.SpotType, (int) NetClient.SpotType.TransparentSpotView },
                { NetClient.DataKeys.Id, TransparentSpot.Id }
            };

            NetClient.RaiseEvent(NetClient.Event.SpotHoverOut, data);
        }

        Focused = false;
        ShowLabel(false);
        IsOver = false;
        TransparentSpotManager.TransparentSpotPointedChange(null);
    }

    public Vector3 Position
    {
        get
        {
            return Vector3Extensions.CylindricalToCartesian(CylindricalCoordinates);
        }
    }

    protected override void SetTransform()
    {
        // Scale is half the initial scale times the element's scale factor; the view then turns to
        // face its parent's position.
        tForm.localScale = initialScale * sceneElement.GetScaleFactor() / 2;
        tForm.localPosition = GetLabelCoords();
        tForm.LookAt(tForm.parent);
    }

    private Vector3 GetLabelCoords()
    {
        var position = Position;
       
        return new Vector3(Position.x, Position.y, Position.z);
    }

    public void UpdateState()
    {
        // Activate also checks the label text, so both branches depend on whether SetLabel left
        // any text.
        if (IsTransparentSpotLabelActive)
            Activate();
        else Deactivate();
    }

    public void Activate()
    {
        LabelObject.gameObject.SetActive(!Label.text.IsNullOrEmpty());
    }

    public void Deactivate()
    {
        LabelObject.gameObject.SetActive(false);
    }

    public override void Disable()
    {
        base.Disable();

        Deactivate();

        // The collider lives under SpotColliders, not under this view, so it is destroyed
        // explicitly.
        if (collider != null) Destroy(collider.gameObject);
    }

    private void OnDisabled()
    {
        e_onDisabled.InvokeIfNotNull(this);
    }

    public void ShowLabel(bool show)
    {
        // Depthmap spots never animate their label; others only when the label has text.
        if (IsDepthmapSpot) return;
        if (IsTransparentSpotLabelActive)
        {
            if (show)
                animator.SetTrigger("Highlighted");
            else
                animator.SetTrigger("Normal");
        }
    }

    public override void Clear()
    {
        base.Clear();

        TransparentSpot = null;
        E_OnSpotClicked = null;
    }
    
    protected Vector3 CylindricalCoordinates
    {
        get
        {
            // The label anchor sits at the spot's center longitude and the lowest latitude among
            // its points, at the spot's radius.
            return new Vector3(TransparentSpot.Longitude, GetLowestLat(), TransparentSpot.Radius);
        }
    }
    
     /// <summary>
     /// Same build as DrawSpotBounds, but adds a MeshRenderer so the collider mesh is visible and
     /// ignores shouldDisableCollision.
     /// </summary>
     private void DrawDebugSpotBounds()
    {
        try
        {
            List<Vector3> consPolygon = new List<Vector3>();
            for (int i = 0; i < TransparentSpot.Points.Count; i++) 
            {
                
                Vector3 p = Vector3Extensions.CylindricalToCartesian(new Vector3(
                    TransparentSpot.Points[i].Longitude, TransparentSpot.Points[i].Latitude, TransparentSpot.Radius));
                world_points.Add(p);
                consPolygon.Add(new Vector3(p.x, p.y, p.z - 0.5f));
                               
            }
            
            var polygonCollider = new GameObject("collider_" + gameObject.name);
            var meshFilter = polygonCollider.AddComponent<MeshFilter>();
            meshFilter.mesh = new Mesh();
       
            
            
            List<Vector3> vertices = new List<Vector3>();
            vertices.AddRange(world_points);
            meshFilter.mesh.vertices = vertices.ToArray();
 

            List<int> indices = Triangulator.TriangulatePolygon(world_points);

            // If triangulation yields no triangles, the last point is dropped and triangulation
            // retried once with the remaining points.
            if (indices.Count == 0) 
            {
                
                world_points.RemoveAt(world_points.Count - 1);
                vertices.Clear();
                vertices.AddRange(world_points);
                meshFilter.mesh.vertices = vertices.ToArray();
                indices = Triangulator.TriangulatePolygon(world_points);
            }

            
            // To obtain a front facing and back facing mesh, we need to add 
            // the indices to the mesh for both sides. 
            List<int> indicesForFrontFaceAndBackFaceMesh = new List<int>(); 
            indicesForFrontFaceAndBackFaceMesh.AddRange(indices);
            // Reversing the whole index list reverses each triangle's winding, e.g. [0,1,2]
            // becomes [2,1,0], giving the opposite-facing copy.
            indicesForFrontFaceAndBackFaceMesh.AddRange(indices.ToArray().Reverse());

            meshFilter.mesh.triangles = indicesForFrontFaceAndBackFaceMesh.ToArray();        
                
            polygonCollider.gameObject.AddComponent<MeshCollider>();
            polygonCollider.gameObject.AddComponent<MeshRenderer>();
            polygonCollider.AddComponent<TransparentSpotCollider>().spot = this;
            polygonCollider.transform.parent = TransparentSpotColliders;
            this.collider = polygonCollider.transform;
        }
        catch (Exception)
        {
        }
    }
    
    /// <summary>
    /// Smallest y among the built world points; needs at least one point, or the first index
    /// throws.
    /// </summary>
    public float GetLowestPoint()
    {
        float min = world_points[0].y;
        for (int i = 1; i < world_points.Count; i++)
        {
            if (world_points[i].y < min) min = world_points[i].y;
        }

        return min;
    }
    
    public float GetLowestLat()
    {
        // Smallest latitude among the spot's points; the first point must exist.
        float min = TransparentSpot.Points[0].Latitude;
        for (int i = 1; i < world_points.Count; i++)
        {
            if (TransparentSpot.Points[i].Latitude < min) min = TransparentSpot.Points[i].Latitude;
        }

        return min;
    }     
    
    private void DrawSpotBounds()
    {
        // Exceptions anywhere in the build are swallowed; collider then stays unset, which
        // EnableDebugMode treats as nothing to toggle.
        try
        {

            // Starts from a fresh list, so rebuilding replaces any earlier points.
            world_points = new List<Vector3>();
            for (int i = 0; i < TransparentSpot.Points.Count; i++) 
            {
                
                Vector3 p = Vector3Extensions.CylindricalToCartesian(new Vector3(
                    TransparentSpot.Points[i].Longitude, TransparentSpot.Points[i].Latitude, TransparentSpot.Radius));

                world_points.Add(p);
                                
                
            }
            
            var polygonCollider = new GameObject("collider_" + gameObject.name);
            var meshFilter = polygonCollider.AddComponent<MeshFilter>();
            meshFilter.mesh = new Mesh();
            meshFilter.mesh.vertices = world_points.ToArray();
            
            List<int> indices = Triangulator.TriangulatePolygon(world_points);
            
            if (indices.Count == 0) 
            {
                world_points.RemoveAt(world_points.Count - 1);
                meshFilter.mesh.vertices = world_points.ToArray();
                indices = Triangulator.TriangulatePolygon(world_points);
                
            }

            
            // To obtain a front facing and back facing mesh, we need to add 
            // the indices to the mesh for both sides. 
            List<int> indicesForFrontFaceAndBackFaceMesh = new List<int>(); 
            indicesForFrontFaceAndBackFaceMesh.AddRange(indices);
            indicesForFrontFaceAndBackFaceMesh.AddRange(indices.ToArray().Reverse());

            meshFilter.mesh.triangles = indicesForFrontFaceAndBackFaceMesh.ToArray();        
                
            // The collider is created even when collision is to be disabled, so the collider
            // object still exists; it is just turned off.
            MeshCollider col = polygonCollider.gameObject.AddComponent<MeshCollider>();
            polygonCollider.AddComponent<TransparentSpotCollider>().spot = this;  
            polygonCollider.transform.parent = TransparentSpotColliders;
            this.collider = polygonCollider.transform;
            if (shouldDisableCollision) col.enabled = false;
        }
        catch (Exception)
        {
        }
    }

   public void EnableDebugMode (bool enable) {
        // No-op when the mode is unchanged or no collider exists; otherwise removes or adds the
        // MeshRenderer that makes the collider visible.
        if (Debug == enable || collider == null)
            return;

        if (Debug && !enable)
        {
            var meshRenderer = collider.GetComponent<MeshRenderer>();
            if (meshRenderer != null)
                Destroy(meshRenderer);
        }
        else
            collider.AddComponentIfMissing<MeshRenderer>();

        Debug = enable;        
    }

   /// <summary>
   /// A polygon counts as crossing 180° when it has at least one point west of -90° and one east of
   /// 90°; e.g. longitudes 170 and -170 qualify, while -100 and -80 alone do not.
   /// </summary>
   public bool CheckPolygonCrossing180(List<TransparentSpotPoint> polygon)
   {
       bool crossLeft = false;
       bool crossRight = false;
       for (int i = 0; i < polygon.Count; i++)
       {
           var p = polygon[i];
           
           if (p.Longitude < -90)
               crossLeft = true;

           if (p.Longitude > 90)
               crossRight = true;
       }
       return crossLeft && crossRight;
   }

  void CheckCrossing180()
   {
       TransparentSpot.Crosses180Deg = CheckPolygonCrossing180(TransparentSpot.Points);
   }


}
