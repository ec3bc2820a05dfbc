namespace ObservatoryLib
{
    /// <summary>
    /// Where the mouse is relative to one syncable: over nothing of it (None), over one of its
    /// descendants (Child), or over the syncable itself (Direct). Its InteractionManager keeps it
    /// current from every mouse event and raises MouseStateUpdated when it changes.
    /// </summary>
    public class MouseTargetState
    {
        public MouseTarget MouseState { get; internal set; }
    }
}
