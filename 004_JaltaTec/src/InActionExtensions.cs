/// <summary>
/// ActionExtentions' InvokeIfNotNull for the contravariant <see cref="InAction{T}"/> events of the
/// scene element views.
/// </summary>
public static class InActionExtensions
{
    public static void InvokeIfNotNull<T>(this InAction<T> action, T arg1)
    {
        action?.Invoke(arg1);
    }
}
