/// <summary>
/// One input event handed out by the StateManager: whether it came over the special drag-and-tap
/// UI (and that UI's layer), and how long the press has been held.
/// </summary>
public class InputEventArgs
{
    public bool IsSpecialInput { get; }
    public int SpecialUILayer { get; }
    public float HoldTime { get; }

    public InputEventArgs(bool isSpecialInput, int specialUILayer, float holdTime)
    {
        IsSpecialInput = isSpecialInput;
        SpecialUILayer = specialUILayer;
        HoldTime = holdTime;
    }
}
