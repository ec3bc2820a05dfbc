using System;

namespace ObservatoryLib
{
	/// <summary>
	/// Base action type for mouse, key and mouse drag actions. Mouse drag has its own action type if the action
	///  is known to be part of a mouse drag. A mouse drag is a sequence of MouseDown, MouseMove then MouseUp events.
	/// </summary>
	public abstract class UserActionBase
	{
		// action triggers with appropriate activation, we push down for speed but theres only one guarantee per key state combo (ctrl, alt, shift)
		public ActivationPrecondition Activation;
		public InputEventType TriggerType { get; protected set; }
		public string ActionDoes;
		public MenuItemInfo MenuInfo;

		/// <summary>
		/// Never null after construction; defaults to a function that returns null, so ToString
		/// adds nothing.
		/// </summary>
		public Func<string> GetState;

		public event Action<UserActionBase, KeyStateGuarantee> KeyGuaranteeSet;
		public event Action<UserActionBase> WasActivated;

		// extra filters like only on the current axis of a 3d viewer, eh
		protected Func<ActivationPrecondition, bool> _AdditionalFilter;

		/// <summary>
		/// Replaces any earlier filter; only one additional filter is kept.
		/// </summary>
		public void AdditionalPrecondition(Func<ActivationPrecondition, bool> mustPass)
		{ _AdditionalFilter = mustPass; }

		protected void OnActivated() { if (WasActivated != null) { WasActivated(this); } }

		public UserActionBase(ActivationPrecondition activation, string actionDoes, InputEventType triggerType, MenuItemInfo menuInfo, Func<string> getState = null)
		{
			Activation = activation;
			ActionDoes = actionDoes;
			TriggerType = triggerType;
			MenuInfo = menuInfo;
			GetState = getState;
			if (GetState == null)
			{ GetState = () => { return null; }; }
		}

		public override string ToString()
		{
			// Format is activation|trigger|description, with the state in parentheses when there
			// is one.
			string theString = Activation.ToString() + "|" + TriggerType.ToString() + "|" + ActionDoes;
			string s = GetState();
			if (s != null) { theString += " (" + s + ")"; }
			return theString;
		}

		public string ActivationString()
		{
			string str = Activation.ToString();
			string s = "";
			// Trigger types not listed add no suffix, so only the activation text is shown.
			switch (TriggerType)
			{
				case InputEventType.Drag:
					s = "Drag";
					break;
				case InputEventType.MouseClick:
					s = "Click";
					break;
				case InputEventType.MouseDoubleClick:
					s = "Double Click";
					break;
				case InputEventType.MouseRightClick:
					s = "Right Click";
					break;
				case InputEventType.Wheel:
					s = "Scroll";
					break;
			}
			// A plus is added only when both parts are non-empty, e.g. "Ctrl+Click" or just
			// "Scroll".
			if (str.Length > 0 && s.Length > 0) { str += "+"; }
			return str + s;
		}

		// if someone else violates the key guarantee we need to know to either 
		// (a) unset it if it was unnecessary, or (b) also guarantee it as well
		public void SetKeyGuarantee(KeyStateGuarantee guarantee)
		{
			// Changes the shared Activation in place, then tells listeners so conflicting actions
			// can react.
			Activation.KeyGuarantee = guarantee;
			KeyGuaranteeSet?.Invoke(this, guarantee);
		}

		public bool WillActivate(InputEventType triggerType, ActivationPrecondition current)
		{ return triggerType == TriggerType && Activation.IsActivated(current) && (_AdditionalFilter == null || _AdditionalFilter(current)); }
	}

	public class UserAction : UserActionBase
	{
		private Action _Go;

		// condition for what type this action takes its actual result from (normally only use mouse, click, or key for the same action, window resizing is the only double use currently, rightclick too)
		// actionDoes is human-readable info for ctrl+click brings up context menu w/ things this action does
		// go does the things this action does
		public UserAction(ActivationPrecondition activation, string actionDoes, Action go,
			InputEventType triggerType, MenuItemInfo menuInfo, Func<string> getState = null)
			: base(activation, actionDoes, triggerType, menuInfo, getState)
		{ _Go = go; }

		/// <summary>
		/// Listeners are told only after the action itself runs; if it throws, WasActivated is not
		/// raised.
		/// </summary>
		public void Activate() { _Go(); OnActivated(); }
	}

	public class UserActionMouseDrag : UserActionBase
	{
		private Action<MouseDragEventArgs> _Go;

		public UserActionMouseDrag(ActivationPrecondition activation, string actionDoes, Action<MouseDragEventArgs> go,
			MenuItemInfo menuInfo, Func<string> getState = null)
			: base(activation, actionDoes, InputEventType.Drag, menuInfo, getState)
		{ _Go = go; }

		public void Activate(MouseDragEventArgs input) { _Go(input); OnActivated(); }
	}


	// for non mouse drag but still actionable on mouse input, like the click to pick a layer or object
	public class UserActionMouse : UserActionBase
	{
		private Action<MouseEventIdArgs> _Go;

		public UserActionMouse(ActivationPrecondition activation, string actionDoes, Action<MouseEventIdArgs> go,
			InputEventType triggerType, MenuItemInfo menuInfo, Func<string> getState = null)
			: base(activation, actionDoes, triggerType, menuInfo, getState)
		{ _Go = go; }

		public void Activate(MouseEventIdArgs input) { _Go(input); OnActivated(); }
	}

	public class UserActionKeyPress : UserActionBase
	{
		private Action<KeyPressEventArgs> _Go;

		public UserActionKeyPress(ActivationPrecondition activation, string actionDoes, Action<KeyPressEventArgs> go,
			MenuItemInfo menuInfo, Func<string> getState = null)
			: base(activation, actionDoes, InputEventType.KeyPress, menuInfo, getState)
		{ _Go = go; }

		public void Activate(KeyPressEventArgs input) { _Go(input); OnActivated(); }
	}

	// key down, key up
	public class UserActionKey : UserActionBase
	{
		private Action<KeyEventArgs> _Go;

		public UserActionKey(ActivationPrecondition activation, string actionDoes, Action<KeyEventArgs> go,
			InputEventType triggerType, MenuItemInfo menuInfo, Func<string> getState = null)
			: base(activation, actionDoes, triggerType, menuInfo, getState)
		{ _Go = go; }

		public void Activate(KeyEventArgs input) { _Go(input); OnActivated(); }
	}
}
