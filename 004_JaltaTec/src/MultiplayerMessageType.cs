/// <summary>
/// The "SpotType" a spot-hover event carries for a view that has no NetClient.SpotType of its own
/// name; each value is the NetClient.SpotType the receiving NetClient parses it as.
/// </summary>
public enum MultiplayerMessageType
{
    Warp = (int)NetClient.SpotType.Warp,
}
