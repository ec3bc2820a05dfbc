/*
 * Lays out labels, stacks and stages on a screen-only plot and reads back sizes and positions
 * after one synchronize-and-serialize pass. Reflection reaches private fields to find glyphs and
 * their serializers.
 */
using System.Collections.Generic;
using System.Reflection;
using ObservatoryLib;
using Xunit;

namespace ObservatoryLib.Tests
{
    /// <summary>
    /// Screen widgets laid out on a screen-only plot (600 x 500 pixels, Y down): label
    /// sizes, placements, stacks, clipping and re-layout after a size change.
    /// </summary>
    public class ScreenLayoutTests
    {
        public ScreenLayoutTests()
        {
            // The platform is set up before any text is measured.
            TestPlatform.EnsureInit();
        }

        /// <summary>
        /// Positions and sizes are read only after a frame, because layout is worked out during it.
        /// </summary>
        static void Frame(ScreenOnlyViz viz) => viz.Sync.SynchronizeAndSerialize();

        /// <summary>
        /// Measures the text the same way for the expected values, with font size 16 by default.
        /// </summary>
        static double Width(string text, double fontSize = 16) => ScreenString.MeasureString(text, fontSize);

        [Fact]
        public void LabelIsItsTextPlusAQuarterFontSizeOfMarginAndPaddingEachSide()
        {
            var viz = new ScreenOnlyViz();
            var label = new ScreenLabel("Legend", 16);
            viz.Stage.PlaceChildLiteral(label, new Vector2d(10, 20));
            Frame(viz);

            // A quarter of 16 is 4 pixels of margin plus 4 of padding on each side, 16 pixels in
            // all. So the width is the text width plus 16 and the height is 16 plus 16, which is
            // 32.
            Assert.Equal(new Vector2d(Width("Legend") + 16, 32), label.ContentSize());
            Assert.Equal(new Vector2d(10, 20), label.Location);
        }

        [Fact]
        public void UpperRightPlacementPutsTheRightEdgeAndTopAtTheMargins()
        {
            var viz = new ScreenOnlyViz();
            var label = new ScreenLabel("abc", 16);
            // Margins of 0.1 and 0.2 put the right edge at 600 × 0.9 = 540, so X is 540 minus the
            // label width. The top is at 500 × 0.2 = 100.
            viz.Stage.PlaceChild(label, Placement.UpperRight(0.1, 0.2));
            Frame(viz);

            var size = label.ContentSize();
            Assert.Equal(600 * 0.9 - size.X, label.Location.X, 6);
            Assert.Equal(500 * 0.2, label.Location.Y, 6);
        }

        [Fact]
        public void StackPanelStacksItsItemsAndSumsTheirSizes()
        {
            var viz = new ScreenOnlyViz();
            var a = new ScreenLabel("first", 16);
            var b = new ScreenLabel("second item", 16);
            var column = new ScreenStackPanel("column");
            column.AddToStack(a, b);
            var row = new ScreenStackPanel("row") { IsHorizontal = true };
            var c = new ScreenLabel("x", 16);
            var d = new ScreenLabel("yy", 16);
            row.AddToStack(c, d);
            viz.Stage.PlaceChildLiteral(column, new Vector2d(0, 0));
            viz.Stage.PlaceChildLiteral(row, new Vector2d(300, 100));
            Frame(viz);

            // The column is as wide as its widest item and as tall as two 32-pixel labels, so b
            // starts at y 32. The row adds the widths, so d starts one c-width to the right of the
            // row's x of 300.
            Assert.Equal(new Vector2d(b.ContentSize().X, 64), column.ContentSize());
            Assert.Equal(new Vector2d(0, 32), b.Location);
            Assert.Equal(new Vector2d(c.ContentSize().X + d.ContentSize().X, 32), row.ContentSize());
            Assert.Equal(new Vector2d(300 + c.ContentSize().X, 100), d.Location);
        }

        [Fact]
        public void StencilOnAStageClipsTheGlyphsOfItsChildren()
        {
            var viz = new ScreenOnlyViz();
            var box = new ScreenStage("box");
            var label = new ScreenLabel("clipped", 16);
            box.PlaceChildLiteral(label, new Vector2d(0, 0));
            viz.Stage.PlaceChildLiteral(box, new Vector2d(50, 50));
            var clip = new Stencil(50, 80, 50, 60);
            box.SetStencil(clip);
            Frame(viz);

            var glyph = FirstGlyph(label);
            // The glyph's private serializer must carry the very stencil that was set on the
            // enclosing stage.
            var serializer = (CharSerializer)typeof(ScreenChar).GetField("_Serializer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(glyph);
            Assert.Equal(clip, serializer.Stencil);
        }

        [Fact]
        public void ALongerTextMovesTheNextItemOfTheRow()
        {
            var viz = new ScreenOnlyViz();
            var first = new ScreenLabel("ab", 16);
            var second = new ScreenLabel("cd", 16);
            var row = new ScreenStackPanel("row") { IsHorizontal = true };
            row.AddToStack(first, second);
            viz.Stage.PlaceChildLiteral(row, new Vector2d(0, 0));
            Frame(viz);
            var before = second.Location.X;

            // After new text and another frame, the next item moves right by exactly the change in
            // width.
            first.ReplaceText("ab and more");
            Frame(viz);

            Assert.Equal(before + Width("ab and more") - Width("ab"), second.Location.X, 6);
        }

        /// <summary>
        /// Searches depth-first through the private child lists and returns the first ScreenChar
        /// found, or null when the subtree has none.
        /// </summary>
        static ScreenChar FirstGlyph(ScreenBase element)
        {
            if (element is ScreenChar glyph) return glyph;
            var children = (List<ScreenBase>)typeof(SyncableTreeBase<ScreenBase>)
                .GetField("_Children", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(element);
            foreach (var child in children)
            {
                var found = FirstGlyph(child);
                if (found != null) return found;
            }
            return null;
        }
    }
}
