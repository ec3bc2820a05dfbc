namespace ObservatoryLib
{
	/// <summary>
	/// Pixel positions of a left-button drag: where it started, where the pointer is now, and
	/// whether this is the drag's first event (IsResetting), on which handlers take their start
	/// state.
	/// </summary>
	public class MouseDragData
	{
		public Vector2d Start { get; private set; }
		public Vector2d Current { get; private set; }
		public bool IsResetting { get; private set; }

		public MouseDragData(Vector2d start, Vector2d current, bool isResetting)
		{
			Start = start;
			Current = current;
			IsResetting = isResetting;
		}
	}

	public class MouseDragDataD2 : MouseDragData
	{
		//in x and y (or Image) coordinates
		public D2? Target; // the value at drag start, if unknown null

		/// <summary>
		/// Position comes from the event's X and Y, not its DragCurrent, though the constructor in
		/// this file sets both from the same values.
		/// </summary>
		public MouseDragDataD2(MouseDragEventArgs m, D2? target = null) : this(m.DragStart, new Vector2d(m.X, m.Y), m.IsResetting, target) { }

		/// <summary>
		/// Copies start, current and reset flag from an existing drag; target is attached
		/// separately and may be null.
		/// </summary>
		public MouseDragDataD2(MouseDragData mouse, D2? target = null) : base(mouse.Start, mouse.Current, mouse.IsResetting)
		{ Target = target; }

		public MouseDragDataD2(Vector2d start, Vector2d current, bool isResetting, D2? target) : base(start, current, isResetting)
		{ Target = target; }
	}

	public class MouseDragDataD3 : MouseDragData
	{
		public D3? Target; // the value at drag start, if unknown null

		public MouseDragDataD3(MouseDragData mouse, D3? target = null) : base(mouse.Start, mouse.Current, mouse.IsResetting)
		{ Target = target; }

        public MouseDragDataD3(Vector2d start, Vector2d current, bool isResetting, D3? target) : base(start, current, isResetting)
        { Target = target; }
	}

	public class MouseDragEventArgs : MouseEventActivatedArgs
	{
        public Vector2d DragStart { get; private set; }
        public Vector2d DragCurrent { get; private set; }
        public bool IsResetting { get; private set; }

		/// <summary>
		/// Positive when the pointer moved right or down in pixel coordinates, e.g. start (10,20),
		/// current (15,12) gives (5,-8).
		/// </summary>
		public Vector2d DragDelta { get { return DragCurrent - DragStart; } }

        /// <summary>
        /// The current drag point is always taken from the event's pointer position at
        /// construction.
        /// </summary>
        public MouseDragEventArgs(MouseEventActivatedArgs e, Vector2d dragStart, bool isResetting) : base(e)
        {
            DragStart = dragStart;
            DragCurrent = new Vector2d(e.X, e.Y);
            IsResetting = isResetting;
		}

        public MouseDragData Data()
        {
            return new MouseDragData(DragStart, DragCurrent, IsResetting);
        }
    }
}
