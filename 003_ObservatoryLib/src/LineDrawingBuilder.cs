/*
 * Keeps named line segments whose endpoints sit in shared point and width lists, addressed by ids
 * from an id generator. Adding a segment draws two ids, stores each endpoint and width at its id
 * (appending or overwriting), and files the id pair under the segment's name. Clearing a name
 * drops its pairs and hands the ids back to the generator, so later adds can reuse those slots.
 * Readers and updaters look up a name's pairs and read or replace the points and widths at those
 * ids. Many methods take one shared lock, which is reentrant, so the add path's nested locks don't
 * block themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace ObservatoryLib
{
    public class LineDrawingBuilder<TPoint, TVector>
        where TPoint : IPoint<TPoint, TVector>
        where TVector :  IV<TVector>
    {
        /// <summary>
        /// Guards _Points, _Sizes, _Elements and _Generator together.
        /// </summary>
        readonly object _Baton = new object();
        /// <summary>
        /// Indexed by generator ids; AddPoint grows _Sizes in step with it, so one id addresses
        /// both lists.
        /// </summary>
        List<TPoint> _Points = new List<TPoint>();
        List<double?> _Sizes = new List<double?>();
        /// <summary>
        /// Each LineElements holds the two endpoint ids of one segment.
        /// </summary>
        Dictionary<Name, List<LineElements>> _Elements = new Dictionary<Name, List<LineElements>>();
        IdGenerator _Generator = new IdGenerator(0);
        public LineDrawingBuilder()
        {
        }
        public List<Name> AllNames()
        {
            lock(_Baton)
            {
                return _Elements.Keys.ToList();
            }
        }
        public void AddSegments(TPoint[] p1, TPoint[] p2, double?[] w1, double?[] w2, Name name = null)
        {
            lock(_Baton)
            {
                // p2, w1 and w2 must be at least as long as p1, or the indexing throws.
                for(var c = 0; c < p1.Length; c++)
                {
                    AddLineSegment(p1[c], p2[c], w1[c], w2[c], name);
                }
            }
        }
        /// <summary>
        /// Returns false when the name is absent. The points stay in _Points; only their ids are
        /// freed, so a later add can overwrite those slots. This method holds the lock while it runs.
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
                }
                return true;
            }
        }
        public void Clear()
        {
            // A snapshot of the keys is needed because Clear(name) removes entries, and changing
            // the live Keys collection during foreach throws InvalidOperationException.
            foreach(var item in _Elements.Keys.ToList())
            {
                Clear(item);
            }
        }
        public PointBounds<TPoint, TVector> MinMax()
        {
            lock(_Baton)
            {
                // AllPoints takes no lock itself, so the lock here covers the enumeration MinMax
                // performs over it.
                return AllPoints().MinMax<TPoint, TVector>();
            }
        }
        /// <summary>
        /// Lazy and unlocked; yields two points per segment, P1 then P2, name by name in dictionary
        /// order.
        /// </summary>
        public IEnumerable<TPoint> AllPoints()
        {
            foreach(var item in _Elements.Values)
            {
                foreach(var line in item)
                {
                    yield return _Points[line.P1];
                    yield return _Points[line.P2];
                }
            }
        }

        public int TotalNumLines()
        {
            var total = 0;
            foreach(var item in _Elements)
            {
                total += item.Value.Count;
            }
            return total;
        }
        public int NumLinesWithName(Name name)
        {
            // An unknown name counts as zero lines rather than throwing.
            if(_Elements.TryGetValue(name, out var lines))
                {
                return lines.Count;
            }
            return 0;
        }
        public Tuple<TPoint, TPoint>[] GetPointsForNameLines(Name name)
        {
            // Unlike NumLinesWithName, an unknown name throws KeyNotFoundException here.
            var lines = _Elements[name];
            var asTuples = new Tuple<TPoint, TPoint>[lines.Count];
            for(var c = 0; c < lines.Count; c++)
            {
                asTuples[c] = new Tuple<TPoint, TPoint>(_Points[lines[c].P1], _Points[lines[c].P2]);
            }
            return asTuples;
        }
        public Dictionary<Name, Tuple<TPoint, TPoint>[]> GetPointsFlattened(out Dictionary<Name, double?[]> w1, out Dictionary<Name, double?[]> w2)
        {
            lock (_Baton)
            {
                var points = new Dictionary<Name, Tuple<TPoint, TPoint> []>();
                w1 = new Dictionary<Name, double?[]>();
                w2 = new Dictionary<Name, double?[]>();
                foreach(var element in _Elements)
                {
                    var numItems = element.Value.Count;
                    var pointsForElement = new Tuple<TPoint, TPoint>[numItems];
                    var w1sForElement = new double?[numItems];
                    var w2sForElement = new double?[numItems];
                    for (var c = 0; c < numItems; ++c)
                    {
                        pointsForElement[c] = new Tuple<TPoint, TPoint>(_Points[element.Value[c].P1], _Points[element.Value[c].P2]);
                        // Widths share the point ids, so for segment c, w1 is the width stored at
                        // its P1 and w2 the width at its P2.
                        w1sForElement[c] = _Sizes[element.Value[c].P1];
                        w2sForElement[c] = _Sizes[element.Value[c].P2];
                    }
                    points.Add(element.Key, pointsForElement);
                    w1.Add(element.Key, w1sForElement);
                    w2.Add(element.Key, w2sForElement);
                }
                return points;
            }
        }
        public void UpdateLinesColors(Name name, IColor[] c1, IColor[] c2)
        {
            lock(_Baton)
            {
                // An unknown name throws; c1 and c2 need at least one entry per segment of the
                // name.
                var lines = _Elements[name];
                for(var c = 0; c < lines.Count; c++)
                {
                    UpdateLineColor(lines[c].P1, lines[c].P2, c1[c], c2[c]);
                }
            }
        }
        void UpdateLineColor(int i1, int i2, IColor c1, IColor c2)
        {
            // Stores the point returned by WithColor at the same id, so the segment keeps its ids.
            _Points[i1] = _Points[i1].WithColor(c1);
            _Points[i2] = _Points[i2].WithColor(c2);
        }
        public void UpdateLinesPositions(Name name, TVector[] v1, TVector[] v2)
        {
            lock(_Baton)
            {
                // An unknown name throws; v1 and v2 need one entry per segment.
                var lines = _Elements[name];
                for (var c = 0; c < lines.Count; c++)
                {
                    UpdateLinePositions(lines[c].P1, lines[c].P2, v1[c], v2[c]);
                }
            }
        }
        void UpdateLinePositions(int i1, int i2, TVector v1, TVector v2)
        {
            _Points[i1] = _Points[i1].WithPosition(v1);
            _Points[i2] = _Points[i2].WithPosition(v2);
        }
        /// <summary>
        /// Gives both ends of segment c its width widths[c], so the segments read back for a
        /// rebuild keep it. Like NumLinesWithName, an unknown name has no segments.
        /// </summary>
        public void UpdateLinesWidths(Name name, double?[] widths)
        {
            lock(_Baton)
            {
                if (!_Elements.TryGetValue(name, out var lines))
                    return;
                for (var c = 0; c < lines.Count; c++)
                {
                    // Both ends get widths[c], so distinct start and end widths given at add time
                    // are replaced for this name.
                    _Sizes[lines[c].P1] = widths[c];
                    _Sizes[lines[c].P2] = widths[c];
                }
            }
        }

        void AddLineSegment(TPoint p1, TPoint p2, double? w1, double? w2, Name nameNull = null)
        {
            lock(_Baton)
            {
                // A dictionary key cannot be null, so a null name goes through
                // PickId.UnNamedIfNull first.
                var name = PickId.UnNamedIfNull(nameNull);
                // These ids may be ones freed by an earlier Clear.
                var index1 = _Generator.Next();
                var index2 = _Generator.Next();
                AddPoint(index1, p1, w1);
                AddPoint(index2, p2, w2);
                if(!_Elements.ContainsKey(name))
                {
                    _Elements.Add(name, new List<LineElements>());
                }
                _Elements[name].Add(new LineElements(index1, index2));
            }
        }
        void AddPoint(int index, TPoint p, double? size)
        {
            lock(_Baton)
            {
                // An id equal to the current count appends; any smaller id overwrites its slot.
                // For example, with four stored points, id 4 appends and id 2 replaces slot 2. An
                // id above the count makes the indexer throw.
                if(_Points.Count == index)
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
