/*
 * Shows a text line with the pointer's pixel position and the provider's coordinate info while Alt
 * is held, and hides it on mouse down or a non-Alt key down. Every visibility change is queued
 * through DoAtSync, and the text child is created lazily, then dropped on resize so the next show
 * places it afresh.
 */
using System.Collections.Generic;

namespace ObservatoryLib
{
	/// <summary>
	/// A screenstage that shows mouse information
	/// </summary>
	public class MouseHoverText : ScreenPlatform, IBackgroundInputRecipient
	{
		private IMouseInfoProvider _Mouse;

		private ScreenString im;

		// no update required because its tied into mouse events which do sync lock updates

		public MouseHoverText(IMouseInfoProvider mouse) : base(null)
		{
			_Mouse = mouse;
			Actions.MouseDownOccurred += (_) => HideMouseInfo();
			Actions.MouseMoveOccurred += Actions_MouseMoveAnywhere;
			Actions.MouseMoveReceived += Actions_MouseMoveAnywhere;
			// Pressing Alt, or any key while Alt is held, keeps the text so the readout survives
			// the key that shows it.
			Actions.KeyDownOccurred += (key) =>
			{ if (key.KeyCode == Forms.Keys.Alt || Inputs.IsKeyDown(Forms.Keys.Alt)) { return; } HideMouseInfo(); };
		}

		private void Actions_MouseMoveAnywhere(MouseEventArgs obj)
        {
			if (Inputs.IsKeyDown(Forms.Keys.Alt))
			{ ShowMouseInfo(obj); }
		}

		public List<UserActionBase> BackgroundInteractions()
		{
			return new List<UserActionBase>();
		}

		private void HideMouseInfo()
		{
			DoAtSync(() => { IsVisible = false; }, null);
		}

		/// <summary>
		/// Override to provide specific mouse location/coordinate screen
		/// </summary>
		protected string GetMouseInfo(int x, int y)
		{
			return "(Px,Py) = (" + x + "," + y + ")" +
				_Mouse.GetMousePosInfo(x, y);
		}

		public override void WasAddedToSync(IPlotSyncBase sync)
		{
			lock (_Baton)
			{
				base.WasAddedToSync(sync);
				sync.WindowSizeUpdated += VisualizationResize;
			}
		}

		public override void RemoveFromSync()
		{
			lock (_Baton)
			{
				// Unsubscribes before the base call, while _Sync is still set.
				if (_Sync != null)
				{ _Sync.WindowSizeUpdated -= VisualizationResize; }
				base.RemoveFromSync();
			}
		}

		public void VisualizationResize(ObservatoryLib.Drawing.Size size, RectangularArea screenArea)
		{
			lock (_Baton)
			{
				// The text's height is fixed when placed, so resize discards it and the next
				// ShowMouseInfo recreates it.
				if (im != null)
				{ RemoveScreenChild(im); im = null; }
				OnSourceUpdatedInternally();
			}
		}

		public void ShowMouseInfo(MouseEventArgs mouse)
		{
			// For x=5, y=7 the text starts "(Px,Py) = (5,7)", then the provider's suffix.
			string info = GetMouseInfo(mouse.X, mouse.Y);
			DoAtSync(() =>
			{
				IsVisible = true;
				if (info != null)
				{
					if (im == null)
					{
						im = new ScreenString(info, 16);
						// Y is the viz area's Max.Y minus 16 (the text size): Max.Y 600 gives 584.
						PlaceChildLiteral(im, new Vector2d(10, _Sync.GetWindowArea(WindowAreaType.VizOnly).Max.Y - 16), AlignmentType.Low, AlignmentType.Low);
					}
					else
					{ im.ReplaceText(info); }
				}
			}, null);
		}
	}
}
