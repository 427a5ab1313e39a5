using UnityEngine.UI;

/// <summary>
/// The main canvas raycaster watched by InputDebug; it raycasts as a plain GraphicRaycaster.
/// </summary>
public class HaxRaycaster : GraphicRaycaster
{
}
