namespace ObservatoryLib
{
    /// <summary>
    /// One value for each mouse-target state of an element: idle (the mouse is elsewhere),
    /// indirect (over one of its children), direct (over the element itself) and mouse down (the
    /// element holds the mouse capture).
    /// </summary>
    public class TargetStateSet<T>
    {
        public T Idle { get; }
        public T Indirect { get; }
        public T Direct { get; }
        public T MouseDown { get; }

        public TargetStateSet(T all) : this(all, all, all, all) { }

        /// <summary>
        /// The indirect state takes the direct value.
        /// </summary>
        public TargetStateSet(T idle, T direct, T mouseDown) : this(idle, direct, direct, mouseDown) { }

        public TargetStateSet(T idle, T indirect, T direct, T mouseDown)
        {
            Idle = idle;
            Indirect = indirect;
            Direct = direct;
            MouseDown = mouseDown;
        }

        /// <summary>
        /// The value for a mouse-target state; mouse down wins over the target.
        /// </summary>
        public T For(MouseTarget target, bool mouseDown)
        {
            if (mouseDown) return MouseDown;
            switch (target)
            {
                case MouseTarget.Direct: return Direct;
                case MouseTarget.Child: return Indirect;
                default: return Idle;
            }
        }
    }
}
