/*
 * Keeps single points grouped by Name, each stored as one slot id into shared point and size
 * lists, with ids handed out by an IdGenerator. Clearing a group returns its ids, so later adds
 * can overwrite those slots instead of growing the lists. Adds, clears, bounds and the flattened
 * snapshot lock _Baton. The lock is re-entrant, so the list-based Add can hold it while the
 * per-point Add and AddPoint take it again. Readers get per-name arrays in insertion order, which
 * is the order the update methods index by.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace ObservatoryLib
{
    public class PointDrawingBuilder<TPoint, TVector>
        where TPoint : IPoint<TPoint, TVector>
        where TVector : IV<TVector>
    {
        readonly object _Baton = new object();
        /// <summary>
        /// _Points and _Sizes are parallel: slot i holds the point and optional size for id i, and
        /// AddPoint writes both together.
        /// </summary>
        List<TPoint> _Points = new List<TPoint>();
        List<double?> _Sizes = new List<double?>();
        /// <summary>
        /// Each PointElement carries its single slot id in P1.
        /// </summary>
        Dictionary<Name, List<PointElement>> _Elements = new Dictionary<Name, List<PointElement>>();
        IdGenerator _Generator = new IdGenerator(0);
        public PointDrawingBuilder()
        {
        }
        /// <summary>
        /// When given, sizes is read in parallel with points and needs at least as many entries.
        /// When sizes is null, every point gets a null size.
        /// </summary>
        public void Add(List<TPoint> points, List<double?> sizes = null, Name name = null)
        {
            lock (_Baton)
            {
                for (var c = 0; c < points.Count; c++)
                {
                    var s = sizes?[c];
                    Add(points[c], s, name);
                }
            }
        }
        /// <summary>
        /// Resolves the group once and appends elements directly instead of calling the per-point
        /// Add. Each point ends up stored the same way.
        /// </summary>
        public void Add2(TPoint[] points, double?[] sizes = null, Name nameNull = null)
        {
            lock(_Baton)
            {
                // A null name goes into PickId.UnNamedName.
                var name = nameNull != null ? nameNull : PickId.UnNamedName;
                if (!_Elements.ContainsKey(name))
                {
                    _Elements.Add(name, new List<PointElement>());
                }
                var containedPoints = _Elements[name];
                for (var c = 0; c < points.Length; c++)
                {
                    var size = sizes?[c];
                    var pointIndex = _Generator.Next();
                    AddPoint(pointIndex, points[c], size);
                    containedPoints.Add(new PointElement(pointIndex));
                }
            }
        }
        /// <summary>
        /// Returns false for an absent name. Slots are freed for reuse but not emptied, and the lock
        /// is taken.
        /// </summary>
        public bool Clear(Name name)
        {
            lock(_Baton)
            {
            if(!_Elements.ContainsKey(name))
                {
                return false;
            }
            var which = _Elements[name];
            _Elements.Remove(name);
            foreach(var item in which)
            {
                // Each element owns one slot, so exactly one id is freed per point.
                _Generator.UnUse(item.P1);
            }
            return true;
            }
        }
        public List<Name> AllNames()
        {
            lock(_Baton)
            {
                return _Elements.Keys.ToList();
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
        public PointBounds<TPoint, TVector> MinMax()
        {
            lock(_Baton)
            {
                // AllPoints is lazy and is enumerated inside the lock. This builder calls MinMax3
                // where the line and triangle builders call MinMax.
                return AllPoints().MinMax3<TPoint, TVector>();
            }
        }
        /// <summary>
        /// Yields one point per element, group by group in insertion order.
        /// </summary>
        public IEnumerable<TPoint> AllPoints()
        {
            foreach (var item in _Elements.Values)
            {
                foreach (var point in item)
                {
                    yield return _Points[point.P1];
                }
            }
        }
        public int TotalNumPoints()
        {
            var total = 0;
            foreach (var item in _Elements)
            {
                total += item.Value.Count;
            }
            return total;
        }
        /// <summary>
        /// An unknown name counts as zero instead of throwing.
        /// </summary>
        public int NumPointsWithName(Name name)
        {
            if(_Elements.TryGetValue(name, out var points))
            {
                return points.Count;
            }
            return 0;
        }
        public TPoint[] GetPointsForNamePoints(Name name)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown name.
            var points = _Elements[name];
            var asPoints = new TPoint[points.Count];
            for(var c=0; c<points.Count; c++)
            {
                asPoints[c] = _Points[points[c].P1];
            }
            return asPoints;
        }
        /// <summary>
        /// Both dictionaries share keys, and the point and size at the same index describe the same
        /// element.
        /// </summary>
        public Dictionary<Name, TPoint[]> GetPointsFlattened(out Dictionary<Name, double?[]> sizes)
        {
            lock(_Baton)
            {
                try
                {
                    var toReturn = new Dictionary<Name, TPoint[]>();
                    sizes = new Dictionary<Name, double?[]>();
                    foreach (var element in _Elements)
                    {
                        var numItems = element.Value.Count;
                        var pointsForElement = new TPoint[numItems];
                        var sizesForElement = new double?[numItems];
                        for (var c = 0; c < numItems; ++c)
                        {
                            pointsForElement[c] = _Points[element.Value[c].P1];
                            sizesForElement[c] = _Sizes[element.Value[c].P1];
                        }
                        toReturn.Add(element.Key, pointsForElement);
                        sizes.Add(element.Key, sizesForElement);
                    }
                    return toReturn;
                }
                catch(Exception e)
                {
                    // Any exception while building is written to OConsole, and both results come
                    // back null, so callers must check for null.
                    OConsole.WriteLine(e);
                    sizes = null;
                    return null;
                }
            }
        }
        /// <summary>
        /// c1[c] colours the c-th point of the group, so the array needs at least as many entries
        /// as the group has points. This runs without taking _Baton.
        /// </summary>
        public void UpdatePointsColors(Name name, IColor[] c1)
        {
            var points = _Elements[name];
            for(var c = 0; c < points.Count; c++)
            {
                var index = points[c].P1;
                _Points[index] = _Points[index].WithColor(c1[c]);
            }
        }
        /// <summary>
        /// v1[c] moves the c-th point of the group. The length rule is the same as for colours, and
        /// the returned point is written back.
        /// </summary>
        public void UpdatePointsPositions(Name name, TVector[] v1)
        {
            var points = _Elements[name];
            for (var c = 0; c < points.Count; c++)
            {
                var index = points[c].P1;
                _Points[index] = _Points[index].WithPosition(v1[c]);
            }
        }

        void Add(TPoint point, double? pointSize = null, Name nameNull = null)
        {
            lock (_Baton)
            {
                // A null name goes into PickId.UnNamedName, the same group Add2 uses.
                var name = nameNull != null ? nameNull : PickId.UnNamedName;
                var pointIndex = _Generator.Next();
                AddPoint(pointIndex, point, pointSize);
                if (!_Elements.ContainsKey(name))
                {
                    _Elements.Add(name, new List<PointElement>());
                }
                _Elements[name].Add(new PointElement(pointIndex));
            }
        }
        void AddPoint(int index, TPoint p, double? size)
        {
            lock (_Baton)
            {
                // An id equal to Count appends, and a smaller id overwrites a freed slot. With 4
                // slots, id 4 appends and id 1 overwrites. A larger id would throw.
                if (_Points.Count == index)
                {
                    _Points.Add(p);
                    _Sizes.Add(size);
                }
                else
                {
                    _Points[index] = p;
                    _Sizes[index] = size;
                }
            }
        }

    }
}
