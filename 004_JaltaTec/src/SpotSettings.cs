/// <summary>
/// Holds one ContentInfo, exposed as the public Content field.
/// </summary>
public class SpotSettings
{
	public ContentInfo Content;
}
