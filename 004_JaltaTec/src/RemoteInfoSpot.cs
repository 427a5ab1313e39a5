/*
 * Carries an info spot's identifier, coordinates and text, and converts implicitly into an
 * InfoSpot, so it can be assigned wherever an InfoSpot is expected.
 */
using System;

[Serializable]
public class RemoteInfoSpot
{
    public string Id;
    public float Longitude;
    public float Latitude;
    public string Title;
    public string Description;

    // Implicitly convert from RemoteInfoSpot to InfoSpot
    public static implicit operator InfoSpot(RemoteInfoSpot remoteInfoSpot)
    {
        // Copies all five fields one to one; converting a null instance throws when its fields are
        // read.
        return new InfoSpot
        {
            Title = remoteInfoSpot.Title,
            Description = remoteInfoSpot.Description,
            Longitude = remoteInfoSpot.Longitude,
            Latitude = remoteInfoSpot.Latitude,
            Id = remoteInfoSpot.Id
        };
    }
}
