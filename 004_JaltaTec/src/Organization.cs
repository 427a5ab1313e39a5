/// <summary>
/// Holds an organization's code, name and space id; Clone returns a shallow copy and ToString a
/// multi-line summary.
/// </summary>
public class Organization
{
    public string Code;
    public string Name;
    public string SpaceId;

    public override string ToString()
    {
        return $"\nName: {Name}\nCode: {Code}\nSpaceId: {SpaceId}";
    }

    public Organization Clone()
    {
        return (Organization) MemberwiseClone();
    }
}
