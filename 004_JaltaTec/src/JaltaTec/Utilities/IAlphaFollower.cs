namespace JaltaTec.Utilities
{
    /// <summary>
    /// Marks a view whose opacity follows the fades driven on it, as each sub viewer's does.
    /// </summary>
    public interface IAlphaFollower
    {
    }
}
