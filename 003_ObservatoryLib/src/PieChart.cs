/*
 * Lays out a pie chart screen, with the PieDiagram on the left, a column of check boxes on the
 * right that toggle slices, and a title label at the top. The constructor builds one check box per
 * slice key, each holding a color square and the slice label, and keeps them in _Checks keyed by
 * slice. Checking a box calls Pie.ShowHideSlice first and then raises ShowHideSlice.
 */
using System;
using System.Collections.Generic;
using ObservatoryLib;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class PieSlice
    {
        public string Label;
        public double Value;
        public Color Color;

        public PieSlice(string label, double value, Color color)
        {
            Label = label;
            Value = value;
            Color = color;
        }

        public override string ToString()
        {
            return Label + "|" + Value + "|" + Color;
        }

        /// <summary>
        /// A shared slice with no label, zero value and a transparent color.
        /// </summary>
        public static PieSlice None = new PieSlice(null, 0, Colors.Transparent);
    }

    public class PieChart : ScreenPlatform
    {
        public PieDiagram Pie { get; private set; }
        private Dictionary<PieSlice, ScreenCheckBox> _Checks = new Dictionary<PieSlice, ScreenCheckBox>();
        private ScreenLabel _Title = new ScreenLabel("", 20);
        public PieChart(PieDiagram pie)
        {
            this.SyncableName = "piechart";
            this.Pie = pie;

            PlaceChildFractional(Pie, new Vector2d(.03, .15), new Vector2d(.6, .8));

            var stack = new ScreenStackPanel("screenstackpanel");

            foreach (var s in Pie.Slices.Keys)
            {
                // Each handler lambda below captures slice, the slice from its own iteration.
                var slice = s;
                var canvas = new ScreenStackPanel("screenstackpanel", AlignmentType.Low, AlignmentType.Center);
                canvas.IsHorizontal = true;
                canvas.AddToStack(new Screen1Quad(new Vector2d(20, 20), slice.Color));
                canvas.AddToStack(new ScreenLabel(slice.Label, 16));
                var check = new ScreenCheckBox(new ScreenCanvas(canvas));
                check.SetPadding(0);
                check.Checked += chk => OnShowHideSlice(chk, slice);
                // PieSlice does not override Equals, so slices are keyed by reference.
                _Checks.Add(slice, check);
                stack.AddToStack(check);
            }

            PlaceChild(stack, Placement.RightMiddle(.1));

            PlaceChildFractional(_Title, new Vector2d(.33, .1), null, AlignmentType.Center, AlignmentType.Center);
            // Title updates from the pie are deferred with DoAtSync, so the label text changes in
            // the sync's turn and not inside the TitleUpdated handler.
            Pie.TitleUpdated += tt => DoAtSync(() => _Title.ReplaceText(tt));
        }

        public event Action<bool, PieSlice> ShowHideSlice;
        private void OnShowHideSlice(bool chk, PieSlice slice)
        {
            Pie.ShowHideSlice(chk, slice);
            ShowHideSlice?.Invoke(chk, slice);
        }
    }
}
