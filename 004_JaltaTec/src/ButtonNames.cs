/// <summary>
/// Radial menu button ids by name. The VoIP, voice assistant, drawing, presenter and floor plan
/// buttons write their ids 1 to 5 directly; the screenshot button follows them.
/// </summary>
public enum ButtonNames : byte
{
    Screenshot = 6
}
