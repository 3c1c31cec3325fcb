/*
 * Shared enums for graphics quality levels and a screen's transition state.
 */
namespace ThesisProject
{
    public enum GraphicsQuality
    {
        Low,
        Med,
        High
    }

    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden
    }
}
