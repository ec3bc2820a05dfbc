using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ObservatoryLib;
using ObservatoryLib.Drawing;
using Xunit;
using static ObservatoryLib.Tests.PlotKindTests;
using WF = System.Windows.Forms;

namespace ObservatoryLib.Tests
{
    /// <summary>
    /// A screen-only window with a text console, the input visualiser, a
    /// button, a slider and a text box, driven through its control and read back from frames.
    /// </summary>
    public class ScreenWidgetTests
    {
        public ScreenWidgetTests()
        {
            TestPlatform.EnsureInit();
        }

        [Fact]
        public void ScreenOnlyWindowRunsConsoleVisualiserAndWidgets()
        {
            var console = new ScreenTextConsole(16, 300, 100);
            var viz = new ScreenOnlyViz(console);
            viz.AddInputVisualizer();
            var button = new ScreenButton("Go");
            viz.Screen.PlaceLiteral(button, new Vector2d(20, 150));
            var slider = new ScreenSlider(0, 10, 5, 10, 100);
            // Not draggable itself, so a drag of the knob leaves the slider in place.
            viz.Screen.PlaceLiteral(slider, new Vector2d(20, 220), enableDragging: false);
            var range = new ScreenRangeSlider(0, 10, 10, 100, 2, 8);
            viz.Screen.PlaceLiteral(range, new Vector2d(20, 260), enableDragging: false);
            var label = new ScreenLabel("pick", 16, selectable: true);
            viz.Screen.PlaceLiteral(label, new Vector2d(200, 220));
            var box = new ScreenTextBox("", 16);
            viz.Screen.PlaceLiteral(box, new Vector2d(200, 150));
            int clicks = 0;
            button.Click += _ => clicks++;
            double? slid = null;
            slider.ValueUpdated += e => { if (!e.IsStillDragging) slid = e.Value; };
            int ranged = 0;
            range.RangeUpdated += _ => ranged++;
            string labelled = null;
            label.LabelClick += t => labelled = t;
            string committed = null;
            box.TextCommitted += t => committed = t;
            var w = Show(viz, 500, 300);

            // The screen-only view's item at the origin, a widget at its literal place.
            Assert.Equal(Vector2d.Zero, console.Location);
            Assert.Equal(new Vector2d(20, 150), button.Location);

            // Lines stack upward from the bottom of the console.
            console.AddLine("first line");
            console.AddLine("second line");
            Thread.Sleep(500);
            var f = new Frame(viz);
            var lines = Descendants(console).OfType<MultilineScreenString>().ToList();
            var first = lines.Single(l => l.Text == "first line");
            var second = lines.Single(l => l.Text == "second line");
            Assert.True(second.Location.Y > first.Location.Y, "newest at the bottom");
            Assert.Equal(console.Location.Y + console.DisplayHeight, second.Location.Y + second.TotalHeight, 1);
            Assert.True(f.Ink(first.Location, new Vector2d(60, 16)) > 20 && f.Ink(second.Location, new Vector2d(60, 16)) > 20, "text");
            Assert.True(f.Ink(button.Location, button.ContentSize()) > 20, "button");

            // A click on the button and a wheel step, shown by the visualiser.
            Click(w, button.Location + button.ContentSize() / 2);
            Raise(w, "MouseWheel", new MouseEventArgs(MouseButtons.None, 0, 100, 100, 120));
            f = new Frame(viz);
            var visualiser = Descendants(viz.Stage).OfType<InputVisualizer>().Single();
            var leftClick = Descendants(visualiser).OfType<ScreenFadingLabel>().Single(l => l.Text == "Left-click");
            Assert.Equal(1, clicks);
            Assert.True(f.Ink(leftClick.Location, leftClick.ContentSize()) > 20, "left-click label");
            Assert.True(f.Shows(visualiser.Location + new Vector2d(35, 47), Colors.Green), "wheel " + f.At(visualiser.Location + new Vector2d(35, 47)));
            // A release away from the sliders moves neither.
            Assert.Null(slid);
            Assert.Equal(0, ranged);

            // The right button lights while it is held; a selectable label is clicked.
            Raise(w, "MouseDown", new MouseEventArgs(MouseButtons.Right, 1, 100, 100, 0));
            Assert.True(new Frame(viz).Shows(visualiser.Location + new Vector2d(48, 38), Colors.Blue), "right button");
            Raise(w, "MouseUp", new MouseEventArgs(MouseButtons.Right, 1, 100, 100, 0));
            Click(w, label.Location + label.ContentSize() / 2);
            Assert.Equal("pick", labelled);

            // The knob, grabbed at its centre over the track, dragged by 30 of its 100
            // pixels, then "hi" and Enter typed into the text box.
            var knob = slider.Location + new Vector2d(60, 10);
            Raise(w, "MouseMove", new MouseEventArgs(MouseButtons.None, 0, (int)knob.X, (int)knob.Y, 0));
            Raise(w, "MouseDown", new MouseEventArgs(MouseButtons.Left, 1, (int)knob.X, (int)knob.Y, 0));
            Raise(w, "MouseMove", new MouseEventArgs(MouseButtons.Left, 0, (int)knob.X + 30, (int)knob.Y, 0));
            Raise(w, "MouseUp", new MouseEventArgs(MouseButtons.Left, 1, (int)knob.X + 30, (int)knob.Y, 0));
            Click(w, box.Location + box.ContentSize() / 2);
            foreach (var c in "hi")
                Raise(w, "KeyPress", new KeyPressEventArgs(c));
            Raise(w, "KeyDown", new KeyEventArgs(ObservatoryLib.Forms.Keys.Enter));
            Raise(w, "KeyUp", new KeyEventArgs(ObservatoryLib.Forms.Keys.Enter));
            f = new Frame(viz);
            var clock = Stopwatch.StartNew();
            while (slid == null && clock.ElapsedMilliseconds < 2000) Thread.Sleep(20);
            Assert.Equal(8, slid.Value, 6);
            // The knob's light disc, drawn over the track, shows where it now is, not where it was.
            Assert.True(f.Shows(knob + new Vector2d(30, 0), Colors.LightGray, 1) && !f.Shows(knob, Colors.LightGray, 1), "knob");
            Assert.Equal("hi", committed);
            Assert.True(f.Ink(box.Location, box.ContentSize()) > 20, "typed text");
            w.CloseWindow();
        }

