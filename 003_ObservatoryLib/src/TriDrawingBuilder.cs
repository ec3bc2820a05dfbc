/*
 * Keeps triangles grouped by Name, each stored as three slot ids into one shared point list;
 * unlike the line and point builders, no sizes are kept. Ids come from an IdGenerator. Clearing a
 * group returns its ids, and later adds may overwrite those slots, so AddPoint appends or
 * overwrites. Adds, clears, bounds and the flattened snapshot take the re-entrant _Baton. The
 * colour and position updates do not take it. Readers and updates all index triangles in the order
 * they were added to their group.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace ObservatoryLib
{
    public class TriDrawingBuilder<TPoint, TVector>
        where TPoint : IPoint<TPoint, TVector>
        where TVector :  IV<TVector>
    {
        readonly object _Baton = new object();
        /// <summary>
        /// Slot i holds the vertex for id i, and slots stay filled after their ids are freed.
        /// </summary>
        List<TPoint> _Points = new List<TPoint>();
        /// <summary>
        /// Each TriElements holds three slot ids, P1 to P3, one per vertex.
        /// </summary>
        Dictionary<Name, List<TriElements>> _Elements = new Dictionary<Name, List<TriElements>>();
        IdGenerator _Generator = new IdGenerator(0);
        public TriDrawingBuilder()
        {
        }
        public List<Name> AllNames()
        {
            lock(_Baton)
            {
                return _Elements.Keys.ToList();
            }
        }
        /// <summary>
        /// p2 and p3 are read in parallel with p1 and need at least p1.Length entries, or the loop
        /// throws after adding the earlier triangles.
        /// </summary>
        public void AddTriangles(TPoint[] p1, TPoint[] p2, TPoint[] p3, Name name = null)
        {
            lock(_Baton)
            {
                for(var c = 0; c < p1.Length; c++)
                {
                    AddTriangle(p1[c], p2[c], p3[c], name);
                }
            }
        }
        public PointBounds<TPoint, TVector> MinMax()
        {
            lock(_Baton)
            {
                // AllPoints is lazy, so it is enumerated inside the lock for the bounds to read
                // one state.
                return AllPoints().MinMax<TPoint, TVector>();
            }
        }
        /// <summary>
        /// Yields all three vertices of every triangle, group by group.
        /// </summary>
        public IEnumerable<TPoint> AllPoints()
        {
            foreach(var item in _Elements.Values)
            {
                foreach(var tri in item)
                {
                    yield return _Points[tri.P1];
                    yield return _Points[tri.P2];
                    yield return _Points[tri.P3];
                }
            }
        }

        /// <summary>
        /// Sums the triangle counts over all groups, so groups of 4 and 1 give 5.
        /// </summary>
        public int TotalNumTris()
        {
            var total = 0;
            foreach(var item in _Elements)
            {
                total += item.Value.Count;
            }
            return total;
        }
        public int NumTrisWithName(Name name)
        {
            // An unknown name counts as zero instead of throwing.
            if(_Elements.TryGetValue(name, out var tris))
                {
                return tris.Count;
            }
            return 0;
        }
        public Tuple<TPoint, TPoint, TPoint>[] GetPointsForNameTris(Name name)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown name.
            var tris = _Elements[name];
            var asTuples = new Tuple<TPoint, TPoint, TPoint>[tris.Count];
            for(var c = 0; c < tris.Count; c++)
            {
                asTuples[c] = new Tuple<TPoint, TPoint, TPoint>(_Points[tris[c].P1], _Points[tris[c].P2], _Points[tris[c].P3]);
            }
            return asTuples;
        }
        /// <summary>
        /// Builds one tuple per triangle, in each group's insertion order, under the lock.
        /// </summary>
        public Dictionary<Name, Tuple<TPoint, TPoint, TPoint>[]> GetPointsFlattenedAsTris()
        {
            lock (_Baton)
            {
                var points = new Dictionary<Name, Tuple<TPoint, TPoint, TPoint>[]>();
                foreach (var element in _Elements)
                {
                    var pointsForElement = new Tuple<TPoint, TPoint, TPoint>[element.Value.Count];
                    for (var c = 0; c < element.Value.Count; ++c)
                    {
                        pointsForElement[c] = new Tuple<TPoint, TPoint, TPoint>(_Points[element.Value[c].P1], _Points[element.Value[c].P2], _Points[element.Value[c].P3]);
                    }
                    points.Add(element.Key, pointsForElement);
                }
                return points;
            }
        }
        /// <summary>
        /// Frees all three ids of every triangle in the group. The slots keep their old points
        /// until they are reused. The lock is held while the group is removed.
        /// </summary>
        public bool Clear(Name name)
        {
            lock(_Baton)
            {
                if(!_Elements.ContainsKey(name))
                    return false;
                var which = _Elements[name];
                _Elements.Remove(name);
                foreach(var item in which)
                {
                    _Generator.UnUse(item.P1);
                    _Generator.UnUse(item.P2);
                    _Generator.UnUse(item.P3);
                }
                return true;
            }
        }
        public void Clear()
        {
            // Iterates over a copy of the keys because each Clear(name) removes from the
            // dictionary.
            foreach(var item in _Elements.Keys.ToList())
            {
                Clear(item);
            }
        }

        void AddTriangle(TPoint p1, TPoint p2, TPoint p3, Name nameNull = null)
        {
            lock(_Baton)
            {
                // A null name goes into whatever group PickId.UnNamedIfNull returns.
                var name = PickId.UnNamedIfNull(nameNull);
                // All three ids are drawn before any vertex is written, so a triangle always owns
                // three distinct slots.
                var index1 = _Generator.Next();
                var index2 = _Generator.Next();
                var index3 = _Generator.Next();
                AddPoint(index1, p1);
                AddPoint(index2, p2);
                AddPoint(index3, p3);
                if(!_Elements.ContainsKey(name))
                {
                    _Elements.Add(name, new List<TriElements>());
                }
                _Elements[name].Add(new TriElements(index1, index2, index3));
            }
        }
        /// <summary>
        /// c1[c], c2[c] and c3[c] colour the first, second and third vertex of the c-th triangle.
        /// Each array needs at least as many entries as the group has triangles.
        /// </summary>
        public void UpdateTriangleColors(Name name, IColor[] c1, IColor[] c2, IColor[] c3)
        {
            var tris = _Elements[name];
            for(var c = 0; c < tris.Count; c++)
            {
                UpdateTriangleColor(tris[c].P1, tris[c].P2, tris[c].P3, c1[c], c2[c], c3[c]);
            }
        }
        void UpdateTriangleColor(int i1, int i2, int i3, IColor c1, IColor c2, IColor c3)
        {
            // The point returned by WithColor is written back into each vertex slot.
            _Points[i1] = _Points[i1].WithColor(c1);
            _Points[i2] = _Points[i2].WithColor(c2);
            _Points[i3] = _Points[i3].WithColor(c3);
        }
        /// <summary>
        /// v1[c], v2[c] and v3[c] move the three vertices of the c-th triangle, with the same
        /// length rule as the colour update.
        /// </summary>
        public void UpdateTrianglePositions(Name name, TVector[] v1, TVector[] v2, TVector[] v3)
        {
            var tris = _Elements[name];
            for (var c = 0; c < tris.Count; c++)
            {
                UpdateTrianglePosition(tris[c].P1, tris[c].P2, tris[c].P3, v1[c], v2[c], v3[c]);
            }
        }
        void UpdateTrianglePosition(int i1, int i2, int i3, TVector v1, TVector v2, TVector v3)
        {
            _Points[i1] = _Points[i1].WithPosition(v1);
            _Points[i2] = _Points[i2].WithPosition(v2);
            _Points[i3] = _Points[i3].WithPosition(v3);
        }
        void AddPoint(int index, TPoint p)
        {
            lock(_Baton)
            {
                // An id equal to Count appends, and a smaller id overwrites a freed slot. With 6
                // slots, id 6 appends and id 3 overwrites. A larger id would throw.
                if(_Points.Count == index)
                {
                    _Points.Add(p);
                }
                else
                {
                    _Points[index] = p;
                }
            }
        }
    }
}
