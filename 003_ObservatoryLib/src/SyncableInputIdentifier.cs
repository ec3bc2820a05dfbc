using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
	/// <summary>
	/// Listens to mouse/input form events and routes them to the proper interaction manager.
	///  Gets mouse locations and sends them to be actioned on.
	/// </summary>
	public class SyncableInputIdentifier : SyncableBase //must have so raw input activation can know the sync locks
	{
		private NamedLock _SyncBaton;
		private Func<IEnumerable<IInteractive>> _GetInteractives;
		private Func<MouseEventIdArgs, MouseEventActivatedArgs> _GetMouseArgs;
		private MouseRequest _ClickPickHandler;

		public event Action<MouseEventActivatedArgs> NamedItemClicked;
		public event Action<Name> NamedItemMouseOver;

		// Only moves and leaves are merged: a newer one replaces the one still waiting. Presses,
		// releases, double clicks and keys each go out, however quickly they follow each other.
		private SyncActionToken _MouseMoveActionToken = new SyncActionToken("MouseMove");
		private SyncActionToken _MouseLeaveActionToken = new SyncActionToken("MouseLeave");

		private bool _LastMouseLeave = false;
		private int _Deltas = 0;
		private bool _MouseDownRight = false;

		public SyncableInputIdentifier(NamedLock syncLock, IObsControl control, Func<IEnumerable<IInteractive>> getInteractives, Func<Name,Queue<ISyncable>> getActivatedBranch, MouseRequest clickPickHandler)
			: base(null) // control is not a plot sync
		{
			SyncableName = "SyncableInputIdentifier";

			_SyncBaton = syncLock;
			_GetInteractives = getInteractives;

			// returns only what was asked for directly, no indirect
			// m and id are basically only equal
			_GetMouseArgs = m =>
			{
				var marked = getActivatedBranch(m.Id);
				if (marked == null || marked.Count == 0)
				{ return new MouseEventActivatedArgs(m, null, null); }

				// direct interactions, if this is poorly sync'd by accident, the direct can literally be all items on a layer
				InteractionManager direct = marked.Dequeue().Actions;
				// Everything left in the queue after the first entry becomes indirect; duplicates
				// collapse in the set.
				var indirect = new HashSet<InteractionManager>(marked.Select(i => i.Actions));

				return new MouseEventActivatedArgs(m, direct, indirect);
			};

			_ClickPickHandler = clickPickHandler;

			control.MouseDown += InitialMouseDown;

			control.MouseMove += InitialMouseMove;

			control.MouseWheel += InitialMouseWheel;

			control.MouseUp += InitialMouseUp;

			control.KeyDown += key => QueueKey(() => OnKeyDown(key));
			control.KeyUp += key => QueueKey(() => OnKeyUp(key));
			control.KeyPress += key => QueueKey(() => OnKeyPress(key));

			control.MouseDoubleClick += InitialMouseDblClick;
			control.MouseLeave += InitialMouseLeave;
		}

		private void InitialMouseLeave()
		{ DoAtSync(() => { foreach (IInteractive i in _GetInteractives()) { i.Actions.OnMouseLeaveOccurred(); } }, _MouseLeaveActionToken); }

		private void InitialMouseDown(MouseEventArgs mouse) => QueuePick(mouse, OnMouseDown);

		private void InitialMouseMove(MouseEventArgs mouse) => QueuePick(mouse, OnMouseMove, _MouseMoveActionToken);

		private void InitialMouseUp(MouseEventArgs mouse) => QueuePick(mouse, OnMouseUp);

		private void InitialMouseDblClick(MouseEventArgs mouse) => QueuePick(mouse, OnMouseDoubleClick);

		private void InitialMouseWheel(MouseEventArgs mouse)
		{
			// Wheel deltas add up until the next pick callback, so several quick scrolls go out as
			// one event.
			_Deltas += mouse.Delta;
			QueuePick(mouse, WheelCallback);
		}

		/// <summary>
		/// Asks the next click-pick pass for the name under the event's point and then handles the
		/// event with it, with the keys and buttons held when the event arrived: a quick click or
		/// tap is over by the next sync. Each event gets its own pick, in the order they came.
		/// </summary>
		private void QueuePick(MouseEventArgs mouse, Action<MouseEventIdArgs> handle, SyncActionToken token = null)
		{
			var held = Inputs.CurrentHoldingState();
			DoAtSync(() => GetGuidForMouse(mouse, m => Inputs.HandleAsOf(held, () => handle(m))), token);
		}

		/// <summary>
		/// The first wheel pick after some scrolls sends their summed deltas; the later ones find
		/// nothing left.
		/// </summary>
		private void WheelCallback(MouseEventIdArgs m)
		{
			if (_Deltas != 0)
			{
				MouseEventIdArgs me = m.WithDelta(_Deltas);
				_Deltas = 0;
				OnMouseWheel(me);
			}
		}

		private void GetGuidForMouse(MouseEventArgs mouse, Action<MouseEventIdArgs> callback, string name = null)
		{
			lock (_SyncBaton)
			{
				// The pick is asynchronous; the callback runs later with the name found under the
				// pointer.
				_ClickPickHandler(new ClickPickFrameRequest(mouse, callback));
				OnSourceUpdatedInternally();
			}
		}

		#region MouseEvents

		private void OnMouseDown(MouseEventIdArgs mouse)
		{
			lock (_SyncBaton)
			{
				var mArgs = _GetMouseArgs(mouse);

				// The direct target gets the Received call first, then every interactive gets the
				// Occurred broadcast.
				if (mArgs.Direct != null)
				{ mArgs.Direct.OnMouseDownReceived(mArgs); }

				var ints = _GetInteractives();

				foreach (var i in ints)
				{ i.Actions.OnMouseDownOccurred(mArgs); }

				// Remembered so the next mouse up goes out as a right button release even though
				// up events carry no held-button state here.
				if (mArgs.Button == MouseButtons.Right)
				{ _MouseDownRight = true; }

				
				// Misses and unnamed picks do not raise the named item event.
				if (mouse.Id != PickId.Miss.Name && mouse.Id != PickId.UnNamed.Name)
				{ NamedItemClicked?.Invoke(mArgs); }
			}
		}

		private void OnMouseUp(MouseEventIdArgs mouse)
		{
			lock (_SyncBaton)
			{
				var mArgs = _GetMouseArgs(mouse);

				if (mArgs.Direct != null)
				{ mArgs.Direct.OnMouseUpReceived(mArgs); }

				var ints = _GetInteractives();

				// The flag is cleared on the first mouse up after a right button press, so one up
				// event completes one right click.
				if (_MouseDownRight)
				{ _MouseDownRight = false; foreach (var i in ints) { i.Actions.OnMouseUpRightOccurred(mArgs); } }
				else
				{ foreach (var i in ints) { i.Actions.OnMouseUpOccurred(mArgs); } }
			}
		}

		private void OnMouseMove(MouseEventIdArgs mouse)
		{
			lock (_SyncBaton)
			{
				var mArgs = _GetMouseArgs(mouse);
				if (mArgs.Direct != null)
				{ mArgs.Direct.OnMouseMoveReceived(mArgs); }

				var ints = _GetInteractives();

				foreach (var i in ints)
				{ i.Actions.OnMouseMoveOccurred(mArgs); }

				if (mouse.Id != PickId.Miss.Name && mouse.Id != PickId.UnNamed.Name)
				{ NamedItemMouseOver?.Invoke(mouse.Id); }
			}
		}

		private void OnMouseWheel(MouseEventIdArgs mouse)
		{
			lock (_SyncBaton)
			{
				var mArgs = _GetMouseArgs(mouse);
				if (mArgs.Direct != null)
				{ mArgs.Direct.OnMouseWheelReceived(mArgs); }
				var ints = _GetInteractives();
				foreach (var i in ints)
				{ i.Actions.OnMouseWheelOccurred(mArgs); }
			}
		}

		private void OnMouseDoubleClick(MouseEventIdArgs mouse)
		{
			lock (_SyncBaton)
			{
				var mArgs = _GetMouseArgs(mouse);

				if (mArgs.Direct != null)
				{ mArgs.Direct.OnMouseDoubleClickReceived(mArgs); }

				var i = _GetInteractives();

				foreach (var ins in i)
				{ ins.Actions.OnMouseDoubleClickOccurred(mArgs); }
			}
		}

		#endregion

		#region KeyEvents

		/// Update all the interactives on key down
		private void OnKeyDown(KeyEventArgs key)
		{
			lock (_SyncBaton)
			{
				var ints = _GetInteractives();

				foreach (var i in ints)
				{
					i.Actions.OnKeyDown(key);
				}
			}
		}

		/// Update all the interactives on key up
		private void OnKeyUp(KeyEventArgs key)
		{
			lock (_SyncBaton)
			{
				var ints = _GetInteractives();

				foreach (var i in ints)
				{
					i.Actions.OnKeyUp(key);
				}
			}
		}

		private void OnKeyPress(KeyPressEventArgs key)
		{
			lock (_SyncBaton)
			{
				var ints = _GetInteractives();

				foreach (var i in ints)
				{
					i.Actions.OnKeyPress(key);
				}
			}
		}
		#endregion

		#region OtherEvents

		/// <summary>
		/// Every key event is handled at the next sync, with the keys held when it arrived.
		/// </summary>
		private void QueueKey(Action handle)
		{
			var held = Inputs.CurrentHoldingState();
			Run(() => Inputs.HandleAsOf(held, handle));
		}

		/// <summary>
		/// name and keyPress are not used; every action runs on the sync under the baton.
		/// </summary>
		private void Run(Action thenDo, string name = "?", bool keyPress = false)
		{
			DoAtSync(() =>
			{
				lock (_SyncBaton)
				{ thenDo(); }
			}, null);
		}

		/// <summary>
		/// Always visible; setting the value has no effect.
		/// </summary>
		public override bool IsVisible
		{ get { return true; } set { } }

		#endregion
	}
}
