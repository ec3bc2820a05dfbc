using System;
using System.Collections.Generic;

namespace ObservatoryLib
{
	public class PinButton : ScreenPlatform
	{
		AutoHideButton _ShowHeader, _HideHeader;
		ScreenBase _Body;
		public bool IsShowingBody { get; private set; }
		public static PinButton ToDoList(params string[] items)
		{
			var stack = new ScreenStackPanel();
			List<StrikeLabel> strikes = new List<StrikeLabel>();
			foreach (var i in items)
			{
				var l = new StrikeLabel(i);
				strikes.Add(l);
				stack.AddToStack(l);
			}
			var back = new ScreenCanvas(stack, ScreenBorder.DefaultDarkBorder());
			var ret = new PinButton(back);
			// Index of the next item to strike; items below it are struck.
			int firstIx = 0;
			bool lastWasStrike = false;
			ret.Actions.KeyUpOccurred += k =>
			{
				var state = Inputs.CurrentHoldingState();
				if (!state.holdingKeys.Contains(Forms.Keys.Shift)) return;
				bool left = k.KeyCode == Forms.Keys.Left;
				bool right = k.KeyCode == Forms.Keys.Right;
				bool ctrl = state.holdingKeys.Contains(Forms.Keys.Control);
				if (!left && !right) return; // do nothing
				
				// After a strike or unstrike, a press without Ctrl hides the list, so Ctrl must be
				// held to change several items in a row.
				if (!ret.IsShowingBody) ret.ShowBody();
				else if (lastWasStrike && !ctrl)
				{
					ret.HideBody();
					lastWasStrike = false;
				}
				else
				{
					// With three items, two Right presses strike items 0 and 1, leaving firstIx 2;
					// Left then lowers it to 1 and unstrikes item 1.
					if (left)
					{
						firstIx--;
						firstIx = Clamp(firstIx, 0, strikes.Count - 1);
						strikes[firstIx].Unstrike();
						lastWasStrike = true;
					}
					else
					{
						firstIx = Clamp(firstIx, 0, strikes.Count - 1);
						strikes[firstIx].ShowStrike();
						lastWasStrike = true;
						firstIx++;
					}
				}
			};
			return ret;
		}
		private static int Clamp(int ix, int min, int max)
		{
			if (ix < min) return min;
			if (ix > max) return max;
			return ix;
		}
		public PinButton(ScreenBase body)
		{
			_ShowHeader = new UnhideButton(ControlDirection.Right);
			_HideHeader = new MinimizeButton(ControlDirection.Right);
			_Body = body;
			
			PlaceChild(_ShowHeader, OnScreen(false), body.ContentLayers);
			// The hide header starts off screen, so only the show header is visible at first.
			PlaceChild(_HideHeader, OffScreen(), body.ContentLayers);
			PlaceChild(_Body, OffScreen());
			IsShowingBody = false;
			
			_ShowHeader.Click += args => ShowBody();
			_HideHeader.Click += args => HideBody();
		}
		public void HideBody() => DoAtSync(() =>
		{
			UpdatePlacement(_ShowHeader, OnScreen(false));
			UpdatePlacement(_HideHeader, OffScreen());
			UpdatePlacement(_Body, OffScreen());
			IsShowingBody = false;
		});
		public void ShowBody() => DoAtSync(() =>
		{
			UpdatePlacement(_ShowHeader, OffScreen());
			UpdatePlacement(_HideHeader, OnScreen(false));
			UpdatePlacement(_Body, OnScreen(true));
			IsShowingBody = true;
		});
		private static Placement OffScreen()
		{
			return Placement.Fractional(new Vector2d(2, 2), new Vector2d(0, 0), AlignmentType.Low, AlignmentType.Low);
		}
		private static Placement OnScreen(bool isBody)
		{
			// The headers and the body share the anchor (1, 0.3) and differ only in vertical
			// alignment.
			var vertAlign = isBody ? AlignmentType.Low : AlignmentType.High;
			return Placement.Fractional(new Vector2d(1, 0.3), new Vector2d(0, 0), AlignmentType.High, vertAlign);
		}
	}
}
