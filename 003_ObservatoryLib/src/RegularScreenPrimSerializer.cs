/*
 * Holds screen-space vertex data as lists: positions, colors, pick colors, point sizes, stencils
 * and a second "other" position. GetArray flattens them on demand into float arrays stored in the
 * slots of the base class's _AllArrays. The update methods compare new data with the stored lists.
 * On any difference they replace the list and null the matching slot, so GetArray rebuilds it and
 * RefreshedArrays reports it. Visibility is one flag for the whole primitive, expanded to one
 * float per point, and the elements are 0 to n−1 in point order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class RegularScreenPrimSerializer : RegularVaoSerializerBase
    {
        public override VaoType Vao { get { return VaoType.ScreenPrim; } }

        PrimType _Prim;
        public override PrimType Prim { get { return _Prim; } }
        public bool IsVisible { get; private set; }

        List<Vector2d> _Points;
        List<GLColor> _Colors;
        List<Color> _ClickIds;
        List<float> _PointSizes;
        List<Stencil> _Stencils;
        List<Vector2d> _Others;
        uint[] _AllElements;

        /// <summary>
        /// These slot indices must match the case numbers in GetArray.
        /// </summary>
        private float[] _Pos { get { return _AllArrays[0]; } set { _AllArrays[0] = value; } }
        private float[] _Col { get { return _AllArrays[1]; } set { _AllArrays[1] = value; } }
        private float[] _CkIds { get { return _AllArrays[2]; } set { _AllArrays[2] = value; } }
        private float[] _Siz { get { return _AllArrays[3]; } set { _AllArrays[3] = value; } }
        private float[] _Viz { get { return _AllArrays[4]; } set { _AllArrays[4] = value; } }
        private float[] _Stn { get { return _AllArrays[5]; } set { _AllArrays[5] = value; } }
        private float[] _OtherArray { get { return _AllArrays[6]; } set { _AllArrays[6] = value; } }

        #region Constructors
        /// <summary>
        /// Expands a single point size and stencil into lists with one copy per point; for example,
        /// three points with size 4 give sizes [4, 4, 4].
        /// </summary>
        public RegularScreenPrimSerializer(
            Name id,
            PrimType type, 
            List<Vertex2> points, 
            List<PickId> clickIds, 
            double pointSize,
            Stencil stencil,
            bool isVisible = true)
            : this(
                  id, 
                  type, 
                  points,
                  clickIds,
                  Enumerable.Range(0, points.Count).Select(i => (float)pointSize).ToList(), 
                  Enumerable.Range(0, points.Count).Select(i => stencil).ToList(), 
                  isVisible)
        {
        }

        /// <summary>
        /// pointSizes and stencils are stored as given, not copied. Positions, colors, click colors
        /// and others are new lists built from the inputs.
        /// </summary>
        public RegularScreenPrimSerializer(
            Name id,
            PrimType type, 
            List<Vertex2> points, 
            List<PickId> clickIds, 
            List<float> pointSizes,
            List<Stencil> stencils,
            bool isVisible = true)
            : base(
                  id, 
                  (int)WorldPointVaoSerializerIndices.NumArrays, 
                  new uint[1])
        {
            // Init
            _Prim = type;
            IsVisible = isVisible;

            // Init Elements
            _AllElements = Enumerable.Range(0, points.Count).Select(i => (uint)i).ToArray(); // 0, 1, ...
                
            // Init points, etc.
            _Points = points.Select(i => i.Location).ToList();
            _Colors = points.Select(i => i.Color).ToList();
            _ClickIds = clickIds.Select(i => i.Color).ToList();
            _PointSizes = pointSizes;
            _Stencils = stencils;
            // Others start as a copy of the positions.
            _Others = _Points.ToList();
        }
        #endregion

        #region IVaoSerializer Implementation
        public override uint[] Elements()
        {
            // Returns indices 0 to n−1, one per point in order.
            lock (_Baton) { return _AllElements; }
        }
        public void UpdateVisibility(bool isVisible)
        {
            lock (_Baton)
            {
                // The same value keeps the cached visibility array.
                if (IsVisible == isVisible) { return; }
                IsVisible = isVisible;
                _Viz = null;
            }
        }
        public void UpdatePositions(Vector2d[] points)
        {
            lock (_Baton)
            {
                // The point count is fixed at construction, so a different length throws.
                if (points.Length != _Points.Count)
                {
                    throw new Exception("Cant change size of item");
                }

                for (int i = 0; i < _Points.Count; i++)
                {
                    // At the first point that differs, the whole list is replaced and the others
                    // are reset to the new positions. If every point matches, nothing is cleared.
                    if (_Points[i] != points[i])
                    {
                        _Pos = null;
                        _OtherArray = null;
                        _Points = points.ToList();
                        _Others = points.ToList();
                        return;
                    }
                }
            }
        }
        public void UpdateColors(List<GLColor> colors)
        {
            lock (_Baton)
            {
                if (colors.Count != _Colors.Count)
                {
                    throw new Exception("Cant change size of item");
                }

                for (int i = 0; i < _Colors.Count; i++)
                {
                    // After a change, the caller's list is kept by reference.
                    if (!_Colors[i].Equals(colors[i]))
                    {
                        _Col = null;
                        _Colors = colors;
                        return;
                    }
                }
            }
        }
        public void UpdateStencil(Stencil stencil)
        {
            lock (_Baton)
            {
                // If any stored stencil differs, all are replaced with one copy of the new stencil
                // per point. With no stencils stored, the loop never runs and nothing changes.
                for (int i = 0; i < _Stencils.Count; i++)
                {
                    if (!_Stencils[i].Equals(stencil))
                    {
                        _Stn = null;
                        _Stencils = Enumerable.Range(0, _Points.Count).Select(j => stencil).ToList();
                        return;
                    }
                }
            }
        }
        public void UpdateStencils(List<Stencil> stencils)
        {
            lock (_Baton)
            {
                // The stencil count cannot change, so a different length throws.
                if (stencils.Count != _Stencils.Count)
                {
                    throw new Exception("Cant change size of item");
                }

                for (int i = 0; i < _Stencils.Count; i++)
                {
                    if (!_Stencils[i].Equals(stencils[i]))
                    {
                        _Stn = null;
                        _Stencils = stencils;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Marks true each slot that is null, that is, never built or cleared by an update.
        /// </summary>
        public override bool[] RefreshedArrays()
        {
            for (int i = 0; i < _NumArrays; i++)
            {
                if (_AllArrays[i] == null) { _RefreshedArrays[i] = true; }
                else { _RefreshedArrays[i] = false; }
            }
            return _RefreshedArrays;
        }

        /// <summary>
        /// Create an array which you can (optionally) stall before giving to OpenGL for sake of freeing RAM.
        /// </summary>
        /// <param name="index">The index of the program for which we're to create an array</param>
        /// <returns>An array of floats to be submitted into an OpenGL program's vertex attribute.</returns>
        public override float[] GetArray(int index) // Calculate all the matrices -- let the renderer decide when to get rid of the references
        {
            // Each slot is built from its list only when it is null, and it is kept until an
            // update clears it.
            switch (index)
            {
                case 0: // Pos
                    if (_Pos == null) { _Pos = _Points.SelectMany(i => i.Components()).Select(i => (float)i).ToArray(); }
                    return _Pos;
                case 1: // Col
                    if (_Col == null) { _Col = _Colors.SelectMany(i => i.GetComponents()).ToArray(); }
                    return _Col;
                case 2: // CkIds
                    if (_CkIds == null) { _CkIds = _ClickIds.SelectMany(i => i.ToVector3d().Components()).Select(i => (float)i).ToArray(); }
                    return _CkIds;
                case 3: // Siz
                    if (_Siz == null) { _Siz = _PointSizes.ToArray(); }
                    return _Siz;
                case 4: // Viz
                    // One float per point, all equal: three points while visible give {1, 1, 1}.
                    if (_Viz == null) { _Viz = Enumerable.Range(0, _Points.Count).Select(i => IsVisible ? 1f : 0f).ToArray(); }
                    return _Viz;
                case 5: // Stn
                    if (_Stn == null) { _Stn = _Stencils.SelectMany(i => i.Components()).ToArray(); }
                    return _Stn;
                case 6:
                    if (_OtherArray == null)
                    {
                        _OtherArray = _Others.SelectMany(i => i.Components()).Select(i => (float)i).ToArray();
                    }
                    return _OtherArray;
                default:
                    // Only indices 0 to 6 are served; any other index throws.
                    throw new ArgumentOutOfRangeException("Array Index");
            } // switch
        }
        #endregion
    }
}
