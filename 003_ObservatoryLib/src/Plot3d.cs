/*
 * Builds 3D plots. The generic Plot3d assembles a vantage controller, sync, axes, fly mode, mouse
 * picking and menus in ComposeSource, and its constructor wraps the resulting Plot3dSource in
 * axis, camera, image, text and mouse accessors. The non-generic Plot3d fixes all three axes to
 * Real and adds a second image accessor. PhysicalPlot creates such a plot with equal axis scales
 * and X, Y, Z labels, and sets the camera bounds either from a cube size or from minimum and
 * maximum corners.
 */
using System;
using System.Linq;

namespace ObservatoryLib
{
    public class Plot3d : Plot3d<Real, Real, Real>
    {
        public ImageAccessor3d Images3 { get; private set; }

        /// <summary>
        /// ComposeSource here is the inherited static method of Plot3d&lt;Real, Real, Real&gt;,
        /// called with no menu, so a new one is made.
        /// </summary>
        protected Plot3d(ControlMode3d mode) : base(ComposeSource(null, mode))
        {
            Images3 = new ImageAccessor3d(Sync);
        }

        public Plot3d() : this(ControlMode3d.Standard)
        {
        }

        /// <summary>
        /// Builds a cube of half-width scale around center, which defaults to the origin; for scale
        /// 2 and center 1, 0, 0 the corners are -1, -2, -2 and 3, 2, 2.
        /// </summary>
        public static Plot3d PhysicalPlot(double scale, Vector3d? center = null)
        {
            if ( scale <= 0)
            {
                throw new ArgumentException("Scale must be > 0.");
            }
            Vector3d ones = new Vector3d(1, 1, 1)*scale;
            var c = center == null ? new Vector3d(0, 0, 0) : center.Value;
            return PhysicalPlot(c - ones, c + ones);
        }

        /// <summary>
        /// Units for min and max are scaled to the same distance units.
        /// So when either is supplied, a 3D physical scale appears
        /// corresponding to those lengths.
        /// </summary>
        public static Plot3d PhysicalPlot(Vector3d? min = null, Vector3d? max = null)
        {
            Plot3d viz = new Plot3d();
            viz.Axes.SetScaleEquality(true, true);
            viz.Axes.SetLabels("X", "Y", "Z");

            // With both corners given, each component of min must be below max; with one corner,
            // the other is placed one unit away on each axis; with neither, the camera keeps its
            // default bounds.
            if (min != null && max != null)
            {
                if ( min.Value.X >= max.Value.X ||  min.Value.Y >= max.Value.Y || min.Value.Z >= max.Value.Z)
                {
                    throw new ArgumentException("Min must be strictly less than Max.");
                }
                viz.Camera.ResetMinMax(RectangularSolid.FromMinMax(min.Value, max.Value));
            }
            else if (min != null)
            {
                // For min 0, 5, 2 this gives max 1, 6, 3.
                max = min + new Vector3d(1, 1, 1);
                viz.Camera.ResetMinMax(RectangularSolid.FromMinMax(min.Value, max.Value));
            }
            else if (max != null)
            {
                min = max - new Vector3d(1, 1, 1);
                viz.Camera.ResetMinMax(RectangularSolid.FromMinMax(min.Value, max.Value));
            }

            return viz;
        }
    }

    public class Plot3d<TX, TY, TZ> : BasicViz where TX : struct, IReal<TX> where TY : struct, IReal<TY> where TZ : struct, IReal<TZ>
    {
        public ImageAccessor3d<TX, TY, TZ> Images { get; private set; }
        public Axis3dAccessor<TX, TY, TZ> Axes;
        public Camera3dAccessor<TX, TY, TZ> Camera;
        public TextAccessor3d<TX, TY, TZ> Text;
        public MouseAccess3d Mouse { get; private set; }
        /// <summary>
        /// The constructor adds this drawing to the plot, so every plot built through it carries
        /// the drawing.
        /// </summary>
        public Drawing3<TX, TY, TZ> Drawing = new Drawing3<TX, TY, TZ>(8, 2);

        public Plot3d() : this(ComposeSource())
        {
        }

        public Plot3d(Plot3dSource<TX, TY, TZ> source) : base(source)
        {
            Axes = new Axis3dAccessor<TX, TY, TZ>(source.Sync.DisplayQueue, source.View, source.Axes, source.XAxis, source.YAxis, source.ZAxis);
            Camera = source.Camera;
            Images = new ImageAccessor3d<TX, TY, TZ>(source.Sync);
            Text = new TextAccessor3d<TX, TY, TZ>(source.Sync);
            Mouse = source.Mouse;
            Add(this.Drawing);
        }

