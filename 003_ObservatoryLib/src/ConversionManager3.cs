/*
 * Specialises ConversionManagerBase to three axes, presenting its per-axis converters, zoom,
 * centre shift and shown ranges as Vector3d, D3 and D3Set values. Axes X, Y and Z are slots 0, 1
 * and 2 of the base's converters array. Most methods turn their D3 or vector arguments into slot
 * numbers or component arrays with GetIndex and Components. They then call the base's index-based
 * Zoom, UpdateZoomAndCenter, ZoomTween and ToDataCoords. It also works out target views: a centre
 * shift that brings a data point to the middle, and a zoom that makes the data fill a given GL
 * volume.
 */
using ObservatoryLib.CoordinateChannels;
using ObservatoryLib.Math;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class ConversionManager3 : ConversionManagerBase
    {
        public CoordinateConverter X { get { return converters[0]; } }
        public CoordinateConverter Y { get { return converters[1]; } }
        public CoordinateConverter Z { get { return converters[2]; } }

        /// <summary>
        /// An axis other than X, Y or Z throws ArgumentException here, whereas GetIndex throws a
        /// plain Exception.
        /// </summary>
        public CoordinateConverter this[D3 coord]
        {
            get
            {
                if (coord == D3.X) { return X; }
                else if (coord == D3.Y) { return Y; }
                else if (coord == D3.Z) { return Z; }
                else { throw new ArgumentException("Coordinate not valid here."); }
            }
        }

        /// <summary>
        /// True only when SetAxesEqual has listed all three slots; order and duplicates in that
        /// list do not matter.
        /// </summary>
        public bool AllAxesAreEqual
        {
            get
            {
                return areAxesEqual.Contains(0) &&
                       areAxesEqual.Contains(1) &&
                       areAxesEqual.Contains(2);
            }
        }

        public Vector3d ZoomFactor
        {
            get { return ZoomFactorComponents.ToVector3d(); }
            // Keeps the current centre shift and replaces only the zoom.
            set { UpdateZoomAndCenter(value.Components(), CenterShiftComponents); } // Setting ZoomFactor causes immediate update
        }

        public Vector3d CenterShift { get { return CenterShiftComponents.ToVector3d(); } }

        public Vector3d ShowingMin { get { return ShowingMinComponents.ToVector3d(); } }

        public Vector3d ShowingMax { get { return ShowingMaxComponents.ToVector3d(); } }

        public D3Set<Bounds<Real>> ShowingBounds
        {
            get
            {
                // Both vectors are read once and split by axis, so each Bounds pairs the min and
                // max of the same axis.
                Vector3d showingMin = ShowingMin;
                Vector3d showingMax = ShowingMax;

                return new D3Set<Bounds<Real>>(new Bounds<Real>[]
                {
                    new Bounds<Real>(showingMin.X, showingMax.X),
                    new Bounds<Real>(showingMin.Y, showingMax.Y),
                    new Bounds<Real>(showingMin.Z, showingMax.Z),
                });
            }
        }

        public D3Set<Bounds<Real>> DataMinMax
        {
            get { return new D3Set<Bounds<Real>>(DataMinMaxComponents.ToList()); }
        }
        /// <summary>
        /// Each axis's data range expressed in GL terms, joined into one box.
        /// </summary>
        public RectangularSolid DataRangeGl
        {
            get
            {
                return RectangularSolid.FromBounds(
                    new D3Set<Bounds<Real>>(new[] {
                        X.DataRangeGl(),
                        Y.DataRangeGl(),
                        Z.DataRangeGl() 
                    }));
            }
        }
    
        /// <summary>
        /// Checks the slot itself, so a missing converter can be found before X, Y or Z is used.
        /// </summary>
        public bool IsNull(D3 coord)
        {
            return converters[GetIndex(coord)] == null;
        }

        /// <summary>
        /// Each axis's data interval is the volume's extent along it: a box from (0,0,0) to
        /// (10,5,1) gives X 0..10, Y 0..5 and Z 0..1.
        /// </summary>
        public ConversionManager3(object lockObject, RectangularSolid dataVolume)
            :base(lockObject, new Interval(dataVolume.Min.X, dataVolume.Max.X),
                              new Interval(dataVolume.Min.Y, dataVolume.Max.Y),
                              new Interval(dataVolume.Min.Z, dataVolume.Max.Z))
        {
        }

        public ConversionManager3(object lockObject, CoordinateConverter X, CoordinateConverter Y, CoordinateConverter Z)
            :base(lockObject, X, Y, Z)
        {
        }

        public void Reset(RectangularSolid dataVolume)
        {
            Reset(new Interval(dataVolume.Min.X, dataVolume.Max.X),
                  new Interval(dataVolume.Min.Y, dataVolume.Max.Y),
                  new Interval(dataVolume.Min.Z, dataVolume.Max.Z));
        }

        /// <summary>
        /// Each component goes through its own axis converter with no mixing between axes, while
        /// ToDataCoords goes through the base.
        /// </summary>
        public Vector3d ToGlCoords(Vector3d dataCoord)
        {
            return new Vector3d(converters[0].ToGLCoords(dataCoord.X),
                                converters[1].ToGLCoords(dataCoord.Y),
                                converters[2].ToGLCoords(dataCoord.Z));
        }

        public Vector3d ToDataCoords(Vector3d glCoord)
        {
            return base.ToDataCoords(glCoord.Components()).ToVector3d();
        }

        public IEnumerable<Vector3d> ToDataCoords(IEnumerable<Vector3d> glCoords)
        {
            // Lazy, so each point is converted only when the sequence is enumerated, using the
            // converters as they are at that time.
            return glCoords.Select(i => ToDataCoords(i));
        }

        public void Zoom(bool zoomIn, List<D3> applyTo, int? preserveZero)
        {
            Zoom(zoomIn, applyTo.Select(i => GetIndex(i)).ToList(), preserveZero);
        }

        public Tween ZoomTween(Vector3d destination, Vector3d centerShift)
        {
            return ZoomTween(destination.Components(), centerShift.Components());
        }
        public void UpdateZoomAndCenter(Vector3d zoom, Vector3d centerShift)
        {
            UpdateZoomAndCenter(zoom.Components(), centerShift.Components());
        }

        /// <summary>
        /// Builds new converters from each axis's state and applies the trial zoom and shift to
        /// them, giving where a data point would land in GL under that view.
        /// </summary>
        public Vector3d PeekAtLocationGl(Vector3d zoomFactor, Vector3d centerShift, Vector3d data)
        {
            CoordinateConverter cvX = new CoordinateConverter(converters[GetIndex(D3.X)].state);
            CoordinateConverter cvY = new CoordinateConverter(converters[GetIndex(D3.Y)].state);
            CoordinateConverter cvZ = new CoordinateConverter(converters[GetIndex(D3.Z)].state);
            cvX.UpdateZoomAndCenter(zoomFactor.X, centerShift.X);
            cvY.UpdateZoomAndCenter(zoomFactor.Y, centerShift.Y);
            cvZ.UpdateZoomAndCenter(zoomFactor.Z, centerShift.Z);

            return new Vector3d(cvX.ToGLCoords(data.X),
                                cvY.ToGLCoords(data.Y),
                                cvZ.ToGLCoords(data.Z));
        }

        public Vector3d GetCenterShiftForTarget(Vector3d data)
        {
            // The shift is the point's offset from the data centre as a fraction of each side: X
            // data 0..10 and a point at 7.5 give (7.5 - 5) / 10 = 0.25.
            RectangularSolid dataMinMax = RectangularSolid.FromBounds(DataMinMax);

            return (data - dataMinMax.Center).ComponentWiseDivide(dataMinMax.SideLengths);
        }

        public void ZoomToFillVolumeWithData(RectangularSolid volumeGl)
        {
            // Zoom per axis is the target side divided by the full conversion volume's side: a
            // target 1 wide in a conversion volume 2 wide gives 0.5.
            RectangularSolid trueConversionVolume = CoordinateConverter.ConversionVolume;

            Vector3d volumeGLSideLengths = volumeGl.Max - volumeGl.Min;
            Vector3d totalLengths = trueConversionVolume.Max - trueConversionVolume.Min;

            Vector3d zoom = new Vector3d(volumeGLSideLengths.X / totalLengths.X,
                                         volumeGLSideLengths.Y / totalLengths.Y,
                                         volumeGLSideLengths.Z / totalLengths.Z);

            // Goes through the ZoomFactor setter, so the current centre shift is kept and the
            // update applies at once.
            ZoomFactor = zoom;
        }

        public void Zoom(bool zoomIn, D3Set<bool> applyTo, D3? preserveZero)
        {
            int? ordinal = null;
            // The axis whose zero is preserved is passed on as a slot number, or null for none.
            if (preserveZero != null) { ordinal = GetIndex(preserveZero.Value); }

            List<int> indices = new List<int>();

            // Slots are added in X, Y, Z order, so the list is sorted and has no duplicates.
            if(applyTo.X) { indices.Add(0); }
            if(applyTo.Y) { indices.Add(1); }
            if(applyTo.Z) { indices.Add(2); }

            Zoom(zoomIn, indices, ordinal);
        }
      
        public void SetAxesEqual(D3[] axes)
        {
            List<int> indices = new List<int>();
            foreach(var axis in axes)
            {
                indices.Add(GetIndex(axis));
            }

            // Replaces any earlier set; an empty array makes AllAxesAreEqual false.
            areAxesEqual = indices.ToArray();
        }

        private int GetIndex(D3 axis)
        {
            if (axis == D3.X) { return 0; }
            else if (axis == D3.Y) { return 1; }
            else if (axis == D3.Z) { return 2; }
            else { throw new Exception("That axis is not valid here."); }
        }

        /// <summary>
        /// Gives the same result as ToGlCoords.
        /// </summary>
        public Vector3d ToScaledCoords(Vector3d data)
        {
            return ToGlCoords(data);
        }
    }
}
