/// <summary>
/// Optional displacement range and scale; a null field means no value was given.
/// </summary>
public class DepthmapContentSettings
{
    public float? MinDisplacement;
    public float? MaxDisplacement;
    public float? Scale;

}
