/*
 * Draws a small box widget near one corner of the viewport that shows which axes have equal
 * scales. While the mouse is over it, a label shows the relative axis scales. Camera and
 * visible-volume updates rebuild the box through RefreshAxisEqualCube. Mouse moves and Synchronize
 * recompute its opacity from the pointer's distance to the widget and, in AutoHide mode, from a
 * timer. Each rebuild sets _EqPixTarget, and the opacity and label code read it. Shared state is
 * changed inside DoAtSync or the _Baton lock.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class AxisEqualSymbol3d<TX, TY, TZ> : PhysicalSyncableBase<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> where TX : IReal<TX> where TY : IReal<TY> where TZ : IReal<TZ>
    {
        public AxisEqualSymbolType SymbolType { get; private set; }
        /// <summary>
        /// Changing the type resets the remembered alpha. AlwaysShowing starts fully opaque (1).
        /// Other types use -1, which keeps Synchronize from driving the fade until a mouse move
        /// computes a new alpha.
        /// </summary>
        public void SetSymbolType(AxisEqualSymbolType symbolType)
        {
            DoAtSync(
                () =>
                {
                    SymbolType = symbolType;
                    if (SymbolType == AxisEqualSymbolType.AlwaysShowing)
                        _LastEqAlpha = 1;
                    else
                        _LastEqAlpha = -1;
                    OnSourceUpdatedInternally();
                });
        }

        /// <summary>
        /// Supplied by the owner. Given the visible volume, it returns the axes whose scales count
        /// as equal, and that decides which faces of the box are filled.
        /// </summary>
        private Func<RectangularSolid, D3[]> _GetAxesHeldEqual;
        private ScreenPlatform _EqLabelPlatform = new ScreenPlatform();
        private ScreenLabel _EqLabel = new ScreenLabel("...", 16.0, false, false, false, null, null, null);
        private Drawing<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> _BuilderEq = new Drawing<Point3<TX, TY, TZ>, V3<TX, TY, TZ>>(8, 2);
        private Vector2d _LastMouse;
        private Vector2d _EqPixTarget;
        private TypeFactory<TX, TY, TZ> _Factory = new TypeFactory<TX, TY, TZ>();
        /// <summary>
        /// -1 means no alpha has been computed yet. Synchronize updates alpha only while both this
        /// and _MinAllowedAlpha are positive.
        /// </summary>
        private double _LastEqAlpha = -1;
        private double _MinAllowedAlpha = -1;
        /// <summary>
        /// Restarted on every camera or volume refresh and on every mouse state change. In AutoHide
        /// mode, its elapsed time sets the minimum alpha.
        /// </summary>
        private System.Diagnostics.Stopwatch _EqTimer = new System.Diagnostics.Stopwatch();

        public AxisEqualSymbol3d(AxisEqualSymbolType symbolType, Func<RectangularSolid, D3[]> getAxesHeldEqual ) : base("plottablebase")
        {
            SymbolType = symbolType;
            _GetAxesHeldEqual = getAxesHeldEqual; 

            AddChildToTree(_EqLabelPlatform, -1);
            // The label starts far off screen at (-999, -999) and is moved beside the widget when
            // it is first shown.
            _EqLabelPlatform.PlaceChildLiteral(_EqLabel, new Vector2d(-999, -999), AlignmentType.Low, AlignmentType.Low, 0, true); 
            // Excluded so that the widget's geometry never widens the data range the axes are
            // fitted to.
            _BuilderEq.ExcludeFromDataMinMax = true;
            AddChildToTree(_BuilderEq, -1);
            _BuilderEq.Actions.MouseMoveOccurred += Actions_MouseMoveOccurred;
            _BuilderEq.Actions.MouseStateUpdated += Actions_MouseStateUpdated;

            if (SymbolType == AxisEqualSymbolType.AlwaysShowing)
                _LastEqAlpha = 1;            
        }
 
        void Actions_MouseStateUpdated()
        {
            DoAtSync(() =>
            {
                if (SymbolType == AxisEqualSymbolType.None)
                {
                    _EqLabel.IsVisible = false;
                    return;
                }
                // While the mouse targets anything, the label shows the scales to three decimals,
                // e.g. "Axis Scales: 1.000 : 2.000 : 0.500". It is placed 50 pixels left of the
                // widget center.
                if (Actions.MouseTargetState.MouseState != MouseTarget.None)
                {
                    _EqTimer.Restart();

                    double[] scales = this._Sync.RelativeAxisScales();
                    string text = "Axis Scales: " + scales[0].ToString("f3") + " : " + scales[1].ToString("f3") + " : " + scales[2].ToString("f3");
                    _EqLabel.ReplaceText(text);
                    _EqLabel.IsVisible = true;
                    _EqLabelPlatform.UpdatePlacement(_EqLabel, Placement.Literal(this._EqPixTarget - new Vector2d(50, 0), AlignmentType.High, AlignmentType.Low));
                }
                else
                {
                    _EqLabel.IsVisible = false;
                }
            });
        }

        void Actions_MouseMoveOccurred(MouseEventArgs obj)
        {
            DoAtSync(() =>
            {
                // Converted to screen pixels so that it can be compared with _EqPixTarget.
                _LastMouse = this._Sync.View.Camera.WindowPixelToScreenPixel(new Vector2d(obj.X, obj.Y));
                UpdateAxisEqualAlpha();
            });
        }

        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            lock (_Baton)
            {
                base.WasAddedToSync(sync);
                // The box is sized from the visible volume and placed with the camera, so it must
                // be rebuilt whenever either changes.
                _Sync.View.VisibleVolumeUpdated += RefreshAxisEqualCube;
                _Sync.View.CameraUpdated += RefreshAxisEqualCube;
                RefreshAxisEqualCube();
            }
        }

        public override void Synchronize()
        {
            lock (_Baton)
            {
                base.Synchronize();
                if (SymbolType == AxisEqualSymbolType.None)
                    return;

                // Re-evaluating on each synchronize lets the AutoHide fade advance with time even
                // when the mouse is still. It stops once the last alpha is no longer positive.
                if (_LastEqAlpha > 0 && _MinAllowedAlpha > 0)
                    this.UpdateAxisEqualAlpha();
            }
        }

        private void RefreshAxisEqualCube()
        {
            DoAtSync(() =>
            {
                this._EqTimer.Restart();
                UpdateAxisEqualCube();
            });
        }

        private void UpdateAxisEqualAlpha()
        {
            double distanceToWatchPoint = (_LastMouse - this._EqPixTarget).Length;
            double alpha = ScreenBase.DefaultAliveFactorFromDistance(distanceToWatchPoint, 50, 100);

            // The floor stays at 1 for the first second after a restart, then falls linearly to 0.
            // For example, at 1500 ms it is 1 − 500/1000 = 0.5, and from 2000 ms on it is 0.
            if (SymbolType == AxisEqualSymbolType.AutoHide)
                _MinAllowedAlpha = (1 - (_EqTimer.ElapsedMilliseconds - 1000d) / 1000d).Clamp(0, 1);
            else
                _MinAllowedAlpha = 1;
            alpha = Math.Max(_MinAllowedAlpha, alpha);
            // The box is redrawn only when the alpha changes, so an unchanged alpha costs no
            // rebuild.
            if (alpha != _LastEqAlpha)
            {
                _LastEqAlpha = alpha;
                DoAtSync(() => UpdateAxisEqualCube(alpha));
            }
        }

        private void UpdateAxisEqualCube()
        {
            UpdateAxisEqualCube(_LastEqAlpha);
        }
        private void UpdateAxisEqualCube(double alpha)
        {
            if (SymbolType == AxisEqualSymbolType.None)
                return;
            var builder = _BuilderEq;

            var camera = this._Sync.View.Camera;

            RectangularSolid visible = this._Sync.View.VisibleVolumeData();

            builder.Clear();

            var converter = this._Sync.View.Converter;
            // From here on, visible is in GL space, both for the side lengths and for the
            // held-equal test.
            visible.ConvertToGL(converter); // Convert volume into GL space

            // The widget sits 95% of the way across and down the viewport. For a viewport at left
            // 0 with width 800, x is 760.
            Vector2d widgetPosition = new Vector2d(_Sync.View.Camera.ViewPortLeft + _Sync.View.Camera.ViewPort.Width * .95,
                                                 _Sync.View.Camera.ViewPortTop + _Sync.View.Camera.ViewPort.Height * .95);
            _EqPixTarget = camera.WindowPixelToScreenPixel(widgetPosition);
            Vector3d widgetCenter3dGL = camera.UnProjectOntoSubjectPlane(_EqPixTarget);
            Vector3d widgetCenter3d = converter.ToDataCoords(widgetCenter3dGL);

            // Each side is 7% of the visible side. Sides of 10, 20 and 40 give 0.7, 1.4 and 2.8,
            // and the gray reference cube uses 0.7 for all three.
            double ratio = .07;
            Vector3d sideLengths = visible.SideLengths * ratio;
            double min = sideLengths.Components().Min();
            Vector3d minLengths = new Vector3d(min, min, min);
            RectangularSolid solid = new RectangularSolid(widgetCenter3d, sideLengths);
            RectangularSolid solidMin = new RectangularSolid(widgetCenter3d, minLengths);
            var heldEqual = _GetAxesHeldEqual(visible);

            DrawSolid(solid, Colors.Blue.WithAlpha(alpha), heldEqual);
            // When not all three axes are held equal, a gray cube with every face filled is drawn
            // as a reference for true equal scale.
            if (heldEqual.Length < 3)
                DrawSolid(solidMin, Colors.Gray.WithAlpha(alpha), D3.X, D3.Y, D3.Z);
        }
        private void DrawSolid(RectangularSolid volume, Drawing.Color color, params D3[] heldEqual)
        {
            var builder = this._BuilderEq;
            // All lines and quads of one solid share one pick name, so the solid is picked as a
            // unit.
            var name = this._BuilderEq.Actions.PickNames.Auto().Name;

            Func<int, V3<TX, TY, TZ>> GetVertex = i => _Factory.GetV3(volume.CornersNamed[i]);
            foreach (var edge in volume.AllEdges())
            {
                V3<TX, TY, TZ> start = GetVertex(edge.P1);
                V3<TX, TY, TZ> end = GetVertex(edge.P2);
                builder.AddLine(start.X, start.Y, start.Z, end.X, end.Y, end.Z, color, name : name);
            }

            // Fill the faces spanned by axes held equal
            List<D3> facesToFill = new List<D3>();

            // Two equal axes fill the faces normal to the third axis, which are the faces those
            // two span. Three equal axes fill the faces for all three. Zero or one equal axis
            // fills nothing.
            if (heldEqual.Length == 2)
                facesToFill.Add(MissingAxis(heldEqual[0], heldEqual[1]));
            else if (heldEqual.Length == 3)
                facesToFill = new List<D3> { D3.X, D3.Y, D3.Z };

            foreach (D3 face in facesToFill)
            {
                foreach (List<int> cornerIndices in RectangularSolid.FaceIndices(face))
                {
                    builder.AddQuad(GetVertex(cornerIndices[0]).X, GetVertex(cornerIndices[0]).Y,GetVertex(cornerIndices[0]).Z,
                        GetVertex(cornerIndices[1]).X, GetVertex(cornerIndices[1]).Y, GetVertex(cornerIndices[1]).Z,
                        GetVertex(cornerIndices[2]).X, GetVertex(cornerIndices[2]).Y, GetVertex(cornerIndices[2]).Z,
                        GetVertex(cornerIndices[3]).X, GetVertex(cornerIndices[3]).Y, GetVertex(cornerIndices[3]).Z, color, 
                        name : name); 
                }
            }
        }
        private static D3 MissingAxis(D3 a, D3 b)
        {
            // a and b must differ. With equal inputs, two axes remain and Single throws.
            return new[] { D3.X, D3.Y, D3.Z }.Except(new[] { a, b }).Single();
        }
        public override Bounds<V3<TX, TY, TZ>> DataMinMax()
        {
            return null; // This is not data: the axes are fit to this... 
        }
    }
}
