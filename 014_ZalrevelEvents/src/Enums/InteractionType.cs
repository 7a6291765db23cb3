namespace Zalrevel.Events.Models.Enums
{
    /// <summary>
    /// How the user interacted with an element.
    /// </summary>
    public enum InteractionType
    {
        Action,
        Activity,
        Adjust,
        ButtonClicked,
        ButtonTap,
        Click,
        Clicked,
        Input,
        LogOut,
        OnTouchUp,
        Press,
        Selection,
        Submit,
        Tap,
        TileClick,
        Toggle,
        Total,
        Touch,
        View
    }
}
