using System.Collections.Generic;
using System.Linq;
using ObservatoryLib;
using Xunit;

namespace ObservatoryLib.Tests
{
    /// <summary>
    /// The colour bar, data-anchored labels and the Viewing menu, on plots run frame
    /// by frame without a window.
    /// </summary>
    public class WidgetTests
    {
        public WidgetTests()
        {
            TestPlatform.EnsureInit();
        }

        static void Frame(Viz viz) => viz.Sync.SynchronizeAndSerialize();

        [Fact]
        public void ColorBarTickLabelsFollowTheColorRange()
        {
            var plot = new Plot2d();
            var bar = plot.AddColorBar("value");
            Frame(plot);
            Frame(plot);
            // The default range, -0.5 to 0.5.
            Assert.Equal(new[] { "-0.4", "-0.2", "0", "0.2", "0.4" }, Texts(bar).Where(s => s != "value"));

            // Before the first render the request waits in the display queue, as in a program
            // that sets the range before Display; the next item to join the plot makes the
            // controller apply the limits at once.
            plot.ColorRange.SetColorMinMax(-2, 2);
            plot.Screen.AddTitle("Demo");
            Frame(plot);
            Frame(plot);

            Assert.Equal(new[] { "-2", "-1", "0", "1", "2" }, Texts(bar).Where(s => s != "value"));
        }

        [Fact]
        public void DataAnchoredLabelFollowsTheCamera()
        {
            var plot = new Plot2d();
            plot.Text.AddToPlot("peak", 0.3, 0.6);
            Frame(plot);
            var label = PlotKindTests.Descendants(plot.Sync.ContentOfType<ScreenInData2<Real, Real>>().Single()).OfType<ScreenString>().Single();
            var before = label.Location;
            Assert.Equal(plot.Camera.GetPixel(new Vector2d(0.3, 0.6)), before);

            plot.Camera.LookAt(new Vector2d(0.8, 0.2), goNow: true, waitForCompletion: false);
            Frame(plot);

            Assert.NotEqual(before, label.Location);
            Assert.Equal(plot.Camera.GetPixel(new Vector2d(0.3, 0.6)), label.Location);
        }

        [Fact]
        public void ViewingMenuHasOneButtonForEachViewingAction()
        {
            var source = Plot2d.ComposeSource();
            var actions = source.Background.Actions.GetAllActions().Where(i => i.MenuInfo.Category == MenuCategory.Viewing).ToList();
            var body = new ViewingMenu(actions).MakeControlBody();
            var viz = new ScreenOnlyViz(body);
            Frame(viz);

            var buttons = PlotKindTests.Descendants(body).OfType<ActionIconButton<UserAction>>().Select(b => (UserActionBase)b.Action)
                .Concat(PlotKindTests.Descendants(body).OfType<ActionIconButton<UserActionBase>>().Select(b => b.Action)).ToList();
            Assert.NotEmpty(actions);
            Assert.Equal(actions.Count, buttons.Count);
            Assert.Equal(actions.ToHashSet(), buttons.ToHashSet());
        }

        static List<string> Texts(ScreenBase element) => PlotKindTests.Descendants(element).OfType<ScreenString>().Select(s => s.Text).ToList();
    }
}
