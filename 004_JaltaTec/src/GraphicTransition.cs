using System;
using JaltaTec;
using UnityEngine.UI;

/// <summary>
/// One graphic of a MultiTransitionButton with its colours for each selection state: a Tint
/// transition tints the graphic through its canvas renderer, a Swap transition replaces its colour.
/// </summary>
[Serializable]
public class GraphicTransition
{
    public Graphic Graphic;
    public TransitionColor Normal = new TransitionColor();
    public TransitionColor Highlighted = new TransitionColor();
    public TransitionColor Pressed = new TransitionColor();
    public TransitionColor Selected = new TransitionColor();
    public TransitionColor Disabled = new TransitionColor();

    /// <summary>
    /// Takes the button's selection state (Normal, Highlighted, Pressed, Selected or Disabled),
    /// which uGUI keeps protected to Selectable, so it arrives as an Enum.
    /// </summary>
    public void SetState(Enum state)
    {
        var transition = GetTransition(state.ToString());
        if (Graphic == null || transition == null)
            return;

        if ((transition.Transitions & ColorTransitions.Tint) != 0)
            Graphic.canvasRenderer.SetColor(transition.TintColor);
        if ((transition.Transitions & ColorTransitions.Swap) != 0)
            Graphic.color = transition.SwapColor;
    }

    private TransitionColor GetTransition(string state)
    {
        switch (state)
        {
            case "Normal": return Normal;
            case "Highlighted": return Highlighted;
            case "Pressed": return Pressed;
            case "Selected": return Selected;
            case "Disabled": return Disabled;
            default: return null;
        }
    }
}
