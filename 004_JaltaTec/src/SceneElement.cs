/*
 * Serializable base for hotspots placed by longitude, latitude and radius, with a size multiplier
 * and an id. Position converts these cylindrical values to Cartesian and is left out of JSON.
 * GetScaleFactor grows with the radius so that views can scale with distance.
 */
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class SceneElement
{
    /// <summary>
    /// Reference radius; RadiusRatio is 1 at this distance.
    /// </summary>
    public static readonly float BaseRadius = 2.3f;
    protected Vector3 _position;
    /// <summary>
    /// Range limits only the Inspector, not values set in code or loaded from JSON.
    /// </summary>
    [Range(0.5f, 40f)]
    [SerializeField]
    protected float _radius = BaseRadius;
    [SerializeField]
    protected float _longitude;
    [SerializeField]
    protected float _latitude;
    [Range(0.5f, 2f)]
    [SerializeField]
    protected float _size = 1f;
    [SerializeField]
    private string _id;
    [JsonIgnore]
    public Vector3 Position => CylindricalCoordinates.CylindricalToCartesian();
    public float Longitude
    {
        get => _longitude;
        set => _longitude = value;
    }
    public float Latitude
    {
        get => _latitude;
        set => _latitude = value;
    }
    public float Radius
    {
        get => _radius;
        set => _radius = value;
    }
    public float Size
    {
        get => _size;
        set => _size = value;
    }
    public string Id
    {
        get => _id;
        set => _id = value;
    }
    public float RadiusRatio => Radius / BaseRadius;
    protected Vector3 CylindricalCoordinates
    {
        get => new Vector3(Longitude, Latitude, Radius);
        set
        {
            Longitude = value.x;
            Latitude = value.y;
            Radius = value.z;
        }
    }

    public float GetScaleFactor()
    {
        // At radius 2.3 the ratio is 1, giving 1 + 0.8 * 0.07 = 1.056. At 4.6 the ratio is 2,
        // giving 2 + 0.2 * 0.07 = 2.014. Both are then multiplied by Size.
        return Mathf.Abs(RadiusRatio + ((1f - (RadiusRatio * RadiusRatio * 0.2f)) * 0.07f)) * Size;
    }
}
