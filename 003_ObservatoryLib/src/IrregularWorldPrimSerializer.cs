/*
 * Collects world-space point data into seven per-attribute buffers, each keyed by a pick id's
 * name: position, fill color, click color, point size, visibility, stencil and a second "other"
 * position. AddPoint adds a single vertex. AddPoints flattens a whole vertex list through
 * CalculateSingleSourceArrays and hands each attribute array to its buffer. UpdatePositions
 * rewrites positions and others, plus point sizes when they are given. It writes straight into the
 * buffers' backing arrays when the position buffer allows this; otherwise it builds new arrays and
 * replaces the item. AddPoint and AddPoints do their writes under the shared _Baton lock.
 */
using System;
using System.Runtime.CompilerServices;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class IrregularWorldPrimSerializer : IrregularItemSerializer
    {
        /// <summary>
        /// Tells the base class which buffer holds the visibility flags.
        /// </summary>
        protected override int _VisibilityIndex => (int)WorldPointVaoSerializerIndices2.IsVisible;

        /// <summary>
        /// The number of vertices per element comes from the primitive type passed in.
        /// </summary>
        public IrregularWorldPrimSerializer(Name id, PrimType prim, VaoType vao)
            : base(id, prim, vao, (int)WorldPointVaoSerializerIndices2.NumArrays, prim.GetNumberVertsPerElement(), 3)
        {
        }

        /// <summary>
        /// Each attribute becomes a one-vertex array added under pickId.Name. All seven adds happen
        /// in one locked block so the buffers receive the item together.
        /// </summary>
        public void AddPoint(PickId pickId, Vertex3 p, double pointSize, bool isVisible, Stencil stn)
        {
            lock (_Baton)
            {
                // Position
                float[] posArr = new float[3] { (float)p.Location.X, (float)p.Location.Y, (float)p.Location.Z };


                float[] fCArr = new float[4] { p.Color.R, p.Color.G, p.Color.B, p.Color.A };

                // The pick color is reduced to three components, so click ids carry no alpha.
                Vector3 cC = pickId.Color.ToVector3d().ToVector3();
                float[] cCArr = new float[3] { (float)cC.X, (float)cC.Y, (float)cC.Z };

                float[] ptSizeArr = new float[1] { (float)pointSize };

                float[] isVisibleArr = new float[1] { isVisible ? 1f : 0f };

                // Stencil bounds go in MinX, MaxX, MinY, MaxY order, the same order
                // CalculateSingleSourceArrays uses.
                float[] stnArr = new float[4] { stn.MinX, stn.MaxX, stn.MinY, stn.MaxY };

                float[] otherArr = new float[3] { posArr[0], posArr[1], posArr[2] }; // For the Labels program, which is the same as a regular 'Points' program

                _Buffers[(int)WorldPointVaoSerializerIndices2.Position].AddItem(pickId.Name, posArr);
                _Buffers[(int)WorldPointVaoSerializerIndices2.FillColor].AddItem(pickId.Name, fCArr);
                _Buffers[(int)WorldPointVaoSerializerIndices2.ClickColor].AddItem(pickId.Name, cCArr);
                _Buffers[(int)WorldPointVaoSerializerIndices2.PointSize].AddItem(pickId.Name, ptSizeArr);
                _Buffers[(int)WorldPointVaoSerializerIndices2.IsVisible].AddItem(pickId.Name, isVisibleArr);
                _Buffers[(int)WorldPointVaoSerializerIndices2.Stencil].AddItem(pickId.Name, stnArr);
                _Buffers[(int)WorldPointVaoSerializerIndices2.Other].AddItem(pickId.Name, otherArr);
            }
        }

        /// <summary>
        /// isVisible and stencils may each hold either one entry for the whole group or one entry
        /// per point. otherPts may be null, in which case the positions are reused. pointSize is
        /// passed through unchanged as the size array.
        /// </summary>
        public void AddPoints(
            PickId pickId, 
            Vertex3[] points, 
            float[] pointSize, 
            bool[] isVisible, 
            Stencil[] stencils, 
            Vector3[] otherPts = null)
        {
            lock (_Baton)
            {
                // The nested arrays come back in buffer index order, so entry n feeds buffer n;
                // reordering either side would send data to the wrong buffer.
                // CalculateSingleSourceArrays locks _Baton again, which works because C# locks are
                // reentrant on the same thread.
                float[][] nestedArrs = CalculateSingleSourceArrays(pickId, points, pointSize, isVisible, stencils, otherPts);
                for (int n = 0; n < NumArrays; n++)
                {
                    _Buffers[n].AddItem(pickId.Name, nestedArrs[n]);
                }
            }
        }

        /// <summary>
        /// Wraps the arrays as index lookups. n comes from verts, so others and pointSizes, when
        /// given, need at least that many entries.
        /// </summary>
        public void UpdatePositions(Name name, Vector3[] verts, Vector3[] others = null, double[] pointSizes = null)
        {
            // Calculate Point Position Others
            Func<int, Vector3> vOther = null;
            if (others != null)
            {
                vOther = i => others[i];
            }

            // Calculate Point Sizes
            Func<int, Single> ptSize = null;
            if (pointSizes != null)
            {
                ptSize = i => (float)pointSizes[i];
            }

            UpdatePositions(name, verts.Length, i => verts[i], vOther, ptSize);
        }

        /// <summary>
        /// The position buffer decides which path runs. If it grants direct access, positions,
        /// others and point sizes are all written into existing backing arrays at the returned
        /// offsets. Otherwise new arrays are built and swapped in with UpdateItem.
        /// </summary>
        public void UpdatePositions(Name name, int n, Func<int, Vector3> verts, Func<int, Vector3> others = null, Func<int, Single> pointSizes = null)
        {
            Shorthand.Start("UpdatePositions");

            bool VertexLocationsHaveBeenWrittenDirectly = _Buffers[(int)WorldPointVaoSerializerIndices2.Position].CanWriteUpdateDirect(name, out float[] vertsArr_Direct, out int vertsArr_DestIndex);
            if (!VertexLocationsHaveBeenWrittenDirectly)
            {
                vertsArr_Direct = new float[n * 3];
            }

            // Calculate Point Position Others
            float[] otherArr; 
            int otherArr_DestIndex = 0;

            // Other is taken to have the same layout as Position for this name, so it is written
            // directly whenever positions are.
            if (VertexLocationsHaveBeenWrittenDirectly)
            {
                // These two arrays are the same. Point Positions & Others
                _Buffers[(int)WorldPointVaoSerializerIndices2.Other].InsistWriteUpdateDirect(name, out otherArr, out otherArr_DestIndex);
            }
            else
            {
                otherArr = new float[n * 3];
            }
            
            // When no others are given, the other buffer receives the positions themselves.
            if (others == null)
            {
                others = verts;
            }

            // Writes three floats per vertex into each array. For n = 2 starting at offset 6, the
            // positions land in slots 6 to 11.
            for (int i = 0; i < n; i++)
            {
                // An exception for one vertex is logged and the loop moves on. The write offsets
                // keep whatever advance they made before the throw.
                try
                {
                    // Calculate Positions
                    var v = verts(i);
                    vertsArr_Direct[vertsArr_DestIndex++] = (float)v.X;
                    vertsArr_Direct[vertsArr_DestIndex++] = (float)v.Y;
                    vertsArr_Direct[vertsArr_DestIndex++] = (float)v.Z;

                    // Calculate Others
                    var o = others(i);
                    otherArr[otherArr_DestIndex++] = (float)o.X;
                    otherArr[otherArr_DestIndex++] = (float)o.Y;
                    otherArr[otherArr_DestIndex++] = (float)o.Z;
                }
                catch (Exception ex)
                {
                    OConsole.WriteLine("asdlfkvjndflv" + ex);
                }
            }

            // In the direct path the data already sit in the buffers, so only the new-array path
            // needs UpdateItem.
            if (!VertexLocationsHaveBeenWrittenDirectly)
            {
                _Buffers[(int)WorldPointVaoSerializerIndices2.Position].UpdateItem(name, vertsArr_Direct);
                _Buffers[(int)WorldPointVaoSerializerIndices2.Other].UpdateItem(name, otherArr);
            }

            // Point Sizes
            if (pointSizes != null)
            {
                float[] ptSizes;
                int ptSizes_DestIndex = 0;
                // Point sizes follow the position buffer's decision rather than a check of their
                // own buffer.
                if (VertexLocationsHaveBeenWrittenDirectly)
                {
                    _Buffers[(int)WorldPointVaoSerializerIndices2.PointSize].InsistWriteUpdateDirect(name, out ptSizes, out ptSizes_DestIndex);
                }
                else
                {
                    ptSizes = new float[n];
                }

                for (int i = 0; i < n; i++)
                {
                    ptSizes[ptSizes_DestIndex++] = pointSizes(i);
                }

                if (!VertexLocationsHaveBeenWrittenDirectly)
                {
                    _Buffers[(int)WorldPointVaoSerializerIndices2.PointSize].UpdateItem(name, ptSizes);
                }
            }

            Shorthand.Stop("UpdatePositions");
        }

        /// <summary>
        /// Converts the sizes to float and replaces the item; the length of the input array sets
        /// the count.
        /// </summary>
        public void UpdatePointSizes(Name name, double[] pointSizes)
        {
            int n = pointSizes.Length;
            float[] pSizesToWrite = new float[n];
            for (int i = 0; i < n; i++)
            {
                pSizesToWrite[i] = (float)pointSizes[i];
            }
            _Buffers[(int)WorldPointVaoSerializerIndices2.PointSize].UpdateItem(name, pSizesToWrite);
        }

        /// <summary>
        /// Flattens a vertex list into seven per-attribute arrays, with one entry set per vertex in
        /// each.
        /// </summary>
        private float[][] CalculateSingleSourceArrays(PickId clickId, Vertex3[] points, float[] pointSizes, bool[] isVisible, Stencil[] stencils, Vector3[] otherVerts)
        {
            Shorthand.Start("CalculateSingleSourceArrays");

            lock (_Baton)
            {
                // The total number of values
                int vertsInPrimitive = points.Length;
                float[] vertArray = new float[vertsInPrimitive * 3];
                float[] fcArray = new float[vertsInPrimitive * 4];
                float[] cIdArray = new float[vertsInPrimitive * 3];
                float[] vizArray = new float[vertsInPrimitive];
                float[] stnArray = new float[vertsInPrimitive * 4];
                float[] otherArray = new float[vertsInPrimitive * 3];

                // This empty case returns before stencils[0] and isVisible[0] are read, so empty
                // stencil or visibility arrays cause no error when there are no points.
                if (vertsInPrimitive == 0)
                {
                    return new float[][] { vertArray, fcArray, cIdArray, pointSizes, vizArray, stnArray, otherArray };
                }

                // Indexers
                int _indexVertArray = 0;
                int _indexFcArray = 0;
                int _indexCkArray = 0;
                int _indexStnArray = 0;
                int _indexOtherArray = 0;

                int nanForeColorCount = 0;

                Vector3 clickColor = clickId.Color.ToVector3d().ToVector3();
                float tmpCk0 = clickColor.X;
                float tmpCk1 = clickColor.Y;
                float tmpCk2 = clickColor.Z;

                int loopIndex = 0;
                // With no otherVerts, each vertex uses its own position as its other.
                bool useOwnPositionAsOther = otherVerts == null;
                // A stencils or isVisible array of length one applies to every vertex; a longer
                // one is indexed per vertex. For example, three points with one stencil give
                // twelve stencil floats, all copied from stencils[0].
                bool stenciledGroupUsingSingleStencil = stencils.Length == 1;
                bool visibleGroupOnUsingSingleVisCriterion = isVisible.Length == 1;

                Vector3 t;

                Stencil s1 = stencils[0];
                float vf = isVisible[0] ? 1f : 0f;

                // Create the initial buffers
                for (int i = 0; i < vertsInPrimitive; i++)
                {
                    // access the relevent verts
                    var sE = points[i];

                    // Convert Colors
                    var c = sE.Color;

                    t = sE.Location;

                    // Update Verts Array
                    vertArray[_indexVertArray++] = t.X;
                    vertArray[_indexVertArray++] = t.Y;
                    vertArray[_indexVertArray++] = t.Z;

                    // Counts vertices whose red channel is NaN; the total is only logged after the
                    // loop.
                    if(float.IsNaN(c.R))
                    {
                        nanForeColorCount++;
                    }

                    // Update FcArray
                    fcArray[_indexFcArray++] = c.R;
                    fcArray[_indexFcArray++] = c.G;
                    fcArray[_indexFcArray++] = c.B;
                    fcArray[_indexFcArray++] = (float)c.A;

                    // Update CidArray
                    cIdArray[_indexCkArray++] = tmpCk0;
                    cIdArray[_indexCkArray++] = tmpCk1;
                    cIdArray[_indexCkArray++] = tmpCk2;

                    // Update Viz
                    if (visibleGroupOnUsingSingleVisCriterion)
                    {
                        vizArray[loopIndex] = vf;
                    }
                    else
                    {
                        // vizArray starts all zero, so only true entries need writing.
                        if (isVisible[loopIndex]) { vizArray[loopIndex] = 1f; } // Default to 0f
                    }

                    // Update Stencils
                    if (!stenciledGroupUsingSingleStencil)
                    {
                        s1 = stencils[loopIndex];
                    }

                    stnArray[_indexStnArray++] = s1.MinX;
                    stnArray[_indexStnArray++] = s1.MaxX;
                    stnArray[_indexStnArray++] = s1.MinY;
                    stnArray[_indexStnArray++] = s1.MaxY;

                    Vector3 other = useOwnPositionAsOther ? t : otherVerts[loopIndex];
                    otherArray[_indexOtherArray++] = other.X;
                    otherArray[_indexOtherArray++] = other.Y;
                    otherArray[_indexOtherArray++] = other.Z;

                    loopIndex++;
                }

                LoggerExtensions.Info(ObsLogger.RenderLogger, "TOTAL points with NaN R Channel: " + nanForeColorCount.ToString(), "nan");

                // Accumulate
                Shorthand.Stop("CalculateSingleSourceArrays");
                // The caller's pointSizes array itself goes into the result, not a copy.
                return new float[][] { vertArray, fcArray, cIdArray, pointSizes, vizArray, stnArray, otherArray };
            }
        }
    }
}
