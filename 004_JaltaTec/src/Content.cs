using System;
using Newtonsoft.Json;

/// <summary>
/// Base for saved content. The serialized fields hold the state, and the properties only wrap them.
/// </summary>
[Serializable]
public abstract class Content : IDismissable
{
    //These are exposed as fields instead of properties because of how JsonUtil works
    [UnityEngine.SerializeField] protected string _id;
    [UnityEngine.SerializeField] protected string _parentId;
    [UnityEngine.SerializeField] protected string _name;

    /// <summary>If set to true, then it can't be deleted by the user. Exposed mostly to allow showing of different types<br/>of info in inspector of the editor</summary>
    [UnityEngine.SerializeField] protected bool _isPredefined;
    [UnityEngine.SerializeField] protected string _timestamp;

    [JsonProperty]
    public string Id { get { return _id; } protected set { _id = value; } }
    public string ParentId { get { return _parentId; } set { _parentId = value; } }
    public string Name { get { return _name; } set { _name = value; } }
    public bool IsPredefined { get { return _isPredefined; } protected set { _isPredefined = value; } }
    public string Timestamp { get { return _timestamp; } protected set { _timestamp = value; } }

    public override string ToString()
    {
        return Name + ":" + Id;
    }

    /// <summary>
    /// Each subclass defines how it releases itself.
    /// </summary>
    public abstract void Dismiss();
}
