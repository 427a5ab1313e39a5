/*
 * Describes a scene element that leads to another destination, with a name, landing angle and
 * destination type kept as serialized fields. TryParse builds one from a '%'-separated string, and
 * the destination's panoramic content is held outside serialization and JSON.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class Warp : SceneElement
{
    [SerializeField] private string _destinationId;

    [SerializeField] private string _name;

    [SerializeField] private float _landingAngle;

    [SerializeField] private JaltaTec.WarpDestinationType _warpDestinationType;

    public string DestinationId
    {
        get => _destinationId;
        set => _destinationId = value;
    }

    public string Name
    {
        get => _name;
        set => _name = value;
    }

    public float LandingAngle
    {
        get => _landingAngle;
        set => _landingAngle = value;
    }

    public JaltaTec.WarpDestinationType WarpDestinationType
    {
        get => _warpDestinationType;
        set => _warpDestinationType = value;
    }

    public string Style;
    /// <summary>
    /// Stored as given; nothing in this class sets or reads it.
    /// </summary>
    public bool IsAngleSet;

    /// <summary>
    /// panoramic for this warp's destination (if any)
    /// </summary>
    [NonSerialized] protected PanoramicContent _destinationPanoramic;

    /// <summary>
    /// panoramic for this warp's destination
    /// </summary>
    [JsonIgnore]
    public PanoramicContent DestinationPanoramic
    {
        get => _destinationPanoramic;
        set => _destinationPanoramic = value;
    }

    /// <summary>
    /// Expects name%destination%x%y with optional radius, size and landing angle parts. For example
    /// "Door%room2%1.5%0.2" gives x 1.5, y 0.2, z SceneElement.BaseRadius, size 1 and landing angle
    /// 0.
    /// </summary>
    public static bool TryParse(string warpString, out Warp warp)
    {
        warp = null;
        var args = warpString.Split('%');

        // Fewer than four parts fails, as does an unparsable x or y; the optional parts never
        // cause failure.
        if (args.Length < 4)
        {
            return false;
        }

        double size = 1;

        string name = args[0];
        string destinationId = args[1];
        Vector3 relativePosition = new Vector3(0, 0, SceneElement.BaseRadius);
        float landingAngle = 0;

        if (!float.TryParse(args[2],
                NumberStyles.Any,
                CultureInfo.InvariantCulture, out relativePosition.x))
        {
            return false;
        }

        if (!float.TryParse(args[3],
                NumberStyles.Any,
                CultureInfo.InvariantCulture, out relativePosition.y))
        {
            return false;
        }

        string radiusString = null;
        if (args.Length > 4)
        {
            radiusString = args[4];
            // A failed parse here still writes 0, so an unreadable radius gives z 0 instead of
            // BaseRadius.
            float.TryParse(radiusString,
                NumberStyles.Any,
                CultureInfo.InvariantCulture, out relativePosition.z);
        }

        string sizeString = null;
        if (args.Length > 5)
        {
            sizeString = args[5];

            // An unreadable size becomes 0 and is then clamped up to 0.5.
            double.TryParse(sizeString,
                NumberStyles.Any,
                CultureInfo.InvariantCulture, out size);
        }

        string landingAngleString = null;
        if (args.Length > 6)
        {
            landingAngleString = args[6];
            float.TryParse(landingAngleString,
                NumberStyles.Any,
                CultureInfo.InvariantCulture, out landingAngle);
        }


        // Size is clamped to 0.5–2 and the landing angle to −180–180, so a size of 3 becomes 2 and
        // an angle of 270 becomes 180.
        warp = new Warp
        {
            Name = name,
            DestinationId = destinationId,
            CylindricalCoordinates = relativePosition,
            Size = Mathf.Clamp((float)size, 0.5f, 2f),
            LandingAngle = Mathf.Clamp(landingAngle, -180, 180)
        };

        return true;
    }

    public override string ToString()
    {
        return $"{Name} -> {DestinationId}: {CylindricalCoordinates.ToString()}";
    }
}
