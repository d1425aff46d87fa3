/*
 * Pointer interaction state: default, button down, dragging, or panning.
 */
namespace iSiMAN5.App.Enums
{
    enum MouseState
    {
        Default,
        Down,
        Dragging,
        Panning
    }
}
