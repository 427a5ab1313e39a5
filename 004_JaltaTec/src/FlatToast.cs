/// <summary>
/// A toast type that adds no members of its own; all of its behaviour comes from
/// Toast&lt;FlatToast&gt;.
/// </summary>
public class FlatToast : Toast<FlatToast> { }
