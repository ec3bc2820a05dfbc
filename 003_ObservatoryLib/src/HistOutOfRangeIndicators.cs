/*
 * Places red arrow markers with count labels on a histogram for three kinds of count that each
 * HistOutOfRangeSource carries: counts below the view, counts above the view and counts exceeding
 * Y. UpdateSourceData and SetMode only queue work through DoAtSync. When that work runs,
 * UpdateFromSource sums the counts over all sources, finds the view's x limits along the camera's
 * right axis, and maps x values to pixels with the supplied function. The three arrow stages are
 * built once and then only moved or hidden. The labels are rebuilt on every update and removed at
 * the start of the next one.
 */
using ObservatoryLib.Drawing;
using ObservatoryLib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
	public class HistOutOfRangeIndicators : ScreenPlatform
	{
		/// <summary>
		/// One entry per plotted set. Their order is the order of the per-source labels in
		/// Individually mode, and each entry's Color is used for its label.
		/// </summary>
		private HistOutOfRangeSource[] _Sources;
		/// <summary>
		/// Maps a data x value to the position where markers and labels are placed.
		/// </summary>
		private Func<double, Vector2d> _ToPix;
		/// <summary>
		/// Marker at the view's low x edge, made of an arrow plus a short tick. It is created on
		/// the first update that has below counts, and after that it is only moved or hidden.
		/// </summary>
		private ScreenStage _BelowStage;
		private ScreenStage _AboveStage;
		/// <summary>
		/// Marker for counts exceeding Y, placed at the smallest non-null XOfMaxY over all sources.
		/// </summary>
		private ScreenStage _OverYStage;

		/// <summary>
		/// Runs the base synchronisation between Shorthand.Start and Shorthand.Stop calls, both
		/// keyed by this class name.
		/// </summary>
		public override void Synchronize()
		{
			Shorthand.Start(nameof(HistOutOfRangeIndicators));
			base.Synchronize();
			Shorthand.Stop(nameof(HistOutOfRangeIndicators));
		}


		#region Properties
		public OutOfRangeIndicationMode Mode { get; private set; }
		#endregion

		/// <summary>
		/// Labels and label stacks added on the previous update. Each update removes all of them
		/// from this platform before adding new ones, so old counts are not left beside new ones.
		/// </summary>
		private List<ScreenBase> _LabelsLastTime = new List<ScreenBase>();
		public HistOutOfRangeIndicators()
		{
			// By default each marker shows one summed count.
			Mode = OutOfRangeIndicationMode.TotalOnly;
		}
		public void SetMode(OutOfRangeIndicationMode mode)
		{
			// Deferred, so Mode and the markers change together when the queued action runs.
			DoAtSync(() =>
			{
				Mode = mode;
				UpdateFromSource();
			});
		}
		public void ToggleOutOfRangeMode()
		{
			// Mode is read here at call time, not when the queued SetMode action runs.
			SetMode(Mode.Next());
		}
		/// <summary>
		/// Both values are stored together. Until both are non-null, UpdateFromSource does nothing.
		/// </summary>
		public void UpdateSourceData(HistOutOfRangeSource[] sources, Func<double, Vector2d> toPix)
		{
			DoAtSync(() =>
			{
				_Sources = sources;
				_ToPix = toPix;
				UpdateFromSource();
			});
		}
		private void UpdateFromSource()
		{
			// This returns before the old labels are removed, so any earlier labels stay in place.
			if (_Sources == null || _ToPix == null)
			{ return; }

			// Remove OOB labels of last time.
			foreach (var lbl in _LabelsLastTime)
			{
				_OutOfRangePlatform.RemoveChild(lbl);
			}
			_LabelsLastTime.Clear();
			// In None mode no labels are added, and the arrow stages keep whatever visibility they
			// had.
			if (Mode == OutOfRangeIndicationMode.None)
			{
				return;
			}

			var uniqueIndices = _Sources.Length;
			var binsExceeding = _Sources.Select(i => i.NumExceedingY).ToArray();
			var binsBelow = _Sources.Select(i => i.NumBelow).ToArray();
			var binsAbove = _Sources.Select(i => i.NumAbove).ToArray();
			var heights = _Sources.Select(i => i.XOfMaxY).ToArray();

			var totalExceeding = binsExceeding.Sum();
			var totalBelow = binsBelow.Sum();
			var totalAbove = binsAbove.Sum();
			// Stays double.MaxValue when no source has an XOfMaxY. For example, the values null,
			// 3.5 and 2.0 give 2.0.
			var xOfMaxY = double.MaxValue;
			if (heights.Any(i => i != null))
			{
				xOfMaxY = heights.Where(i => i != null).Min(i => i.Value);
			}


			// The visible volume's min and max, projected onto the camera's right axis, give the x
			// values where the below and above markers sit.
			var proj = _Sync.View.Camera.NearestBasis;
			var vis = _Sync.View.VisibleVolumeData();
			var xLow = DimHelpers.GetComponent(vis.Min, proj.RightAxis);
			var xHigh = DimHelpers.GetComponent(vis.Max, proj.RightAxis);

			var col = Colors.BrightRed;

			// Indices Exceeding
			if (totalExceeding <= 0)
			{
				if (_OverYStage != null) { _OverYStage.IsVisible = false; }
			}
			else
			{
				var pos = _ToPix(xOfMaxY);
				// Labels go at pos + (10, -2), the same offset the arrow is drawn from.
				var offSet = new Vector2d(10, -2);

				if (_OverYStage == null)
				{
					_OverYStage = new ScreenStage();
					// Arrow of length 20 along (0, -1).
					DrawArrow(_OverYStage, offSet, new Vector2d(0, -1), 20);
					_OutOfRangePlatform.PlaceChildLiteral(_OverYStage, pos, AlignmentType.Low, AlignmentType.Low);
				}
				else
				{
					// Later updates only move the existing stage; its arrow is not redrawn.
					_OutOfRangePlatform.UpdatePlacement(_OverYStage, Placement.Literal(pos, AlignmentType.Low, AlignmentType.Low));
				}

				_OverYStage.IsVisible = true;

				if (Mode == OutOfRangeIndicationMode.TotalOnly)
				{
					var lbl = new ScreenLabel($"{totalExceeding}", 16, foreColor: col);
					_LabelsLastTime.Add(lbl);
					_OutOfRangePlatform.PlaceChildLiteral(lbl, pos + offSet, AlignmentType.Low, AlignmentType.High);
				}
				else if (Mode == OutOfRangeIndicationMode.Individually)
				{
					// One label per source, side by side, in _Sources order and each source's
					// colour. The whole stack counts as one entry for removal on the next update.
					var stack = new ScreenStackPanel("screenstackpanel", AlignmentType.Low, AlignmentType.Stretch);
					stack.IsHorizontal = true;
					for (int i = 0; i < uniqueIndices; i++)
					{
						stack.AddToStack(new ScreenLabel($"{binsExceeding[i]}", 16, foreColor: _Sources[i].Color));
					}
					_OutOfRangePlatform.PlaceChildLiteral(stack, pos + offSet, AlignmentType.Low, AlignmentType.High);
					_LabelsLastTime.Add(stack);
				}
			}

			// Indices Below
			if (totalBelow <= 0)
			{
				if (_BelowStage != null) { _BelowStage.IsVisible = false; }
			}
			else
			{
				// With more than two sources the labels are placed with Low alignment, otherwise
				// centred. The above marker makes the opposite choice.
				var lbAlign = uniqueIndices > 2 ? AlignmentType.Low : AlignmentType.Center;
				var pos = _ToPix(xLow);
				var offSet = new Vector2d(0, -16);
				var offAr = new Vector2d(0, -14);

				// Short vertical tick from y 4 to y -22, placed at the arrow's anchor offset.
				var verShrt = new ScreenLine(new Vector2d(0, 4), new Vector2d(0, -22), 2, col);

				if (_BelowStage == null)
				{
					_BelowStage = new ScreenStage();
					// Arrow of the default length 40 along (-1, 0), pointing away from the low x
					// edge.
					DrawArrow(_BelowStage, offAr, new Vector2d(-1, 0));
					_OutOfRangePlatform.PlaceChildLiteral(_BelowStage, pos, AlignmentType.Low, AlignmentType.Low);
					_BelowStage.PlaceChildLiteral(verShrt, offAr, AlignmentType.Low, AlignmentType.Low);
				}
				else
				{
					_OutOfRangePlatform.UpdatePlacement(_BelowStage, Placement.Literal(pos, AlignmentType.Low, AlignmentType.Low));
					_BelowStage.UpdatePlacement(verShrt, Placement.Literal(offAr, AlignmentType.Low, AlignmentType.Low));
				}

				_BelowStage.IsVisible = true;
				if (Mode == OutOfRangeIndicationMode.TotalOnly)
				{
					var lbl = new ScreenLabel($"{totalBelow}", 16, foreColor: col);
					_LabelsLastTime.Add(lbl);
					_OutOfRangePlatform.PlaceChildLiteral(lbl, pos + offSet, lbAlign, AlignmentType.High);
				}
				else if (Mode == OutOfRangeIndicationMode.Individually)
				{
					var stack = new ScreenStackPanel("screenstackpanel", AlignmentType.Low, AlignmentType.Stretch);
					stack.IsHorizontal = true;
					for (int i = 0; i < uniqueIndices; i++)
					{
						stack.AddToStack(new ScreenLabel($"{binsBelow[i]}", 16, foreColor: _Sources[i].Color));
					}
					_OutOfRangePlatform.PlaceChildLiteral(stack, pos + offSet, lbAlign, AlignmentType.High);
					_LabelsLastTime.Add(stack);
				}
			}

			// Indices Above
			if (totalAbove <= 0)
			{
				if (_AboveStage != null) { _AboveStage.IsVisible = false; }
			}
			else
			{
				// The reverse of the below marker's rule: centred with more than two sources, Low
				// alignment otherwise.
				var lbAlign = uniqueIndices > 2 ? AlignmentType.Center : AlignmentType.Low;
				var pos = _ToPix(xHigh);
				var offSet = new Vector2d(0, -16);
				var offAr = new Vector2d(0, -14);

				var verShrt = new ScreenLine(new Vector2d(0, 4), new Vector2d(0, -22), 2, col);

				if (_AboveStage == null)
				{
					_AboveStage = new ScreenStage();
					// Arrow along (1, 0), pointing away from the high x edge.
					DrawArrow(_AboveStage, offAr, new Vector2d(1, 0));
					_OutOfRangePlatform.PlaceChildLiteral(_AboveStage, pos, AlignmentType.Low, AlignmentType.Low);
					_AboveStage.PlaceChildLiteral(verShrt, offAr, AlignmentType.Low, AlignmentType.Low);
				}
				else
				{
					_OutOfRangePlatform.UpdatePlacement(_AboveStage, Placement.Literal(pos, AlignmentType.Low, AlignmentType.Low));
					_AboveStage.UpdatePlacement(verShrt, Placement.Literal(offAr, AlignmentType.Low, AlignmentType.Low));
				}

				_AboveStage.IsVisible = true;

				if (Mode == OutOfRangeIndicationMode.TotalOnly)
				{
					var lbl = new ScreenLabel($"{totalAbove}", 16, foreColor: col);
					_LabelsLastTime.Add(lbl);
					_OutOfRangePlatform.PlaceChildLiteral(lbl, pos + offSet, lbAlign, AlignmentType.High);
				}
				else if (Mode == OutOfRangeIndicationMode.Individually)
				{
					var stack = new ScreenStackPanel("screenstackpanel", AlignmentType.Low, AlignmentType.Stretch);
					stack.IsHorizontal = true;
					for (int i = 0; i < uniqueIndices; i++)
					{
						stack.AddToStack(new ScreenLabel($"{binsAbove[i]}", 16, foreColor: _Sources[i].Color));
					}
					_OutOfRangePlatform.PlaceChildLiteral(stack, pos + offSet, lbAlign, AlignmentType.High);
					_LabelsLastTime.Add(stack);
				}
			}
		}
		/// <summary>
		/// Builds the arrow from three lines placed at target: a shaft from 2·dir to 2·dir +
		/// len·dir, and two head lines from the tip back by wide·(dir ± 0.8·perp). For example, dir
		/// (-1, 0) with len 40 gives a tip at (-42, 0) and head ends at (-38, ∓3.2).
		/// </summary>
		private void DrawArrow(ScreenStage stage, Vector2d target, Vector2d dir, double len = 40)
		{
			var col = Colors.BrightRed;
			var perp = new Vector2d(dir.Y, -dir.X);
			var wide = 4.0;
			var thick = 2.0;

			var start = 2 * dir;
			var end = start + len * dir;
			var side1 = end - wide * (0.8 * perp + dir);
			var side2 = end - wide * (-0.8 * perp + dir);

			var shaft = new ScreenLine(start, end, thick, col);
			var tip1 = new ScreenLine(end, side1, thick, col);
			var tip2 = new ScreenLine(end, side2, thick, col);

			stage.PlaceChildLiteral(shaft, target, AlignmentType.Low, AlignmentType.Low);
			stage.PlaceChildLiteral(tip1, target, AlignmentType.Low, AlignmentType.Low);
			stage.PlaceChildLiteral(tip2, target, AlignmentType.Low, AlignmentType.Low);
		}
		/// <summary>
		/// The markers and labels are children of this platform itself.
		/// </summary>
		private ScreenPlatform _OutOfRangePlatform => this;
	}

	/// <summary>
	/// Counts for one plotted source, with the colour its individual labels use.
	/// </summary>
	public struct HistOutOfRangeSource
	{
		public int NumBelow;
		public int NumAbove;
		public int NumExceedingY;
		/// <summary>
		/// Null when the source has no such x. Such entries are skipped when the exceeding marker
		/// is placed.
		/// </summary>
		public double? XOfMaxY;
		public Color Color;

		public HistOutOfRangeSource(int numBelow, int numAbove, int numExceedingY, double? xOfMaxY, Color color)
		{
			NumBelow = numBelow;
			NumAbove = numAbove;
			NumExceedingY = numExceedingY;
			XOfMaxY = xOfMaxY;
			Color = color;
		}
	}
}