        public static Plot3dSource<TX, TY, TZ> ComposeSource(IInteractionMenu menu = null, ControlMode3d mode = ControlMode3d.Standard)
        {
            NamedLock g = new NamedLock("P3");
            BackgroundInteractions background = new BackgroundInteractions("Main");
            ColorViewManager c = ColorViewManager.Default(g);

            // Starts from the unit cube as viewing bounds and uses the control mode passed in.
            VantageController3d view = new VantageController3d(g, RectangularSolid.UnitCube(), true, false, Viz.DefaultWidth, Viz.DefaultHeight, mode);
            var selection = SetupSelectionWindow(view, SelectionMode.XY);
            CameraMan3<TX, TY, TZ> cameraMan = new CameraMan3<TX, TY, TZ>(null);
            var sync = new PlotSync3<TX, TY, TZ>(g, view, c, background.RegisterAction, Viz.DefaultSize, cameraMan);
            sync.AddItem(selection);
            sync.AddItem(background);
            DynamicAxes3d<TX, TY, TZ> axes = new DynamicAxes3d<TX, TY, TZ>(view);
            var xaxis = axes.X.Settings;
            var yaxis = axes.Y.Settings;
            var zaxis = axes.Z.Settings;
            sync.AddItem(axes);

            // The controller turns the view about its up axis by the angle it passes and can force
            // a redraw; FrameComplete advances it once per completed frame.
            FlyModeController fly = new FlyModeController(sync.ForceRedraw, (theta) =>
            {
                view.RotateAboutUpAxis(theta);
            });
            sync.FrameComplete += fly.DoUpdate;
            sync.RegisterBackgroundItem(fly);


            var saver = Viz.SetupScreenShotSaver(sync, background);

            Camera3dAccessor<TX, TY, TZ> cameraAccessor = new Camera3dAccessor<TX, TY, TZ>(sync.DisplayQueue, sync.CameraMan as CameraMan3<TX, TY, TZ>, view);
            
            // The lambda returns the current Max.Y of the viz-only window area, read each time it
            // is called.
            var mouseInfo = new MouseInfoProvider3d(view, () =>
            {
                return (int) sync.GetWindowArea(WindowAreaType.VizOnly).Max.Y;
            });
            // The provider receives the renderer through this event once the sync creates it.
            sync.RendererCreated += mouseInfo.SetRenderer;
            MouseHoverText mouseText = new MouseHoverText(mouseInfo);
            sync.AddItem(mouseText);
            MouseAccess3d mouse = new MouseAccess3d();
            sync.AddItem(mouse);

            background.Actions.Register(new UserActionMouse(new ActivationPrecondition(false, HoldingState.KeysOnly(new Forms.Keys[] { Forms.Keys.Alt }), null, null), "Click Pick Zoom.",
                (m) => { RequestZoom(m, view, mouseInfo); }, InputEventType.MouseDoubleClick, MenuItemInfo.Hidden(true)));

            // Holding Alt while moving the mouse shows hover information, and Alt with a double
            // click zooms.
            background.Actions.Register(new UserActionMouse(new ActivationPrecondition(false, HoldingState.KeysOnly(new Forms.Keys[] { Forms.Keys.Alt }), null, null), "Hover to select.",
                (m) => { mouseText.ShowMouseInfo(m); }, InputEventType.MouseMove, MenuItemInfo.Hidden(true)));


            if (menu == null)
            {
                menu = new InteractionMenu();
            }

            sync.AddItem(menu as ISyncable);
            // Only actions registered before this line are listed, because the filtered list is
            // copied here.
            menu.AddTopLevelMenu(new ViewingMenu(background.Actions.GetAllActions().Where((i) => { return i.MenuInfo.Category == MenuCategory.Viewing; }).ToList()));
            // The colour range menu sets the limits through the controller, so they hold as the
            // controller's own do.
            var colors = new ColorController(sync, c);
            menu.AddTopLevelMenu(new ColorSettingsMenu(colors));

            return new Plot3dSource<TX, TY, TZ>(sync, cameraAccessor, colors, view, axes, mouse, xaxis, yaxis, zaxis, saver, menu, background, selection);
        }

        /// <summary>
        /// If the provider returns a NaN X coordinate, no point was picked and the view is left
        /// unchanged.
        /// </summary>
        protected static void RequestZoom(MouseEventArgs mouse, IViewer3d view, MouseInfoProvider3d provider)
        {
            Vector3d point = provider.GetMousePos(mouse.X, mouse.Y);
            if (double.IsNaN(point.X))
            {
                return;
            }
            view.LookAt(point);
        }
    }
}
