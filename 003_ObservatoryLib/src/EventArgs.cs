using System;
using System.Collections.Generic;

namespace ObservatoryLib
{
	/// Object value event args
	public class OEventArgs
	{
		public readonly object Value;

		public OEventArgs(object o = null) { Value = o; }
	}

	/// Key press event args. create it to match a System.Windows one if needed, etc. right now its just char
	public class KeyPressEventArgs
	{
		public char KeyChar;

		public KeyPressEventArgs(char k) { KeyChar = k; }
	}

	public class KeyEventArgs
	{
        public Forms.Keys KeyCode;

        public KeyEventArgs(Forms.Keys k) { KeyCode = k; }
	}

	public class MouseEventArgs
	{
		public MouseButtons Button;
		public int Clicks;
		public int X;
		public int Y;
		public int Delta;

		public MouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta)
		{
			Button = button;
			Clicks = clicks;
			X = x;
			Y = y;
			Delta = delta;
		}

		public Drawing.Point Location { get { return new Drawing.Point(X, Y); } }
	}

	public class MouseEventIdArgs : MouseEventArgs // which name it activated
	{
		/// <summary>
		/// Readonly, so a different name needs a new instance.
		/// </summary>
		public readonly Name Id;

		public MouseEventIdArgs(MouseEventArgs mouse, Name id) :
			base(mouse.Button, mouse.Clicks, mouse.X, mouse.Y, mouse.Delta)
		{ this.Id = id; }

		/// <summary>
		/// Returns a new instance so the original args keep their own delta; used to report wheel
		/// steps summed since the last dispatch.
		/// </summary>
		public MouseEventIdArgs WithDelta(int delta)
		{ return new MouseEventIdArgs(new MouseEventArgs(Button, Clicks, X, Y, delta), Id); }
	}

    // is generic because 3d objects pointers hold parents and kids of all type, 3/2, elements, etc.
    // id args is what the name is, actionables is what thigns care about it, can be 1
    public class MouseEventActivatedArgs<T> : MouseEventIdArgs where T : class
	{
		// from highest to lowest z level ( closest to camera to furthestaway away ) clicked
		public List<T> HandledBy = new List<T>();

		public readonly T Direct;
		public readonly HashSet<T> Indirect;

		public bool IsHandled { get { return HandledBy.Count > 0; } }

		/// <summary>
		/// Reference comparison; a null Direct or item never counts as over.
		/// </summary>
		public bool IsOverDirect(T item) { if (Direct == null || item == null) { return false; } return Direct == item; }
		/// <summary>
		/// True if the item is the direct target or in the indirect set; a null Indirect set counts
		/// as empty.
		/// </summary>
		public bool IsOverAny(T item) { if (item == null) { return false; } return IsOverDirect(item) || (Indirect != null && Indirect.Contains(item)); }

        // does cheap copy mostly since were in 3d and can take things by reference
		public MouseEventActivatedArgs(MouseEventIdArgs mouse, T direct, HashSet<T> indirect)
			: base(mouse, mouse.Id)
		{
			Direct = direct;
			Indirect = indirect;
		}
    }

    public class MouseEventActivatedArgs : MouseEventActivatedArgs<InteractionManager>
    {
        /// <summary>
        /// Shares the HandledBy list with the source, so handlers added through either copy show in
        /// both.
        /// </summary>
        public MouseEventActivatedArgs(MouseEventActivatedArgs other) : this(other, other.Direct, other.Indirect)
        {
            HandledBy = other.HandledBy;
        }

        public MouseEventActivatedArgs(MouseEventIdArgs mouse, InteractionManager direct, HashSet<InteractionManager> indirect)
            : base(mouse, direct, indirect)
        {}
    }

    /// Guid name event args
    public class GuidEventArgs : OEventArgs
	{
		public Name Name;

		public GuidEventArgs(Name name) : base(null) { this.Name = name; }
	}

}