        /// <summary>
        /// A label made struck through from the start shows a line across its whole width,
        /// and a colour picker's R, G and B boxes show the colour it starts with.
        /// </summary>
        [Fact]
        public void StrikeLabelAndColorPickerShowHowTheyStart()
        {
            var label = new StrikeLabel("struck through", 16, showStrike: true);
            var picker = new ScreenColorPicker(Colors.Blue);
            var viz = new ScreenOnlyViz(label);
            viz.Screen.PlaceLiteral(picker, new Vector2d(0, 40));
            var w = Show(viz, 300, 300);
            var size = label.ContentSize();
            // The struck text is grey, so the dark ink on the middle rows is the line's.
            Assert.True(new Frame(viz).Ink(label.Location + new Vector2d(0, size.Y / 2 - 1), new Vector2d(size.X, 3)) > size.X, "strike");
            // A click on the line, which lies over the label, takes the strike away.
            Click(w, label.Location + size / 2);
            Assert.NotEqual(Colors.Gray, label.Label.ForeColor);
            var shown = Descendants(picker).OfType<NumericTextBox>().Select(b => b.Text);
            Assert.Equal(new[] { Colors.Blue.R, Colors.Blue.G, Colors.Blue.B }.Select(c => c.ToString()), shown);
            w.CloseWindow();
        }

        /// <summary>
        /// A screen drawing's lines keep a width given to them all when a resize of the window
        /// moves the drawing.
        /// </summary>
        [Fact]
        public void AScreenDrawingsLinesKeepTheirNewWidthWhenTheDrawingMoves()
        {
            var drawing = new ScreenDrawing();
            drawing.AddLines(new[] { new Point2(0, 10, Colors.Red) }, new[] { new Point2(100, 10, Colors.Red) });
            var plot = new Plot2d();
            plot.Screen.PlaceFractional(drawing, new Vector2d(0.5, 0.5));
            var w = Show(plot, 500, 400);
            drawing.UpdateLineWidth(20);
            w.SetWindowSize(600, 500);
            Thread.Sleep(500);
            var f = new Frame(plot);
            var below = drawing.Location + new Vector2d(50, 18);
            Assert.True(f.Shows(below, Colors.Red, 0), "line width " + f.At(below));
            w.CloseWindow();
        }

        /// <summary>
        /// Shift+Right opens a to-do list and then strikes its items in turn (Ctrl keeps it
        /// open), and Shift+Left takes the last strike away.
        /// </summary>
        [Fact]
        public void AToDoListStrikesItsItemsInTurnAndTakesTheLastStrikeAway()
        {
            var pin = PinButton.ToDoList("one", "two", "three", "four");
            var plot = new Plot2d();
            plot.Screen.PlaceLiteral(pin, new Vector2d(250, 100));
            using (var user = new InteractiveUiTests.User(plot, new Size(600, 400), "to-do list"))
            {
                var items = Descendants(pin).OfType<StrikeLabel>().ToList();
                foreach (var key in new[] { WF.Keys.Right, WF.Keys.Right, WF.Keys.Right, WF.Keys.Right, WF.Keys.Left })
                    user.Tap(key, '\0', WF.Keys.ControlKey, WF.Keys.ShiftKey);
                Assert.Equal(new[] { true, true, false, false }, items.Select(i => i.Label.ForeColor == Colors.Gray));
            }
        }
    }
}
