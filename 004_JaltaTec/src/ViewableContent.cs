/*
 * Base for content shown as an in-scene ViewableObject. AssignViewObject creates the prefab for
 * the ViewableType and forwards its selection and removal events to this object's Selected and
 * RemovalRequested events. It also adds curved-UI components to the prefab. Thumbnails load or
 * swap asynchronously through RequestProcessor, and the view object is reconfigured after a
 * successful load. The view object, download status, type and source carry JsonIgnore, keeping
 * them out of Json.NET output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CurvedUI;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JaltaTec.Pano;
using UnityEngine;
using UnityEngine.UI;
using JaltaTec;

[Serializable]
public abstract class ViewableContent : Content, IViewable
{
    #region Serialized Fields
    [SerializeField] protected FadeStyle m_fadeStyle;
    [SerializeField] protected ContentAttribute _attribute;
    [SerializeField] protected Picture _thumbnail;
    [SerializeField] protected List<Bgm> m_bgmPlaylist = new List<Bgm>();
    #endregion

    //EVENTS

    public event Action<ViewableContent> Selected;
    public event Action<ViewableContent> RemovalRequested;
    public event Action E_OnUpdated;
    public event Action E_OnUpdatedOneShot;

    //PROPERTIES

    public Picture Thumbnail { get => _thumbnail; set => _thumbnail = value; }
    public ContentAttribute Attribute { get => _attribute; set => _attribute = value; }
    public List<Bgm> BgmPlaylist { get => m_bgmPlaylist; set => m_bgmPlaylist = value; }
    public FadeStyle FadeStyle { get => m_fadeStyle; set => m_fadeStyle = value; }
    [JsonIgnore]
    public ViewableObject ViewObject { get; protected set; }
    [JsonIgnore]
    public DownloadStatus DownloadStatus { get; set; }
    [JsonIgnore]
    public virtual ViewableType ViewableType { get; set; }
    [JsonIgnore]
    public ViewableSource Source { get; set; }
    /// <summary>
    /// Predefined content is never removable, and SetRemovability also ignores predefined items.
    /// </summary>
    public bool IsRemovable => !IsPredefined;
    public int ViewOrder { get; set; }

    //FUNCTIONS

    public void SetRemovability(bool isRemovable)
    {
        // Content without a view object, either hidden or not yet assigned, ignores the call.
        if (IsPredefined || ViewObject == null) return;
        ViewObject.SetRemovability(isRemovable);
    }
    protected virtual void OnSelected() => Selected.InvokeIfNotNull(this);
    protected virtual void OnRemovalRequested() => RemovalRequested.InvokeIfNotNull(this);
    /// <summary>
    /// Hidden content gets no view object, so ViewObject stays null for it. The created object
    /// starts active only if DownloadStatus is Downloaded.
    /// </summary>
    protected virtual void AssignViewObject()
    {
        if (Attribute == ContentAttribute.Hidden) return;
        ViewObject = ViewableObject.CreateFromPrefab(ViewableType);
        ViewObject.E_OnSelected += OnSelected;
        ViewObject.E_Remove += OnRemovalRequested;
        AddCurvedEffectToChildren();
        ViewObject.SetActive(DownloadStatus == DownloadStatus.Downloaded);
    }
    /// <summary>
    /// Covers every Graphic, inactive ones included, and marks each dirty so it rebuilds with the
    /// vertex effect. Input fields get a caret component only if they lack one.
    /// </summary>
    public void AddCurvedEffectToChildren()
    {
        Graphic[] graphics = ViewObject.GetComponentsInChildren<Graphic>(true);
        for (int i = 0; i < graphics.Length; i++)
        {
            graphics[i].gameObject.AddComponent<CurvedUIVertexEffect>();
            graphics[i].SetAllDirty();
        }
        var inputFields = ViewObject.GetComponentsInChildren<InputField>(true);
        for (int i = 0; i < inputFields.Length; i++)
            if (!inputFields[i].GetComponent<CurvedUIInputFieldCaret>())
                inputFields[i].gameObject.AddComponent<CurvedUIInputFieldCaret>();
    }
    /// <summary>
    /// Skips hidden content and a null thumbnail. The load resolves asynchronously, and
    /// OnThumbnailLoaded reconfigures the view object on success.
    /// </summary>
    protected virtual void LoadThumbnail()
    {
        if (Attribute == ContentAttribute.Hidden || Thumbnail == null) return;
        LoadPictureDataRequest loadThumbnailRequest = new LoadPictureDataRequest(Thumbnail, false, true, false, FilterMode.Bilinear, 1);
        loadThumbnailRequest.E_OnRequestResolved += OnThumbnailLoaded;
        RequestProcessor<LoadPictureDataRequest>.Instance.RunProcessFromRequest<LoadPictureDataProcess>(loadThumbnailRequest);
    }
    /// <summary>
    /// Swaps only when the new file exists on disk and a current thumbnail is set. On a successful
    /// load, the unload request is built before Thumbnail is reassigned, so it targets the old
    /// picture. The view is reconfigured with the new one before the old is released. A failed load
    /// changes nothing and skips onSwapped.
    /// </summary>
    protected virtual void SwapThumbnail(Picture thumbnail, Action onSwapped = null)
    {
        if (Attribute == ContentAttribute.Hidden || !File.Exists(thumbnail.FilePath)) return;
        if (Thumbnail != null)
        {
            LoadPictureDataRequest loadThumbnailRequest = new LoadPictureDataRequest(thumbnail, false, true, false, FilterMode.Bilinear, 1);
            loadThumbnailRequest.E_OnRequestResolved += (response) =>
                {
                    if (response.IsOperationSuccessful)
                    {
                        UnloadPictureDataRequest unloadThumbnailRequest = new UnloadPictureDataRequest(Thumbnail);
                        Thumbnail = thumbnail;
                        ViewObject.Configure(this);
                        RequestProcessor<UnloadPictureDataRequest>.Instance.RunProcessFromRequest<UnloadPictureDataProcess>(unloadThumbnailRequest);
                        onSwapped.InvokeIfNotNull();
                    }
                };
            RequestProcessor<LoadPictureDataRequest>.Instance.RunProcessFromRequest<LoadPictureDataProcess>(loadThumbnailRequest);
        }
    }
    protected virtual void OnThumbnailLoaded(LoadPictureDataResponse response)
    {
        if (response.IsOperationSuccessful)
            ViewObject.Configure(this);
    }
    /// <summary>
    /// Only predefined content unloads its thumbnail here; any other content returns at once.
    /// </summary>
    public override void Dismiss()
    {
        if (!IsPredefined) return;
        TextureUnloader.Instance.UnloadPicture(Thumbnail);
    }
    public override string ToString() => string.Format("{0}\nType: {1}\nThumbnail: {2}\nAttribute: {3}",
        base.ToString(), ViewableType, Thumbnail, Attribute);
    /// <summary>
    /// E_OnUpdated subscribers stay attached. E_OnUpdatedOneShot is passed by ref so InvokeAndClear
    /// can reset the event's backing field.
    /// </summary>
    protected void OnUpdated()
    {
        E_OnUpdated.InvokeIfNotNull();
        E_OnUpdatedOneShot.InvokeAndClear(ref E_OnUpdatedOneShot);
    }
}
