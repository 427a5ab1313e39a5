/// <summary>
/// Plain data holder pairing a permission string with two public boolean flags, WasAsked and State.
/// </summary>
public class PermissionHelper
{
    public string Permission;
    public bool WasAsked;
    public bool State;
}
